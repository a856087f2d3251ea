#!/usr/bin/env bash
# Archive tools for the archive tests: zip/unzip/zipinfo, 7z, bzip2 and compress/uncompress
# read what the library writes and write what it reads; tar and gzip are part of every Debian system.
# Nothing is started.
set -euo pipefail
SUDO="${SUDO:-}"
$SUDO apt-get install -y --no-install-recommends unzip zip p7zip-full bzip2 ncompress >/dev/null
