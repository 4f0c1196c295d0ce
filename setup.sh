#!/bin/bash
# Points dbhost.example (Service1's database host) at this machine, starts MariaDB, lets root in over TCP
# with the empty password and loads the visanet schema. Harmless to run twice.
set -e
cd "$(dirname "$0")"
grep -q '^127\.0\.0\.1 dbhost\.example$' /etc/hosts || echo '127.0.0.1 dbhost.example' >> /etc/hosts
service mariadb start
mariadb -e "ALTER USER root@localhost IDENTIFIED VIA mysql_native_password USING PASSWORD('') OR unix_socket;"
mariadb < src/visanet.sql
