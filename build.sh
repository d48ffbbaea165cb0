#!/usr/bin/env bash
# Builds everything into bin/: the native libraries (each folder with a Makefile under stubs/ or
# a part's native/ folder, made with the machine's gcc) and then the solution.
#   ./build.sh        build
#   ./build.sh test   build, then run every test assembly under Mono and print 'N passed, N failed'
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
out=$root/bin
mkdir -p "$out"

for mk in stubs/*/Makefile */native/Makefile; do
  [ -f "$mk" ] || continue
  make -s -C "$(dirname "$mk")" OUT="$out"
done

dotnet build Security.slnx -c Release -nologo -v q

if [ "${1:-}" = "test" ]; then
  runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
  export MONO_IOMAP=all
  log=$(mktemp)
  set +e
  xvfb=""
  [ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null && xvfb="xvfb-run -a"
  rc=0
  # One process per test assembly: Mono on arm64 can crash when one runner unloads several app domains.
  for dll in $(cd "$out" && ls *.Tests.dll); do
    (cd "$out" && $xvfb mono "$runner" "$dll" -noshadow -parallel none) 2>&1 | tee -a "$log"
    [ "${PIPESTATUS[0]}" -eq 0 ] || rc=1
  done
  set -e
  total=$(grep -oE 'Total: [0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
  failed=$(grep -oE 'Failed: [0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
  errors=$(grep -oE 'Errors: [0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
  skipped=$(grep -oE 'Skipped: [0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
  echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
  [ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ] && [ "$total" -gt 0 ]
fi
