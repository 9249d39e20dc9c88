#!/usr/bin/env bash
# Starts the QI ERP application server stand-in on 127.0.0.1:${QI_APPSERVER_PORT:-8093} in the background.
cd "$(dirname "$0")"
[ -f qiappserver.pid ] && kill -0 "$(cat qiappserver.pid)" 2>/dev/null && { echo "already running ($(cat qiappserver.pid))"; exit 0; }
mkdir -p received
nohup python3 qiappserver.py >>received/qiappserver.log 2>&1 &
echo $! >qiappserver.pid
echo "QIAppServer started (pid $!, port ${QI_APPSERVER_PORT:-8093})"
