#!/usr/bin/env bash
# Installs the Debian packages the project needs, when missing.
set -euo pipefail
need=()
for p in mono-complete mono-fastcgi-server4 nginx-light mariadb-server mariadb-client; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi
