#!/usr/bin/env bash
# Starts a throwaway OpenLDAP server standing in for an eDirectory server, for the tests and the
# example: ldap://127.0.0.1:$LDAPPORT (default 3890), configuration and data in
# /tmp/caltavex-ldap-<port> (wiped first, with any server left running there), base o=caltavex,
# administrator cn=admin,o=caltavex with password "caltavex", schema tests/db/edirectory.schema,
# entries tests/db/directory.ldif. Installs nothing: needs Debian's slapd and ldap-utils packages.
# Stop it with: tests/db/start-slapd.sh stop
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${LDAPPORT:-3890}
dir=/tmp/caltavex-ldap-$port

if [ -f "$dir/slapd.pid" ]; then
  kill "$(cat "$dir/slapd.pid")" 2>/dev/null || true
  for _ in $(seq 50); do [ -f "$dir/slapd.pid" ] || break; sleep 0.1; done
fi
rm -rf "$dir"
[ "${1:-}" = stop ] && exit 0

mkdir -p "$dir/db"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/edirectory.schema
pidfile $dir/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "o=caltavex"
rootdn "cn=admin,o=caltavex"
rootpw caltavex
directory $dir/db
CONF
/usr/sbin/slapd -f "$dir/slapd.conf" -h "ldap://127.0.0.1:$port/"
for _ in $(seq 50); do ldapwhoami -x -H "ldap://127.0.0.1:$port" >/dev/null 2>&1 && break; sleep 0.1; done
ldapadd -x -H "ldap://127.0.0.1:$port" -D "cn=admin,o=caltavex" -w caltavex -f "$here/directory.ldif" >/dev/null
echo "OpenLDAP on ldap://127.0.0.1:$port, base o=caltavex, data in $dir"
