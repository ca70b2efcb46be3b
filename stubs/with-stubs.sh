#!/usr/bin/env bash
# Runs a command with every stand-in in stubs/: the licence server (license-server.py, always
# refuses) on 127.0.0.1 with BRADAVO_LICENSE_SERVER pointing at it, the browser (xdg-open, records
# URLs) first on PATH, and the PDF printer (pdf-printer.sh, a private cupsd). Without a display the
# command runs under Xvfb. Usage: stubs/with-stubs.sh COMMAND [ARGS...]
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
ports=$(mktemp)
python3 "$stubs/license-server.py" 0 > "$ports" 2>/dev/null &
server=$!
for _ in $(seq 50); do [ -s "$ports" ] && break; sleep 0.1; done
export BRADAVO_LICENSE_SERVER="http://127.0.0.1:$(head -n1 "$ports")/"
export PATH="$stubs:$PATH"
. "$stubs/pdf-printer.sh"
trap 'kill $server $BRADAVO_CUPS_PID 2>/dev/null; wait; rm -rf "$ports" "$BRADAVO_CUPS_DIR"' EXIT
if [ -n "${DISPLAY:-}" ]; then "$@"; exit; fi
command -v xvfb-run >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq xvfb xauth >/dev/null; }
xvfb-run -a -s "-screen 0 1600x1000x24" "$@"
