#!/usr/bin/env bash
# Kerberos KDC (MIT krb5-kdc) for the ProtocolSession tests: realm SECURITY.TEST on 127.0.0.1:10088
# (udp and tcp), with a user that has a password and a service principal. Config, database and log
# under /tmp/security-ci/krb5/.
set -euo pipefail
SUDO="${SUDO:-}"
. "$(dirname "$0")/lib.bash"
$SUDO apt-get install -y --no-install-recommends krb5-kdc krb5-admin-server >/dev/null

DIR=/tmp/security-ci/krb5
stop_pidfile "$DIR/krb5kdc.pid"
rm -rf "$DIR"; mkdir -p "$DIR"
cat > "$DIR/krb5.conf" <<CONF
[libdefaults]
 default_realm = SECURITY.TEST
 dns_lookup_kdc = false
 permitted_enctypes = aes256-cts-hmac-sha1-96 aes128-cts-hmac-sha1-96
[realms]
 SECURITY.TEST = {
  kdc = 127.0.0.1:10088
 }
CONF
# Only the enctypes that LoggerBase implements.
cat > "$DIR/kdc.conf" <<CONF
[kdcdefaults]
 kdc_listen = 127.0.0.1:10088
 kdc_tcp_listen = 127.0.0.1:10088
[realms]
 SECURITY.TEST = {
  database_name = $DIR/principal
  key_stash_file = $DIR/stash
  acl_file = $DIR/kadm5.acl
  master_key_type = aes256-cts-hmac-sha1-96
  supported_enctypes = aes256-cts-hmac-sha1-96:normal aes128-cts-hmac-sha1-96:normal
  default_principal_flags = +preauth
 }
[logging]
 kdc = FILE:$DIR/kdc.log
CONF
touch "$DIR/kadm5.acl"
export KRB5_CONFIG="$DIR/krb5.conf" KRB5_KDC_PROFILE="$DIR/kdc.conf"
kdb5_util create -s -r SECURITY.TEST -P master-secret >/dev/null
kadmin.local -r SECURITY.TEST -q "addprinc -pw UserPassword1 testuser" >/dev/null 2>&1
kadmin.local -r SECURITY.TEST -q "addprinc -pw ServicePassword1 HTTP/service.security.test" >/dev/null 2>&1
krb5kdc -r SECURITY.TEST -P "$DIR/krb5kdc.pid"
wait_port 10088 10 || { echo "KDC did not start"; cat "$DIR/kdc.log"; exit 1; }
echo "KDC SECURITY.TEST on 127.0.0.1:10088"
