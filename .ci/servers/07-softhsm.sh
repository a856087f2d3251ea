#!/usr/bin/env bash
# SoftHSM token for the Pkcs11TokenManager tests: token "security-test" (user PIN 1234) under
# /tmp/security-ci/softhsm/, holding an RSA key pair and its self-signed certificate (id 01,
# label testkey); cert.pem beside it is the certificate that was put on the token.
set -euo pipefail
SUDO="${SUDO:-}"
$SUDO apt-get install -y --no-install-recommends softhsm2 opensc openssl >/dev/null

DIR=/tmp/security-ci/softhsm
rm -rf "$DIR"; mkdir -p "$DIR/tokens"
cat > "$DIR/softhsm2.conf" <<CONF
directories.tokendir = $DIR/tokens
objectstore.backend = file
log.level = ERROR
CONF
export SOFTHSM2_CONF="$DIR/softhsm2.conf"
MODULE=/usr/lib/softhsm/libsofthsm2.so
softhsm2-util --init-token --free --label security-test --pin 1234 --so-pin 5678 >/dev/null
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$DIR/key.pem" -out "$DIR/cert.pem" -days 365 -subj "/CN=Token Test/O=Security" 2>/dev/null
openssl pkcs8 -topk8 -nocrypt -in "$DIR/key.pem" -outform DER -out "$DIR/key.der"
openssl rsa -in "$DIR/key.pem" -pubout -outform DER -out "$DIR/pub.der" 2>/dev/null
openssl x509 -in "$DIR/cert.pem" -outform DER -out "$DIR/cert.der"
for object in "privkey key.der" "pubkey pub.der" "cert cert.der"; do
  set -- $object
  pkcs11-tool --module "$MODULE" --token-label security-test --login --pin 1234 \
    --write-object "$DIR/$2" --type "$1" --id 01 --label testkey >/dev/null
done
pkcs11-tool --module "$MODULE" --token-label security-test --login --pin 1234 --list-objects | grep -c "label:" | grep -q 3
echo "SoftHSM token security-test in $DIR"
