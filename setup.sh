#!/usr/bin/env bash
# Installs the Debian packages the service needs when they are missing, then sets up the
# PostgreSQL stand-in for SQL Server (stubs/sqlserver-standin.sh). Used by test.sh and start.sh.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
for pkg in mono-complete mono-fastcgi-server4 nginx-light postgresql unixodbc odbc-postgresql; do
    dpkg -s "$pkg" >/dev/null 2>&1 || missing+=("$pkg")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

bash stubs/sqlserver-standin.sh
