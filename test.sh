#!/usr/bin/env bash
# Builds everything and runs the tests under Mono and Xvfb.
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all USERPROFILE="$HOME"
dotnet build Program.sln
xvfb-run -a dotnet test tests/Program.Tests.csproj --no-build
