#!/bin/bash
# Stand-in network for the jigging-machine stand-in (stubs/vinda_machine.py): gives machine N an
# address of its own on one network shared by every machine, as on a boat. As root:
#   stubs/machine-netns.sh up N [machine options]   network namespace r1mN with a veth pair whose
#       outer end joins the bridge r1mbr (this machine's side 10.87.0.1/24, made by the first up);
#       the machine's side 10.87.0.(N+1)/24; starts the machine in it, pointed at 10.87.0.1
#       (log: /tmp/r1m-N.log)
#   stubs/machine-netns.sh down N                    stops the machine and removes its namespace
#       and veth pair, and the bridge with the last machine
# It uses only the addresses it makes.
set -e
action=$1 n=$2
[[ $n =~ ^[0-9]+$ ]] && (( n >= 1 && n <= 253 )) || { echo "usage: $0 up|down N [options]" >&2; exit 2; }
shift 2
ns=r1m$n host=r1h$n bridge=r1mbr address=10.87.0.$((n + 1)) pidfile=/tmp/r1m-$n.pid
case $action in
up)
    if ! ip link show $bridge >/dev/null 2>&1; then
        ip link add $bridge type bridge
        # A fixed address: otherwise the bridge takes its lowest port's, so a machine joining or
        # leaving would leave the others sending to a stale one until their ARP entry expires.
        ip link set $bridge address 02:87:00:00:00:01
        ip addr add 10.87.0.1/24 dev $bridge
        ip link set $bridge up
    fi
    ip netns add $ns
    ip link add $host type veth peer name $ns netns $ns
    ip link set $host master $bridge
    ip link set $host up
    ip netns exec $ns ip addr add $address/24 dev $ns
    ip netns exec $ns ip link set lo up
    ip netns exec $ns ip link set $ns up
    ip netns exec $ns python3 "$(dirname "$0")/vinda_machine.py" --program 10.87.0.1 --serial "10$n$n" "$@" \
        > /tmp/r1m-$n.log 2>&1 &
    echo $! > $pidfile
    echo "machine $n ($address) started, log /tmp/r1m-$n.log"
    ;;
down)
    [ -f $pidfile ] && kill "$(cat $pidfile)" 2>/dev/null || true
    rm -f $pidfile
    ip netns del $ns 2>/dev/null || true
    ip link del $host 2>/dev/null || true
    if ip link show $bridge >/dev/null 2>&1 && [ -z "$(ip link show master $bridge)" ]; then
        ip link del $bridge
    fi
    echo "machine $n removed"
    ;;
*)
    echo "usage: $0 up|down N [options]" >&2; exit 2 ;;
esac
