#!/usr/bin/env bash
# Installs MariaDB where it is missing, starts it, and creates the image cache's database, user and
# tables. Running it again does no harm.
set -euo pipefail
cd "$(dirname "$0")"

if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start

mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS image_cache;
CREATE USER IF NOT EXISTS 'image_cache'@'localhost' IDENTIFIED BY 'image_cache_pw';
GRANT ALL PRIVILEGES ON image_cache.* TO 'image_cache'@'localhost';
SQL
mariadb image_cache < src/Store/ImageCache/schema.sql
