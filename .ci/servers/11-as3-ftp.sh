#!/usr/bin/env bash
# AS3 tests (tests/Security.Tests/B2b): vsftpd on 127.0.0.1:10021 (passive ports 10030-10039) with the
# test user as3test / as3pass, whose home is a writable directory the AS3 sender and receiver share.
set -euo pipefail
SUDO="${SUDO:-}"
. "$(dirname "$0")/lib.bash"
command -v vsftpd >/dev/null || $SUDO apt-get install -y --no-install-recommends vsftpd
DIR=/tmp/security-ci/as3-ftp
$SUDO mkdir -p "$DIR/empty" "$DIR/home"
if ! id as3test >/dev/null 2>&1; then
  $SUDO useradd --home-dir "$DIR/home" --shell /bin/bash as3test
fi
echo 'as3test:as3pass' | $SUDO chpasswd
$SUDO chown as3test "$DIR/home"
$SUDO tee "$DIR/vsftpd.conf" >/dev/null <<CONF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=10021
background=NO
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
pam_service_name=vsftpd
secure_chroot_dir=$DIR/empty
pasv_enable=YES
pasv_min_port=10030
pasv_max_port=10039
pasv_address=127.0.0.1
seccomp_sandbox=NO
xferlog_enable=YES
xferlog_file=$DIR/xfer.log
vsftpd_log_file=$DIR/vsftpd.log
CONF
stop_pidfile "$DIR/vsftpd.pid"
$SUDO sh -c "vsftpd '$DIR/vsftpd.conf' >'$DIR/stdout.log' 2>&1 & echo \$! > '$DIR/vsftpd.pid'"
wait_port 10021 10 && { echo "vsftpd ready on 127.0.0.1:10021"; exit 0; }
echo "vsftpd did not start" >&2; cat "$DIR/stdout.log" >&2; exit 1
