#!/usr/bin/env bash
# Stand-in for the ClientHandler web service: starts or stops it, served from this folder by fastcgi-mono-server4
# (127.0.0.1:9081) behind nginx (127.0.0.1:8081, nginx.conf). Builds bin/ClientHandler.dll when missing or older than
# its sources; PIDs and logs in /tmp/jalvivik-clienthandler/. Usage: bash service.sh start|stop
set -euo pipefail
SITE="$(cd "$(dirname "$0")" && pwd)"
RUN=/tmp/jalvivik-clienthandler
URL=http://127.0.0.1:8081/wse/ClientHandler.asmx
running() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }
answers() {
  # a SOAP call that reads the data file: the store id of store 0001
  python3 - "$URL" 2>/dev/null <<'PY'
import sys, urllib.request
body = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
        '<GetStoreId xmlns="http://tempuri.org/"><storeCode>0001</storeCode></GetStoreId></soap:Body></soap:Envelope>').encode()
req = urllib.request.Request(sys.argv[1], body, {'Content-Type': 'text/xml; charset=utf-8', 'SOAPAction': '"http://tempuri.org/GetStoreId"'})
reply = urllib.request.urlopen(req, timeout=5).read()
sys.exit(0 if b'<GetStoreIdResult>10000000-0000-0000-0000-000000000001</GetStoreIdResult>' in reply else 1)
PY
}
case "${1:-}" in
start)
  mkdir -p "$RUN"
  if [ ! -f "$SITE/bin/ClientHandler.dll" ] || [ -n "$(find "$SITE/src" "$SITE/../../Uploader/src/OrderMaker.cs" -newer "$SITE/bin/ClientHandler.dll")" ]; then
    dotnet build "$SITE/ClientHandler.csproj" -nologo -v q >&2
  fi
  if ! running fastcgi; then
    fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9081 >"$RUN/fastcgi.log" 2>&1 </dev/null &
    echo $! >"$RUN/fastcgi.pid"
  fi
  running nginx || nginx -p "$SITE/" -c "$SITE/nginx.conf" -e "$RUN/nginx-error.log"
  for _ in $(seq 90); do
    answers && { echo "ClientHandler stand-in answers at $URL"; exit 0; }
    sleep 1
  done
  echo "ClientHandler stand-in does not answer; see $RUN/fastcgi.log and $RUN/nginx-error.log" >&2
  exit 1
  ;;
stop)
  for p in nginx fastcgi; do
    if running $p; then
      pid=$(cat "$RUN/$p.pid")
      kill "$pid"
      for _ in $(seq 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    fi
    rm -f "$RUN/$p.pid"
  done
  ;;
*) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
