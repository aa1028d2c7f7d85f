#!/usr/bin/env bash
# Starts/stops the SQL Server stand-in (tds_server.py, replaces the dpm database server) in the background.
# Usage: bash stubs/tds/tds.sh start|stop   (sqlite file $TDS_DB, default /tmp/jalvivik-dpm.db; port 14330)
set -u
DIR="$(cd "$(dirname "$0")" && pwd)"
PIDFILE="${TDS_PIDFILE:-/tmp/jalvivik-tds.pid}"
LOG="${TDS_LOG:-/tmp/jalvivik-tds.log}"
case "${1:-}" in
  start)
    if [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; then echo "tds: already running (PID $(cat "$PIDFILE"))"; exit 0; fi
    nohup python3 "$DIR/tds_server.py" >"$LOG" 2>&1 &
    echo $! >"$PIDFILE"
    for _ in $(seq 50); do
      if (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; then echo "tds: started (PID $(cat "$PIDFILE"))"; exit 0; fi
      kill -0 "$(cat "$PIDFILE")" 2>/dev/null || break
      sleep 0.2
    done
    echo "tds: did not start"; cat "$LOG"; exit 1 ;;
  stop)
    [ -f "$PIDFILE" ] && kill "$(cat "$PIDFILE")" 2>/dev/null; rm -f "$PIDFILE"; echo "tds: stopped" ;;
  *) echo "usage: $0 start|stop"; exit 2 ;;
esac
