#!/usr/bin/env bash
# The test command: installs and loads the database (scripts/db.sh), then runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
dotnet test tests
