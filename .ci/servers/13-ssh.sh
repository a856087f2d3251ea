#!/usr/bin/env bash
# A second OpenSSH server on 127.0.0.1:10022 (not the machine's port 22 service) with
# its own config, host keys and pid file under /tmp/security-ci/ssh/, a test user "sshtest"
# (password "sshtest-pw") whose authorized key is the client key pair made here
# ($D/id_rsa, PEM, read by tests/Security.Tests/Ssh), sftp subsystem internal-sftp, and scp.
set -euo pipefail
SUDO="${SUDO:-}"
. "$(dirname "$0")/lib.bash"
$SUDO apt-get install -y --no-install-recommends openssh-server openssh-client
D=/tmp/security-ci/ssh
$SUDO mkdir -p "$D" /run/sshd
stop_pidfile "$D/sshd.pid"
id sshtest >/dev/null 2>&1 || $SUDO useradd -m -s /bin/sh sshtest
echo 'sshtest:sshtest-pw' | $SUDO chpasswd
H=$(getent passwd sshtest | cut -d: -f6)
$SUDO mkdir -p "$H/.ssh"
[ -f "$D/id_rsa" ] || $SUDO ssh-keygen -q -t rsa -b 2048 -m PEM -N '' -C sshtest -f "$D/id_rsa"
$SUDO chmod 644 "$D/id_rsa"
$SUDO cp "$D/id_rsa.pub" "$H/.ssh/authorized_keys"
$SUDO chown -R sshtest: "$H/.ssh"; $SUDO chmod 700 "$H/.ssh"; $SUDO chmod 600 "$H/.ssh/authorized_keys"
for t in rsa ecdsa ed25519; do
  [ -f "$D/ssh_host_${t}_key" ] || $SUDO ssh-keygen -q -t $t -N '' -f "$D/ssh_host_${t}_key"
done
$SUDO tee "$D/sshd_config" >/dev/null <<CONF
Port 10022
ListenAddress 127.0.0.1
HostKey $D/ssh_host_rsa_key
HostKey $D/ssh_host_ecdsa_key
HostKey $D/ssh_host_ed25519_key
PidFile $D/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication yes
UsePAM no
AllowUsers sshtest
AllowTcpForwarding yes
Subsystem sftp internal-sftp
LogLevel VERBOSE
CONF
$SUDO /usr/sbin/sshd -f "$D/sshd_config" -E "$D/sshd.log"
for i in $(seq 1 50); do
  if timeout 2 bash -c 'exec 3<>/dev/tcp/127.0.0.1/10022 && head -c 4 <&3' 2>/dev/null | grep -q SSH; then echo "sshd on 127.0.0.1:10022"; exit 0; fi
  sleep 0.2
done
echo "sshd did not answer on 10022" >&2; cat "$D/sshd.log" >&2; exit 1
