#!/usr/bin/env bash
# Starts the services the player talks to, first installing what is missing from Debian: MariaDB with
# the player's schema (db/schema.sql) and the database web service stand-in (stubs/DbService, on
# DB_SERVICE_URL); the customer's FTP host stand-in (stubs/ftp_server.py); ffmpeg, for the host
# stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."

sudo=""
[ "$(id -u)" = 0 ] || sudo=sudo
missing=""
for package in curl ffmpeg mariadb-server python3-pyftpdlib; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq $missing
fi

$sudo mysqladmin ping >/dev/null 2>&1 || $sudo service mariadb start >/dev/null
$sudo mysql <<'SQL'
CREATE DATABASE IF NOT EXISTS player;
CREATE USER IF NOT EXISTS 'player'@'localhost' IDENTIFIED BY 'player';
GRANT ALL ON player.* TO 'player'@'localhost';
SQL
$sudo mysql player < db/schema.sql

# Waits up to a minute for the command to succeed.
wait_for() {
    for _ in $(seq 120); do
        "$@" && return 0
        sleep 0.5
    done
    echo "services.sh: no answer from: $*" >&2
    return 1
}

url=${DB_SERVICE_URL:-http://localhost:5080}
if ! curl -s -o /dev/null "$url"; then
    dotnet build -v q stubs/DbService
    nohup dotnet stubs/DbService/bin/Debug/net10.0/DbService.dll > /tmp/db-service.log 2>&1 &
    wait_for curl -s -o /dev/null "$url"
fi

ftp="curl -s -o /dev/null -u ${FTP_USER:-customer}:${FTP_PASSWORD:-secret} ftp://localhost:${FTP_PORT:-2121}/"
if ! $ftp; then
    nohup /usr/bin/python3 stubs/ftp_server.py > /tmp/ftp-server.log 2>&1 &
    wait_for $ftp
fi
