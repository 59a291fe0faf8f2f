#!/bin/bash
# Stand-in network for the jigging-machine stand-in (stubs/vinda_machine.py): gives machine N an
# address of its own, as a machine on the boat's network has. As root:
#   stubs/machine-netns.sh up N [machine options]   network namespace r1mN with a veth pair: this
#       machine's side 10.87.N.1/24, the machine's side 10.87.N.2/24; starts the machine in it,
#       pointed at 10.87.N.1 (log: /tmp/r1m-N.log)
#   stubs/machine-netns.sh down N                    stops the machine and removes both again
# It uses only the addresses it makes.
set -e
action=$1 n=$2
[[ $n =~ ^[0-9]+$ ]] && (( n >= 1 && n <= 254 )) || { echo "usage: $0 up|down N [options]" >&2; exit 2; }
shift 2
ns=r1m$n host=r1h$n pidfile=/tmp/r1m-$n.pid
case $action in
up)
    ip netns add $ns
    ip link add $host type veth peer name $ns netns $ns
    ip addr add 10.87.$n.1/24 dev $host
    ip link set $host up
    ip netns exec $ns ip addr add 10.87.$n.2/24 dev $ns
    ip netns exec $ns ip link set lo up
    ip netns exec $ns ip link set $ns up
    ip netns exec $ns python3 "$(dirname "$0")/vinda_machine.py" --program 10.87.$n.1 --serial "10$n$n" "$@" \
        > /tmp/r1m-$n.log 2>&1 &
    echo $! > $pidfile
    echo "machine $n (10.87.$n.2) started, log /tmp/r1m-$n.log"
    ;;
down)
    [ -f $pidfile ] && kill "$(cat $pidfile)" 2>/dev/null || true
    rm -f $pidfile
    ip netns del $ns 2>/dev/null || true
    ip link del $host 2>/dev/null || true
    echo "machine $n removed"
    ;;
*)
    echo "usage: $0 up|down N [options]" >&2; exit 2 ;;
esac
