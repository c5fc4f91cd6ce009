#!/bin/sh
# Stand-in for the outside program that WorkerAutConv starts (a PowerBuilder program that sends
# requests, which can't be had here). It prints its pid and arguments, then runs for the seconds
# given as its first argument; exec keeps the same pid, so killing the tracked run ends it.
echo "envio-requisicao: pid $$, argumentos: $*"
exec sleep "$1"
