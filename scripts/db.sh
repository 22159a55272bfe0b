#!/usr/bin/env bash
# Installs what the back end needs here (Mono, MariaDB, an SMTP server), starts MariaDB on 127.0.0.1:3306 as the
# stand-in for SQL Server, creates the database and its login without password, and loads database/*.sql in order.
set -euo pipefail
cd "$(dirname "$0")/.."
need=()
command -v mono >/dev/null || need+=(mono-devel)
command -v mariadbd >/dev/null || need+=(mariadb-server)
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need+=(python3-aiosmtpd)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
data=${NORBEVIK_DB_DIR:-/var/tmp/norbevik-mariadb}
sock=$data/mysqld.sock
if ! mariadb-admin --socket="$sock" ping >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --lower-case-table-names=1 >/dev/null
  fi
  (setsid mariadbd --user=root --datadir="$data" --socket="$sock" --pid-file="$data/mysqld.pid" \
    --bind-address=127.0.0.1 --port=3306 --lower-case-table-names=1 --skip-log-bin \
    --log-error="$data/error.log" >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb --socket="$sock" -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS norbevik;
CREATE USER IF NOT EXISTS 'norbevik'@'127.0.0.1';
CREATE USER IF NOT EXISTS 'norbevik'@'localhost';
GRANT ALL ON *.* TO 'norbevik'@'127.0.0.1';
GRANT ALL ON *.* TO 'norbevik'@'localhost';
SQL
for f in database/*.sql; do
  mariadb -h127.0.0.1 -unorbevik norbevik < "$f"
done
