#!/usr/bin/env bash
# Starts the SQL Server stand-in: MariaDB on 127.0.0.1 with a private data folder (initialised on the first run),
# then the TDS listener (QIPortal.SqlServerStandIn) that hands the product's T-SQL to it. stop.sh stops both.
# Settings (environment): QIPORTAL_SQL_PORT (TDS port, 14330), QIPORTAL_MARIADB_PORT (13306),
# QIPORTAL_SQL_USER / QIPORTAL_SQL_PASSWORD (SQL login, qiportal/qiportal), QIPORTAL_SQL_DATABASE (qiportal).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
data="$here/.data"
export QIPORTAL_SQL_PORT="${QIPORTAL_SQL_PORT:-14330}"
export QIPORTAL_MARIADB_PORT="${QIPORTAL_MARIADB_PORT:-13306}"
export QIPORTAL_SQL_DATABASE="${QIPORTAL_SQL_DATABASE:-qiportal}"
user="${QIPORTAL_SQL_USER:-qiportal}"
password="${QIPORTAL_SQL_PASSWORD:-qiportal}"
sock="$data/mariadb.sock"
mkdir -p "$data"

opts=(--no-defaults --datadir="$data/db" --user="$(id -un)" --lower-case-table-names=1
	--character-set-server=utf8mb4 --collation-server=utf8mb4_uca1400_ai_ci)
fresh=0
if [ ! -d "$data/db/mysql" ]; then
	mariadb-install-db "${opts[@]}" --auth-root-authentication-method=socket --skip-test-db >"$data/install.log" 2>&1
	fresh=1
fi
if ! mariadb-admin --no-defaults --socket="$sock" -u root ping >/dev/null 2>&1; then
	mariadbd "${opts[@]}" --socket="$sock" --pid-file="$data/mariadb.pid" --bind-address=127.0.0.1 \
		--port="$QIPORTAL_MARIADB_PORT" --sql-mode=MSSQL,NO_BACKSLASH_ESCAPES --skip-log-bin \
		--innodb-buffer-pool-size=64M --log-error="$data/mariadb.err" >/dev/null 2>&1 &
	for _ in $(seq 60); do
		mariadb-admin --no-defaults --socket="$sock" -u root ping >/dev/null 2>&1 && break
		sleep 0.5
	done
fi
if [ "$fresh" = 1 ]; then
	mariadb --no-defaults --socket="$sock" -u root <<SQL
CREATE DATABASE IF NOT EXISTS \`$QIPORTAL_SQL_DATABASE\`;
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$password';
GRANT ALL ON *.* TO '$user'@'127.0.0.1';
SQL
fi

# The stand-in runs from its own copy, so that a build of the solution never overwrites the running files.
dotnet build "$here/SqlServer.csproj" -nologo -clp:ErrorsOnly -v:q
if [ -f "$data/standin.pid" ] && kill -0 "$(cat "$data/standin.pid")" 2>/dev/null; then
	kill "$(cat "$data/standin.pid")"
	sleep 1
fi
rm -rf "$data/bin" && cp -r "$here/bin/Debug" "$data/bin"
nohup dotnet "$data/bin/QIPortal.SqlServerStandIn.dll" >"$data/standin.log" 2>&1 &
echo $! >"$data/standin.pid"
for _ in $(seq 60); do
	(exec 3<>"/dev/tcp/127.0.0.1/$QIPORTAL_SQL_PORT") 2>/dev/null && { echo "SQL Server stand-in on 127.0.0.1,$QIPORTAL_SQL_PORT"; exit 0; }
	sleep 0.5
done
echo "SQL Server stand-in did not start; see $data/standin.log" >&2
exit 1
