#!/usr/bin/env bash
# Starts or stops a MariaDB server of this checkout on 127.0.0.1:3306, data in .mariadb/.
# It stands in for SQL Server and MySQL: every store the programs name is a database on it,
# reached as user "one" with password "one" (the programs' One.json say the same).
set -euo pipefail
cd "$(dirname "$0")/.."
DATA="$PWD/.mariadb"
case "${1:-start}" in
  start)
    if ! command -v mariadbd >/dev/null; then
      apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
    fi
    if [ ! -d "$DATA/db/mysql" ]; then
      mkdir -p "$DATA"
      mariadb-install-db --user=root --datadir="$DATA/db" --auth-root-authentication-method=normal >/dev/null 2>&1 || true
    fi
    mariadbd --user=root --datadir="$DATA/db" --bind-address=127.0.0.1 --port=3306 \
      --socket="$DATA/mysqld.sock" --pid-file="$DATA/mysqld.pid" --log-error="$DATA/error.log" \
      --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
      --lower-case-table-names=1 --max-connections=2000 >/dev/null 2>&1 &
    for i in $(seq 1 60); do
      mariadb --socket="$DATA/mysqld.sock" -uroot -e "select 1" >/dev/null 2>&1 && break
      sleep 1
    done
    mariadb --socket="$DATA/mysqld.sock" -uroot -e "
      CREATE USER IF NOT EXISTS 'one'@'127.0.0.1' IDENTIFIED BY 'one';
      CREATE USER IF NOT EXISTS 'one'@'localhost' IDENTIFIED BY 'one';
      GRANT ALL ON *.* TO 'one'@'127.0.0.1' WITH GRANT OPTION;
      GRANT ALL ON *.* TO 'one'@'localhost' WITH GRANT OPTION;"
    echo "mariadb: up on 127.0.0.1:3306"
    ;;
  stop)
    if [ -f "$DATA/mysqld.pid" ]; then kill "$(cat "$DATA/mysqld.pid")" 2>/dev/null || true; fi
    for i in $(seq 1 30); do [ -f "$DATA/mysqld.pid" ] || break; sleep 1; done
    echo "mariadb: stopped"
    ;;
esac
