#!/usr/bin/env bash
# Stops what start.sh started: the web host, the QI ERP stand-in, the SQL Server stand-in and MariaDB.
here="$(cd "$(dirname "$0")" && pwd)"
run="${QIPORTAL_RUN:-$here/stubs/Xsp4/.run}"
if [ -f "$run/site.pid" ]; then
	kill "$(cat "$run/site.pid")" 2>/dev/null && echo "web host stopped"
	rm -f "$run/site.pid"
fi
bash "$here/stubs/QIAppServer/stop.sh"
bash "$here/stubs/SmtpSink/stop.sh"
bash "$here/stubs/SqlServer/stop.sh"
