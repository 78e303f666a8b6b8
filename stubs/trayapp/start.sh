#!/usr/bin/env bash
# Starts the companion STAND-IN (not the real companion program) in the background.
# Usage: bash stubs/trayapp/start.sh [storeDir]   (default: a fresh mktemp -d folder)
# Env: TRAYAPP_PORT (51617), TRAYAPP_HOST (127.0.0.1), TRAYAPP_LOG (<storeDir>/trayapp.log).
# Prints the store folder. Stop it with stubs/trayapp/stop.sh.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
pidfile="$here/.bin/trayapp.pid"
if [ -f "$pidfile" ] && [[ "$(readlink "/proc/$(cat "$pidfile")/exe" 2>/dev/null)" == *AlraViaCore ]]; then
  echo "trayapp stand-in already running (pid $(cat "$pidfile")); run stubs/trayapp/stop.sh first" >&2
  exit 1
fi

store="${1:-$(mktemp -d "${TMPDIR:-/tmp}/trayapp-store.XXXXXX")}"
mkdir -p "$store"
store="$(cd "$store" && pwd)"
port="${TRAYAPP_PORT:-51617}"
host="${TRAYAPP_HOST:-127.0.0.1}"
log="${TRAYAPP_LOG:-$store/trayapp.log}"

cd "$here"
[ -d node_modules ] || npm ci --no-audit --no-fund >&2

# The add-ins look for a process named AlraViaCore; under Mono that is the name of
# the executable file (/proc/PID/exe), so node runs through a link/copy of that name.
mkdir -p .bin
node_bin="$(readlink -f "$(command -v node)")"
rm -f .bin/AlraViaCore
ln "$node_bin" .bin/AlraViaCore 2>/dev/null || cp "$node_bin" .bin/AlraViaCore

probe() {
  .bin/AlraViaCore -e "require('http').get('http://$host:$port/api/v1/config/serverUrl',
    r => process.exit(r.statusCode === 200 ? 0 : 1)).on('error', () => process.exit(1))"
}
if probe; then
  echo "port $port already answers: another companion (stand-in) is running" >&2
  exit 1
fi

TRAYAPP_HOST="$host" nohup .bin/AlraViaCore server.js "$store" "$port" </dev/null >>"$log" 2>&1 &
pid=$!
echo "$pid" >"$pidfile"

for _ in $(seq 1 40); do
  if probe; then
    echo "$store"
    exit 0
  fi
  if ! kill -0 "$pid" 2>/dev/null; then
    echo "trayapp stand-in exited; log $log:" >&2
    cat "$log" >&2
    rm -f "$pidfile"
    exit 1
  fi
  sleep 0.5
done
echo "trayapp stand-in did not answer within 20 s; log $log" >&2
kill "$pid" 2>/dev/null || true
rm -f "$pidfile"
exit 1
