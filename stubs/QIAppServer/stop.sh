#!/usr/bin/env bash
# Stops the QI ERP application server stand-in started by start.sh.
cd "$(dirname "$0")"
[ -f qiappserver.pid ] || { echo "not running"; exit 0; }
kill "$(cat qiappserver.pid)" 2>/dev/null && echo "QIAppServer stopped"
rm -f qiappserver.pid
