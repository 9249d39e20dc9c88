#!/usr/bin/env bash
# Stops what start.sh started: the SQL Server stand-in, then MariaDB.
here="$(cd "$(dirname "$0")" && pwd)"
data="$here/.data"
if [ -f "$data/standin.pid" ]; then
	kill "$(cat "$data/standin.pid")" 2>/dev/null
	rm -f "$data/standin.pid"
fi
mariadb-admin --no-defaults --socket="$data/mariadb.sock" -u root shutdown 2>/dev/null
exit 0
