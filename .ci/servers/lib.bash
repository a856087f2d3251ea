# Helpers that the .ci/servers/*.sh scripts source (this file is no server script itself).

# ROOT: the checkout the sourcing script belongs to.
ROOT=$(cd "$(dirname "$0")/../.." && pwd)

# stop_pidfile FILE: stops the daemon whose pid FILE names, waiting up to 20 s until it is gone.
stop_pidfile() {
  [ -f "$1" ] || return 0
  local pid i; pid=$(cat "$1")
  $SUDO kill "$pid" 2>/dev/null || return 0
  for i in $(seq 40); do $SUDO kill -0 "$pid" 2>/dev/null || return 0; sleep 0.5; done
}

# wait_port PORT SECONDS: succeeds once 127.0.0.1:PORT takes a connection, fails after SECONDS.
wait_port() {
  local i
  for i in $(seq $(($2 * 2))); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done
  return 1
}
