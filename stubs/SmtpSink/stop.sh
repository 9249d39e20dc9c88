#!/usr/bin/env bash
# Stops the mail sink started by start.sh (the mails it kept stay in received/).
cd "$(dirname "$0")"
[ -f smtpsink.pid ] || { echo "not running"; exit 0; }
kill "$(cat smtpsink.pid)" 2>/dev/null && echo "SMTP sink stopped"
rm -f smtpsink.pid
