#!/usr/bin/env bash
# The test command: installs and loads the database (scripts/db.sh), then runs the tests and
# closes on a plain "N passed, N failed" line.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
log=$(mktemp)
rc=0
dotnet test tests 2>&1 | tee "$log" || rc=$?
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/\2 passed, \1 failed, \3 skipped/p' "$log"
rm -f "$log"
exit $rc
