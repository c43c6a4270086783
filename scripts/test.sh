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
# xunit's console runner in this process (no app domain): the program's code that asks for the
# entry assembly's folder finds one, as it does when the exe runs.
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
results=$(mktemp)
rc=0
ip netns exec atom-pc stubs/usb/usb.sh xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll \
    -noappdomain -parallel none -xml "$results" "$@" || rc=$?
python3 - "$results" <<'PY'
import re, sys
m = re.search(r'<assembly [^>]*passed="(\d+)" failed="(\d+)"', open(sys.argv[1], encoding='utf-8').read())
if m:
    print('%s passed, %s failed' % m.groups())
PY
exit $rc
