#!/usr/bin/env bash
# Installs and starts what the Report Server and its tests need on a Debian machine:
# Mono, Xvfb, MariaDB with the hq database, CUPS with a CUPS-PDF queue named PDF (and pdftotext
# for the tests to read what it printed), and
# mail.company.example pointed at this machine. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
packages="mono-complete xvfb xauth mariadb-server cups printer-driver-cups-pdf poppler-utils"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  apt-get install -y -qq $missing >/dev/null
fi

# Mail goes to the host the code names; it is this machine.
grep -q "mail.company.example" /etc/hosts || echo "127.0.0.1 mail.company.example" >> /etc/hosts

# MariaDB on 127.0.0.1, the hq database and its login, and the schema.
service mariadb start >/dev/null
for i in $(seq 30); do mariadb -e "SELECT 1" >/dev/null 2>&1 && break; sleep 1; done
mariadb -e "DROP DATABASE IF EXISTS hq; CREATE DATABASE hq;
  CREATE USER IF NOT EXISTS 'hq'@'localhost' IDENTIFIED BY 'hq'; GRANT ALL ON hq.* TO 'hq'@'localhost';
  CREATE USER IF NOT EXISTS 'hq'@'127.0.0.1' IDENTIFIED BY 'hq'; GRANT ALL ON hq.* TO 'hq'@'127.0.0.1';"
mariadb hq < VELRINIX/src/VELRINIX/hq.sql

# CUPS with the virtual printer PDF as the default; its files land in ~/PDF.
service cups start >/dev/null
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 1; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -E -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
lpadmin -d PDF
