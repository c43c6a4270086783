#!/bin/sh
# Installs what is missing, builds, and runs all tests. The tests run inside the atom-pc network
# namespace (robot stand-ins in atom-robot), with two USB stick stand-ins and under Xvfb. Needs root.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
cd "$top"
need=""
for p in mono-devel xvfb xauth gcc net-tools iproute2; do
    dpkg -s $p >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update && apt-get install -y $need
fi
dotnet build ATOMSetting.sln -c Release -nologo -v q
scripts/netns.sh up
trap 'scripts/netns.sh down' EXIT
trap 'exit 1' INT TERM
usb=$(mktemp -d)
export ATOM_USB_STICKS="$usb/stick1:$usb/stick2"
export MONO_IOMAP=all
rm -rf tests/TestResults
rc=0
ip netns exec atom-pc stubs/usb/usb.sh xvfb-run -a dotnet test tests/Tests.csproj -c Release --no-build \
    --logger "trx;LogFileName=results.trx" "$@" || rc=$?
python3 - <<'PY'
import glob, re
for f in glob.glob('tests/TestResults/*.trx'):
    m = re.search(r'<Counters [^>]*passed="(\d+)" failed="(\d+)"', open(f, encoding='utf-8').read())
    if m:
        print('%s passed, %s failed' % m.groups())
PY
exit $rc
