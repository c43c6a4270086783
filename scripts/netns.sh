#!/bin/sh
# Makes (up) or removes (down) the two network namespaces in which every robot search runs:
# atom-pc (the program or the tests) and atom-robot (the robot stand-ins), joined by a veth pair
# on 10.77.0.0/24, a subnet used only there. The search's broadcast to 255.255.255.255 then
# leaves by that veth alone, never by this machine's own interfaces. Needs root.
set -e
PC=atom-pc
ROBOT=atom-robot
case "$1" in
up)
    "$0" down
    ip netns add $PC
    ip netns add $ROBOT
    ip link add atom-veth-pc type veth peer name atom-veth-rb
    ip link set atom-veth-pc netns $PC
    ip link set atom-veth-rb netns $ROBOT
    for ns in $PC $ROBOT; do
        ip netns exec $ns sysctl -q -w net.ipv6.conf.all.disable_ipv6=1
        ip -n $ns link set lo up
    done
    ip -n $PC addr add 10.77.0.1/24 brd 10.77.0.255 dev atom-veth-pc
    # two robot addresses: two stand-ins can answer at once
    ip -n $ROBOT addr add 10.77.0.2/24 brd 10.77.0.255 dev atom-veth-rb
    ip -n $ROBOT addr add 10.77.0.3/24 brd 10.77.0.255 dev atom-veth-rb
    ip -n $PC link set atom-veth-pc up
    ip -n $ROBOT link set atom-veth-rb up
    ;;
down)
    ip netns del $PC 2>/dev/null || true
    ip netns del $ROBOT 2>/dev/null || true
    ;;
*)
    echo "usage: $0 up|down" >&2
    exit 2
    ;;
esac
