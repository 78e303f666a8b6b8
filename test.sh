#!/usr/bin/env bash
# Builds everything and runs the tests under Mono and Xvfb, with the companion stand-in
# (stubs/trayapp) started on a fresh store before the tests and stopped after them.
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all USERPROFILE="$HOME"
dotnet build Program.sln
bash stubs/trayapp/start.sh
trap 'bash stubs/trayapp/stop.sh' EXIT
xvfb-run -a dotnet test tests/Program.Tests.csproj --no-build
