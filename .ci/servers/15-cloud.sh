#!/usr/bin/env bash
# Cloud storage peers for tests/Security.Tests/Cloud: Azurite blob (HTTPS, 10500), s3rver (10600)
# and the stand-ins of stubs/cloud (10610-10619). libnss-myhostname makes *.localhost resolve to
# loopback, so the clients' own endpoint settings (account.blob.localhost, bucket hosts) reach them.
set -euo pipefail
SUDO="${SUDO:-}"
. "$(dirname "$0")/lib.bash"
D=/tmp/security-ci/cloud
dpkg -s libnss-myhostname openssl python3 >/dev/null 2>&1 || $SUDO apt-get install -y --no-install-recommends libnss-myhostname openssl python3 >/dev/null
command -v npm >/dev/null || $SUDO apt-get install -y --no-install-recommends nodejs npm >/dev/null
command -v azurite-blob >/dev/null || $SUDO npm install -g azurite
command -v s3rver >/dev/null || $SUDO npm install -g s3rver
mkdir -p $D/azurite $D/s3rver
for p in $D/*.pid; do stop_pidfile "$p"; rm -f "$p"; done
[ -f $D/cert.pem ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
  -addext "subjectAltName=DNS:localhost,DNS:*.localhost,DNS:*.blob.localhost,DNS:*.file.localhost,IP:127.0.0.1" \
  -keyout $D/key.pem -out $D/cert.pem 2>/dev/null
azurite-blob --blobHost 127.0.0.1 --blobPort 10500 --location $D/azurite --skipApiVersionCheck --loose \
  --cert $D/cert.pem --key $D/key.pem --silent --disableTelemetry >$D/azurite.log 2>&1 & echo $! >$D/azurite.pid
s3rver --directory $D/s3rver --address 127.0.0.1 --port 10600 --silent >$D/s3rver.log 2>&1 & echo $! >$D/s3rver.pid
for s in "$ROOT"/stubs/cloud/[!_]*.py; do
  [ -f "$s" ] || continue
  n=$(basename "$s" .py)
  python3 "$s" >$D/$n.log 2>&1 & echo $! >$D/$n.pid
done
for port in 10500 10600 10610 10611 10612 10613 10614 10615 10616 10617; do
  wait_port $port 30 || true
done
echo "cloud peers up"
