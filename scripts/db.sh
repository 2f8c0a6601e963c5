#!/usr/bin/env bash
# Installs MariaDB when missing, starts it when down, and creates the user and grants of the
# connection string in Briletro.Api/appsettings.json (tests make and drop databases of their own).
set -euo pipefail
if ! command -v mariadbd >/dev/null 2>&1 && ! command -v mysqld >/dev/null 2>&1; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null
  for _ in $(seq 1 30); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE USER IF NOT EXISTS 'briletro'@'127.0.0.1' IDENTIFIED BY 'briletro';
GRANT ALL PRIVILEGES ON *.* TO 'briletro'@'127.0.0.1'; FLUSH PRIVILEGES;"
