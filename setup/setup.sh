#!/usr/bin/env bash
# Installs and starts MariaDB and the MariaDB ODBC driver, then loads setup/database.sql.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server unixodbc odbc-mariadb >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server unixodbc odbc-mariadb
fi
service mariadb status >/dev/null 2>&1 || service mariadb start
mariadb < database.sql
