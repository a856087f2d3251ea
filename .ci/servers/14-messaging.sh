#!/usr/bin/env bash
# Messaging servers for the issue-14 tests (tests/Security.Tests/Messaging), all on loopback:
# mosquitto (MQTT, anonymous) on 127.0.0.1:10883; rabbitmq-server with its AMQP 1.0 plugin on
# 127.0.0.1:10672 (user guest/guest, Erlang distribution port 10673); prosody (XMPP c2s) on
# 127.0.0.1:10222 for the domain localhost with the users alice/alice-pw and bob/bob-pw.
# Config, data and logs are under /tmp/security-ci/messaging/.
set -euo pipefail
SUDO=${SUDO:-}
. "$(dirname "$0")/lib.bash"
SUDOE=${SUDO:+$SUDO -E}
$SUDO apt-get -o DPkg::Lock::Timeout=300 install -y --no-install-recommends mosquitto rabbitmq-server prosody
D=/tmp/security-ci/messaging
as_user() { # as_user USER COMMAND...: the daemon runs as its own system user
  local u=$1; shift
  if [ "$(id -u)" = 0 ]; then runuser -u "$u" -- "$@"; else sudo -u "$u" "$@"; fi
}
export HOME=$D/rabbitmq RABBITMQ_NODENAME=security14@localhost RABBITMQ_NODE_IP_ADDRESS=127.0.0.1 \
  RABBITMQ_NODE_PORT=10672 RABBITMQ_DIST_PORT=10673 ERL_EPMD_ADDRESS=127.0.0.1 \
  RABBITMQ_MNESIA_BASE=$D/rabbitmq/mnesia RABBITMQ_LOG_BASE=$D/rabbitmq/log \
  RABBITMQ_ENABLED_PLUGINS_FILE=$D/rabbitmq/enabled_plugins RABBITMQ_CONFIG_FILE=$D/rabbitmq/rabbitmq.conf \
  RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS="-kernel inet_dist_use_interface {127,0,0,1}"

# Stop the instances a run before started.
stop_pidfile $D/mosquitto.pid
stop_pidfile $D/prosody/prosody.pid
[ -d $D/rabbitmq ] && $SUDOE /usr/lib/rabbitmq/bin/rabbitmqctl stop >/dev/null 2>&1 || true
stop_pidfile $D/rabbitmq/pid
$SUDO rm -rf $D
$SUDO mkdir -p $D/rabbitmq/log $D/prosody/data

# mosquitto: drops root and runs as the mosquitto user.
$SUDO tee $D/mosquitto.conf >/dev/null <<EOF
listener 10883 127.0.0.1
allow_anonymous true
persistence false
log_dest file $D/mosquitto.log
EOF
$SUDO touch $D/mosquitto.log && $SUDO chown mosquitto $D/mosquitto.log
$SUDO setsid mosquitto -c $D/mosquitto.conf </dev/null >/dev/null 2>&1 &
echo $! | $SUDO tee $D/mosquitto.pid >/dev/null

# rabbitmq: AMQP 1.0 through the rabbitmq_amqp1_0 plugin; the Erlang cookie is in $HOME.
$SUDO tee $D/rabbitmq/rabbitmq.conf >/dev/null <<EOF
listeners.tcp.1 = 127.0.0.1:10672
loopback_users = none
EOF
$SUDOE /usr/lib/rabbitmq/bin/rabbitmq-plugins --offline enable rabbitmq_amqp1_0 >/dev/null
$SUDOE setsid /usr/lib/rabbitmq/bin/rabbitmq-server </dev/null >$D/rabbitmq/log/startup.log 2>&1 &
echo $! | $SUDO tee $D/rabbitmq/pid >/dev/null

# prosody: refuses to run as root, so it runs as the prosody user.
$SUDO tee $D/prosody/prosody.cfg.lua >/dev/null <<EOF
pidfile = "$D/prosody/prosody.pid"
data_path = "$D/prosody/data"
daemonize = false
log = { info = "$D/prosody/prosody.log" }
interfaces = { "127.0.0.1" }
c2s_ports = { 10222 }
c2s_direct_tls_ports = { }
legacy_ssl_ports = { }
s2s_ports = { }
component_ports = { }
http_ports = { }
https_ports = { }
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_plain"
modules_enabled = { "roster"; "saslauth"; "tls"; "disco"; "presence"; "message"; "iq"; "ping" }
modules_disabled = { "s2s" }
VirtualHost "localhost"
EOF
$SUDO chown -R prosody $D/prosody
as_user prosody prosodyctl --config $D/prosody/prosody.cfg.lua register alice localhost alice-pw >/dev/null 2>&1
as_user prosody prosodyctl --config $D/prosody/prosody.cfg.lua register bob localhost bob-pw >/dev/null 2>&1
as_user prosody setsid prosody --config $D/prosody/prosody.cfg.lua </dev/null >/dev/null 2>&1 &

for port in 10883 10222 10672; do
  wait_port $port 120 || { echo "port $port does not answer"; exit 1; }
done
echo "messaging servers up: MQTT 10883, AMQP 10672, XMPP 10222"
