#!/usr/bin/env bash
# Installs what the site needs from Debian: Mono, its FastCGI host, nginx and MariaDB.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y --no-install-recommends mono-devel mono-fastcgi-server4 nginx-light mariadb-server mariadb-client curl
