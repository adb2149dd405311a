#!/usr/bin/env bash
# Installs Debian's MariaDB server when it is missing, starts it on 127.0.0.1 (a server
# already running is reused) and creates the database and the user that the tests and the
# example use. Run as root.
set -e
if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    nohup /usr/sbin/mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 >/dev/null 2>&1 &
    for i in $(seq 60); do
        mariadb-admin ping >/dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS nnprovider;
CREATE USER IF NOT EXISTS 'nnprovider'@'localhost' IDENTIFIED BY 'nnprovider';
CREATE USER IF NOT EXISTS 'nnprovider'@'127.0.0.1' IDENTIFIED BY 'nnprovider';
GRANT ALL PRIVILEGES ON *.* TO 'nnprovider'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO 'nnprovider'@'127.0.0.1';
SQL
