#!/usr/bin/env bash
# Servers for the network tests (tests/Security.Tests/Net): vsftpd on 127.0.0.1:10121 (passive
# 10130-10139, user sectest/sectest), slapd on 127.0.0.1:10389 (suffix dc=security,dc=test, admin
# cn=admin,dc=security,dc=test / adminpw) and dnsmasq on 127.0.0.1:10053 (zone security.test).
set -euo pipefail
SUDO="${SUDO:-}"
. "$(dirname "$0")/lib.bash"
D=/tmp/security-ci/net
$SUDO apt-get install -y --no-install-recommends vsftpd slapd ldap-utils dnsmasq-base >/dev/null
$SUDO mkdir -p $D
$SUDO chmod 755 /tmp/security-ci $D

stop_pidfile $D/vsftpd.pid; stop_pidfile $D/slapd.pid; stop_pidfile $D/dnsmasq.pid
$SUDO rm -f $D/vsftpd.pid $D/slapd.pid $D/dnsmasq.pid

# FTP: a local user with a writable home; PAM wants a shell listed in /etc/shells.
id sectest >/dev/null 2>&1 || $SUDO useradd -M -d $D/ftp -s /bin/sh sectest
echo sectest:sectest | $SUDO chpasswd
$SUDO rm -rf $D/ftp && $SUDO mkdir -p $D/ftp /var/run/vsftpd/empty && $SUDO chown sectest $D/ftp
$SUDO tee $D/vsftpd.conf >/dev/null <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=10121
background=NO
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
pasv_enable=YES
pasv_address=127.0.0.1
pasv_min_port=10130
pasv_max_port=10139
seccomp_sandbox=NO
isolate=NO
isolate_network=NO
pam_service_name=vsftpd
secure_chroot_dir=/var/run/vsftpd/empty
xferlog_enable=YES
vsftpd_log_file=$D/vsftpd.log
CONF
$SUDO sh -c "nohup vsftpd $D/vsftpd.conf >$D/vsftpd.out 2>&1 & echo \$! >$D/vsftpd.pid"

# LDAP: an mdb database under $D/ldap with the base entries loaded by slapadd.
$SUDO rm -rf $D/ldap && $SUDO mkdir -p $D/ldap
$SUDO tee $D/slapd.conf >/dev/null <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
modulepath /usr/lib/ldap
moduleload back_mdb
pidfile $D/slapd.pid
database mdb
suffix "dc=security,dc=test"
rootdn "cn=admin,dc=security,dc=test"
rootpw adminpw
directory $D/ldap
CONF
$SUDO tee $D/base.ldif >/dev/null <<LDIF
dn: dc=security,dc=test
objectClass: dcObject
objectClass: organization
dc: security
o: Security Test

dn: ou=people,dc=security,dc=test
objectClass: organizationalUnit
ou: people
LDIF
$SUDO slapadd -f $D/slapd.conf -l $D/base.ldif
$SUDO slapd -f $D/slapd.conf -h ldap://127.0.0.1:10389/

# DNS: a test zone only, nothing forwarded.
$SUDO dnsmasq --conf-file=/dev/null --port=10053 --listen-address=127.0.0.1 --bind-interfaces \
  --no-resolv --no-hosts --pid-file=$D/dnsmasq.pid --log-facility=$D/dnsmasq.log \
  --host-record=www.security.test,127.0.0.5 --mx-host=security.test,mail.security.test,10 \
  --host-record=mail.security.test,127.0.0.6 --txt-record=security.test,"v=spf1 -all"

wait_port 10121 30 && for i in $(seq 1 30); do
  if ldapsearch -x -H ldap://127.0.0.1:10389 -b dc=security,dc=test -s base >/dev/null 2>&1 \
    && [ -s $D/dnsmasq.pid ]; then echo "net servers up"; exit 0; fi
  sleep 1
done
echo "net servers did not start" >&2; exit 1
