#!/usr/bin/env bash
# Stand-in for the office printer that "چاپ رسمی" (Ctrl+P) prints on: starts Debian's CUPS if it
# is not running, adds a queue named PDF on the CUPS-PDF driver and makes it the default, so Mono's
# print preview has a printer and its print button writes a PDF (under /var/spool/cups-pdf or the
# user's ~/PDF). Safe to run again.
set -e
running() { lpstat -r 2>/dev/null | grep -q "scheduler is running"; }
running || cupsd
for i in $(seq 1 50); do running && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
lpstat -d
