#!/bin/bash
# Runs COMMAND with stand-ins for the outside servers the program talks to:
#   NTP tempus1.gum.gov.pl / tempus2.gum.gov.pl: chronyd on 127.0.0.1:123 / 127.0.0.2:123 (stubs/chrony.conf);
#   TSA, CRL distribution points, www.vendor.example's version.xml, proxy: stubs/standin_http.py on 127.0.0.1:80;
#   names: stubs/hosts bind-mounted over /etc/hosts in COMMAND's own mount namespace (unshare -m);
#   the test PKI (stubs/pki.sh into ~/.cache/cyvodor-pki), imported by stubs/win32/install.sh when that exists.
# COMMAND runs with MONO_IOMAP=all, under xvfb-run when no DISPLAY is set, and STANDINS_DIR naming a folder with
# `version` (the version that version.xml carries; remove it and the update server answers 503),
# `tempus1.pid` (tempus1's chronyd), and `proxy.log` (the logins the proxy got). The stand-ins stop when COMMAND
# ends; its exit code is returned.
# In the program's settings: TSA http://www.vendor.example/tsa (policy 1.2.3.4.1 or 1.2.3.4.2), CRL distribution
# points http://www.vendor.example/crl/qca.crl, .../qroot.crl, .../croot.crl, proxy http://localhost:80/ with a login.
# Needs root (ports 80 and 123, unshare). Usage: stubs/with-standins.sh COMMAND [ARGS...]
set -e
STUBS=$(cd "$(dirname "$0")" && pwd)
PKI=$HOME/.cache/cyvodor-pki
sh "$STUBS/pki.sh" "$PKI"
[ -f "$STUBS/win32/install.sh" ] && sh "$STUBS/win32/install.sh" "$PKI"

up() { ss -Hlnu | grep -q '127.0.0.1:123 ' && ss -Hlnu | grep -q '127.0.0.2:123 ' && ss -Hlnt | grep -q '127.0.0.1:80 '; }
ss -Hlnut | grep -Eq ':(80|123) ' && { echo "with-standins.sh: ports 80/123 are taken (stand-ins already running?)" >&2; exit 1; }
export STANDINS_DIR=$(mktemp -d) MONO_IOMAP=all
PIDS=
trap 'kill $PIDS 2>/dev/null; wait; rm -rf "$STANDINS_DIR"' EXIT
sed -n 's/.*AssemblyVersion("\(.*\)").*/\1/p' "$STUBS/../src/CyvoDor/Properties/AssemblyInfo.cs" > "$STANDINS_DIR/version"
for n in 1 2; do
  printf 'include %s\nbindaddress 127.0.0.%s\npidfile %s/tempus%s.pid\ndriftfile %s/tempus%s.drift\n' \
    "$STUBS/chrony.conf" $n "$STANDINS_DIR" $n "$STANDINS_DIR" $n > "$STANDINS_DIR/chrony$n.conf"
  chronyd -x -n -u root -f "$STANDINS_DIR/chrony$n.conf" & PIDS="$PIDS $!"
done
python3 "$STUBS/standin_http.py" "$PKI" "$STANDINS_DIR" & PIDS="$PIDS $!"
for i in $(seq 50); do up && break; sleep 0.1; done
up || { echo "with-standins.sh: the stand-ins did not start" >&2; exit 1; }

X=; [ -z "$DISPLAY" ] && X='xvfb-run -a -s "-screen 0 1280x1024x24"'
set +e
unshare -m sh -c "mount --bind '$STUBS/hosts' /etc/hosts && exec $X \"\$@\"" sh "$@"
