#!/usr/bin/env bash
# Starts a throwaway PostgreSQL server for the tests and the example: 127.0.0.1, port $PGPORT
# (default 55432), data in /tmp/caltavex-pg-<port> (wiped first, with any server left running there),
# database and user "caltavex" (password "caltavex", as Common/sql/dbinfo.xml says), loaded
# with Common/sql/server-schema.sql. Installs nothing: needs Debian's postgresql package.
# Stop it with: tests/db/start-postgres.sh stop
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
port=${PGPORT:-55432}
dir=/tmp/caltavex-pg-$port
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)

# PostgreSQL refuses to run as root: root runs it as the postgres user.
as_owner() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

if [ -f "$dir/data/postmaster.pid" ]; then
  as_owner "$bin/pg_ctl" -D "$dir/data" -m immediate stop >/dev/null || true
fi
rm -rf "$dir"
[ "${1:-}" = stop ] && exit 0

mkdir -p "$dir"
[ "$(id -u)" = 0 ] && chown postgres: "$dir"
as_owner "$bin/initdb" -D "$dir/data" -U postgres -E UTF8 --auth-local=trust --auth-host=scram-sha-256 >/dev/null
as_owner "$bin/pg_ctl" -D "$dir/data" -o "-h 127.0.0.1 -p $port -k $dir" -l "$dir/server.log" -w start >/dev/null
psql -q -h "$dir" -p "$port" -U postgres -v ON_ERROR_STOP=1 \
  -c "CREATE ROLE caltavex LOGIN PASSWORD 'caltavex'" -c "CREATE DATABASE caltavex OWNER caltavex"
psql -q -h "$dir" -p "$port" -U caltavex -d caltavex -v ON_ERROR_STOP=1 -f "$root/Common/sql/server-schema.sql"
echo "PostgreSQL on 127.0.0.1:$port, database caltavex, data in $dir"
