#!/bin/sh
# Starts ATOM Setting as a user would: builds if needed, makes the network namespaces, starts the
# robot stand-in (stubs/Robot, default settings: a robot that does not hold the ATOM Setting right)
# in atom-robot and the program in atom-pc, on $DISPLAY or else under Xvfb, with the Wi-Fi
# stand-in's networks (stubs/NativeWifi/networks.txt) and one USB stick stand-in (a folder,
# $ATOM_USB_STICKS, default /tmp/atom-usb1). The robot's log goes to /tmp/atom-robot.log.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
cd "$top"
dotnet build ATOMSetting.sln -c Release -v q -nologo
scripts/netns.sh up
ip netns exec atom-robot mono stubs/Robot/bin/Release/net48/Robot.exe --ip 10.77.0.2 --apps stubs/Robot/apps.xml > /tmp/atom-robot.log 2>&1 &
robot=$!
trap 'kill $robot 2>/dev/null; scripts/netns.sh down' EXIT
trap 'exit 1' INT TERM
export ATOM_WIFI_NETWORKS="$top/stubs/NativeWifi/networks.txt"
export ATOM_USB_STICKS="${ATOM_USB_STICKS:-/tmp/atom-usb1}"
export MONO_IOMAP=all
xvfb=""
[ -n "$DISPLAY" ] || xvfb="xvfb-run -a"
ip netns exec atom-pc stubs/usb/usb.sh $xvfb mono DravanorFwapparWin/bin/Release/net48/DravanorFwapparWin.exe
