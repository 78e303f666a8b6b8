#!/usr/bin/env bash
# Stops the companion stand-in started by start.sh (by its pid file).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
pidfile="$here/.bin/trayapp.pid"
[ -f "$pidfile" ] || { echo "trayapp stand-in not running (no $pidfile)"; exit 0; }
pid="$(cat "$pidfile")"
# Only kill the pid if it still is our AlraViaCore process.
if kill -0 "$pid" 2>/dev/null && [[ "$(readlink "/proc/$pid/exe" 2>/dev/null)" == *AlraViaCore ]]; then
  kill "$pid"
  for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
  kill -0 "$pid" 2>/dev/null && kill -9 "$pid"
  echo "stopped trayapp stand-in (pid $pid)"
else
  echo "trayapp stand-in not running (stale pid $pid)"
fi
rm -f "$pidfile"
