#!/usr/bin/env bash
# The README's test command: installs what is needed, builds, and runs the tests in two test hosts:
# the watchdog's with no client running, then the rest under the client stand-in.
set -euo pipefail
cd "$(dirname "$0")"
. ./setup.sh
dotnet build tests -nologo -v q
client=tests/bin/Debug/net48/RainClassroom
dotnet test tests --no-build --filter Run=Watchdog
$client dotnet test tests --no-build --filter Run!=Watchdog
