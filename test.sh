#!/usr/bin/env bash
# Builds everything and runs the tests under Mono and Xvfb, with the companion stand-in
# (stubs/trayapp) started on a fresh store before the tests and stopped after them.
set -eu -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all USERPROFILE="$HOME"
dotnet build Program.sln
bash stubs/trayapp/start.sh
trap 'bash stubs/trayapp/stop.sh' EXIT
out="$(mktemp)"
if ! xvfb-run -a dotnet test tests/Program.Tests.csproj --no-build | tee "$out"; then
  # Under Mono and Xvfb a dialog's or a pane's socket.io event is now and then lost (the client
  # library's connection stalls until the companion's ping timeout): the failed tests run once more.
  failed="$(grep -oP '^\s+Failed \K[\w.]+' "$out" | sed 's/^/FullyQualifiedName=/' | paste -sd'|')"
  [ -n "$failed" ] || exit 1
  xvfb-run -a dotnet test tests/Program.Tests.csproj --no-build --filter "$failed"
fi
