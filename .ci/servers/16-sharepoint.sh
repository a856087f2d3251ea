#!/usr/bin/env bash
# Stand-in SharePoint site and sign-in token service for the issue-16 tests
# (tests/Security.Tests/SharePoint): stubs/sharepoint/server.py (python3, standard library) on
# 127.0.0.1:10810, account alice/alice-pw; its log is under /tmp/security-ci/sharepoint/.
set -euo pipefail
SUDO=${SUDO:-}
. "$(dirname "$0")/lib.bash"
$SUDO apt-get -o DPkg::Lock::Timeout=300 install -y --no-install-recommends python3 >/dev/null
D=/tmp/security-ci/sharepoint
stop_pidfile $D/server.pid
rm -rf $D && mkdir -p $D
setsid python3 "$ROOT/stubs/sharepoint/server.py" --port 10810 --account alice:alice-pw </dev/null >$D/server.log 2>&1 &
echo $! >$D/server.pid
wait_port 10810 10 && exit 0
echo "SharePoint stand-in did not start:" >&2; cat $D/server.log >&2; exit 1
