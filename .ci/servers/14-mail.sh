#!/usr/bin/env bash
# Mail servers for the issue-14 tests (tests/Security.Tests/Messaging): exim4 takes SMTP on
# 127.0.0.1:10025 and delivers to the Maildirs of two test users (alice, bob @localhost), which
# dovecot serves over IMAP on 127.0.0.1:10143 and POP3 on 127.0.0.1:10110 (plaintext logins,
# passwords alice-pw and bob-pw). Config, mail and logs are under /tmp/security-ci/mail/.
set -euo pipefail
SUDO=${SUDO:-}
. "$(dirname "$0")/lib.bash"
$SUDO apt-get -o DPkg::Lock::Timeout=300 install -y --no-install-recommends exim4-daemon-light dovecot-imapd dovecot-pop3d
D=/tmp/security-ci/mail
# Stop the instances a run before started.
stop_pidfile $D/exim.pid
stop_pidfile $D/dovecot/master.pid
$SUDO rm -rf $D
$SUDO mkdir -p $D/spool $D/log $D/maildir $D/dovecot $D/dovecot-state
MAILUSER=Debian-exim
U=$(id -u $MAILUSER) G=$(id -g $MAILUSER)

$SUDO tee $D/exim.conf >/dev/null <<EOF
primary_hostname = localhost
spool_directory = $D/spool
log_file_path = $D/log/%slog
keep_environment =
tls_advertise_hosts =
local_interfaces = 127.0.0.1
domainlist local_domains = localhost
acl_smtp_rcpt = acl_rcpt
exim_user = $MAILUSER
exim_group = $MAILUSER
begin acl
acl_rcpt:
  accept domains = +local_domains
  deny message = relay not permitted
begin routers
local:
  driver = accept
  domains = +local_domains
  local_parts = alice : bob
  transport = maildir
begin transports
maildir:
  driver = appendfile
  directory = $D/maildir/\$local_part_data/Maildir
  maildir_format
  create_directory
  delivery_date_add
  envelope_to_add
  return_path_add
  user = $MAILUSER
EOF

$SUDO tee $D/users >/dev/null <<EOF
alice:{PLAIN}alice-pw:$U:$G::$D/maildir/alice
bob:{PLAIN}bob-pw:$U:$G::$D/maildir/bob
EOF

$SUDO tee $D/dovecot.conf >/dev/null <<EOF
protocols = imap pop3
listen = 127.0.0.1
base_dir = $D/dovecot
state_dir = $D/dovecot-state
log_path = $D/log/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = $U
mail_location = maildir:~/Maildir
pop3_uidl_format = %08Xu%08Xv
passdb {
  driver = passwd-file
  args = scheme=PLAIN $D/users
}
userdb {
  driver = passwd-file
  args = $D/users
}
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = 10143
  }
  inet_listener imaps {
    port = 0
  }
}
service pop3-login {
  inet_listener pop3 {
    address = 127.0.0.1
    port = 10110
  }
  inet_listener pop3s {
    port = 0
  }
}
EOF
$SUDO chown -R $MAILUSER:$MAILUSER $D/spool $D/log $D/maildir

# exim runs from its own config file, so it gives up root and runs as $MAILUSER.
$SUDO exim -C $D/exim.conf -bd -q1m -oX 10025 -oP $D/exim.pid </dev/null >$D/log/exim.out 2>&1
$SUDO dovecot -c $D/dovecot.conf </dev/null >$D/log/dovecot.out 2>&1

for port in 10025 10143 10110; do
  wait_port $port 30 || { echo "port $port does not answer"; exit 1; }
done
echo "mail servers up: SMTP 10025, IMAP 10143, POP3 10110"
