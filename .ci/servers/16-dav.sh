#!/usr/bin/env bash
# WebDAV server for the issue-16 tests (tests/Security.Tests/Http): apache2 with mod_dav and
# mod_dav_fs on 127.0.0.1:10880, basic authentication (user alice, password alice-pw) over the
# DAV share at /dav/. Its own configuration; ServerRoot, PidFile, logs, DavLockDB and the
# DocumentRoot are under /tmp/security-ci/dav/.
set -euo pipefail
SUDO=${SUDO:-}
. "$(dirname "$0")/lib.bash"
$SUDO apt-get -o DPkg::Lock::Timeout=300 install -y --no-install-recommends apache2 apache2-utils curl
D=/tmp/security-ci/dav
M=/usr/lib/apache2/modules

# Stop the instance a run before started.
stop_pidfile $D/httpd.pid
$SUDO rm -rf $D
$SUDO mkdir -p $D/docs/dav $D/lock $D/run
$SUDO htpasswd -bc $D/htpasswd alice alice-pw >/dev/null 2>&1
$SUDO tee $D/httpd.conf >/dev/null <<EOF
ServerRoot "$D"
ServerName 127.0.0.1
Listen 127.0.0.1:10880
PidFile "$D/httpd.pid"
DefaultRuntimeDir "$D/run"
ErrorLog "$D/error.log"
LogLevel warn
User www-data
Group www-data
LoadModule mpm_event_module $M/mod_mpm_event.so
LoadModule authz_core_module $M/mod_authz_core.so
LoadModule authn_core_module $M/mod_authn_core.so
LoadModule authn_file_module $M/mod_authn_file.so
LoadModule authz_user_module $M/mod_authz_user.so
LoadModule auth_basic_module $M/mod_auth_basic.so
LoadModule dav_module $M/mod_dav.so
LoadModule dav_fs_module $M/mod_dav_fs.so
LoadModule dir_module $M/mod_dir.so
LoadModule mime_module $M/mod_mime.so
LoadModule setenvif_module $M/mod_setenvif.so
TypesConfig /etc/mime.types
DocumentRoot "$D/docs"
DavLockDB "$D/lock/DavLock"
<Directory "$D/docs">
  Require all granted
</Directory>
<Directory "$D/docs/dav">
  Dav On
  AuthType Basic
  AuthName "dav"
  AuthUserFile "$D/htpasswd"
  Require valid-user
</Directory>
EOF
$SUDO chown -R www-data:www-data $D/docs $D/lock
$SUDO apache2 -f $D/httpd.conf -k start
for i in $(seq 60); do
  curl -s -o /dev/null -u alice:alice-pw -X PROPFIND -H 'Depth: 0' http://127.0.0.1:10880/dav/ && exit 0
  sleep 0.5
done
echo "apache2 did not answer on 127.0.0.1:10880" >&2; cat $D/error.log >&2; exit 1
