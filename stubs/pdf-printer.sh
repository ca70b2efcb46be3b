# Stand-in for the Windows PDF printer "Microsoft Print to PDF": starts a private cupsd (Debian's
# cups-daemon) whose printers.conf declares a queue of that name, and exports CUPS_SERVER so that
# Mono lists it. With PrintToFile, Mono writes the printed pages into PrintFileName itself; the
# queue prints nothing. Source it (BRADAVO_CUPS_PID is the daemon): `. stubs/pdf-printer.sh`; it installs cups-daemon if missing.
command -v cupsd >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq cups-daemon >/dev/null; }
BRADAVO_CUPS_DIR=$(mktemp -d "${TMPDIR:-/tmp}/bradavo-cups.XXXXXX")
mkdir -p "$BRADAVO_CUPS_DIR/ppd" "$BRADAVO_CUPS_DIR/spool/tmp" "$BRADAVO_CUPS_DIR/cache" "$BRADAVO_CUPS_DIR/state"
cat > "$BRADAVO_CUPS_DIR/cupsd.conf" <<CONF
Listen $BRADAVO_CUPS_DIR/cups.sock
Browsing No
DefaultAuthType None
<Location />
  Order allow,deny
  Allow all
</Location>
CONF
cat > "$BRADAVO_CUPS_DIR/cups-files.conf" <<CONF
ServerRoot $BRADAVO_CUPS_DIR
StateDir $BRADAVO_CUPS_DIR/state
CacheDir $BRADAVO_CUPS_DIR/cache
RequestRoot $BRADAVO_CUPS_DIR/spool
TempDir $BRADAVO_CUPS_DIR/spool/tmp
ErrorLog $BRADAVO_CUPS_DIR/error.log
AccessLog $BRADAVO_CUPS_DIR/access.log
PageLog $BRADAVO_CUPS_DIR/page.log
CONF
cat > "$BRADAVO_CUPS_DIR/printers.conf" <<CONF
<DefaultPrinter Microsoft Print to PDF>
Info Microsoft Print to PDF
DeviceURI file:///dev/null
State Idle
Accepting Yes
Shared No
</Printer>
CONF
chmod -R go-w "$BRADAVO_CUPS_DIR"
cupsd -f -c "$BRADAVO_CUPS_DIR/cupsd.conf" -s "$BRADAVO_CUPS_DIR/cups-files.conf" &
BRADAVO_CUPS_PID=$!
export CUPS_SERVER="$BRADAVO_CUPS_DIR/cups.sock"
for _ in 1 2 3 4 5 6 7 8 9 10; do [ -S "$CUPS_SERVER" ] && break; sleep 0.5; done
