#!/usr/bin/env bash
# The README's start command: VideoLive under the client stand-in, on Xvfb's display where there is none.
set -eu
cd "$(dirname "$0")"
. ./setup.sh
dotnet build -nologo -v q
exec bin/Debug/net48/RainClassroom mono bin/Debug/net48/VideoLive.exe "$@"
