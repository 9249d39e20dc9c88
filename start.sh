#!/usr/bin/env bash
# Starts QIPortal: builds the solution, copies the assemblies to site/bin, starts the stand-ins it needs (MariaDB and
# the SQL Server stand-in, the QI ERP stand-in), installs the database on the first start through the product's own
# installer (WebInstaller.aspx?Exec=InstallDB, Installation.config -> Install.InstallDB) and serves site/ on
# http://127.0.0.1:8080/ (stubs/Xsp4 in place of xsp4, which does not start on Mono 6.8). stop.sh stops it all.
# Settings (environment): QIPORTAL_WEB_PORT (8080), QIPORTAL_SITE (the site folder, site/), QIPORTAL_NO_BUILD=1
# (use the assemblies already built, the web host included), QIPORTAL_NO_APPSERVER=1 (no QI ERP stand-in), QIPORTAL_RUN (folder of the pid and log files, stubs/Xsp4/.run/), and those of
# stubs/SqlServer/start.sh (QIPORTAL_SQL_PORT, QIPORTAL_MARIADB_PORT, QIPORTAL_SQL_USER, QIPORTAL_SQL_PASSWORD, QIPORTAL_SQL_DATABASE); the
# connection strings of the site's web.config and Installation.config are pointed at the same port and database.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
site="$(cd "${QIPORTAL_SITE:-$here/site}" && pwd)"
port="${QIPORTAL_WEB_PORT:-8080}"
export QIPORTAL_SQL_PORT="${QIPORTAL_SQL_PORT:-14330}" QIPORTAL_MARIADB_PORT="${QIPORTAL_MARIADB_PORT:-13306}"
db="${QIPORTAL_SQL_DATABASE:-qiportal}"
run="${QIPORTAL_RUN:-$here/stubs/Xsp4/.run}"
export MONO_IOMAP=all
mkdir -p "$run"

if [ "${QIPORTAL_NO_BUILD:-}" != 1 ]; then
	dotnet build "$here/QIPortal.slnx" -nologo -clp:ErrorsOnly -v:q
	dotnet build "$here/stubs/Xsp4/Xsp4.csproj" -nologo -clp:ErrorsOnly -v:q >/dev/null
fi
mkdir -p "$site/bin"
for f in web.config Installation.config; do
	sed -i -E "s/Server=127\.0\.0\.1,[0-9]+;Database=[^;]+;/Server=127.0.0.1,$QIPORTAL_SQL_PORT;Database=$db;/" "$site/$f"
done
for d in "$here"/[0-9][0-9][0-9]_*/bin/Debug; do
	cp -u "$d"/*.dll "$site/bin/" 2>/dev/null || true
done
cp -u "$here/stubs/Xsp4/bin/Debug/QIPortal.Xsp4.exe" "$site/bin/"

# Stand-ins: the SQL Server stand-in only when nothing answers on its port (a running one is left as it is).
(exec 3<>"/dev/tcp/127.0.0.1/$QIPORTAL_SQL_PORT") 2>/dev/null || bash "$here/stubs/SqlServer/start.sh"
[ "${QIPORTAL_NO_APPSERVER:-}" = 1 ] || bash "$here/stubs/QIAppServer/start.sh"
(exec 3<>"/dev/tcp/127.0.0.1/${QIPORTAL_SMTP_PORT:-2525}") 2>/dev/null || bash "$here/stubs/SmtpSink/start.sh"

sql() {
	mariadb --no-defaults -h 127.0.0.1 -P "$QIPORTAL_MARIADB_PORT" -u "${QIPORTAL_SQL_USER:-qiportal}" \
		-p"${QIPORTAL_SQL_PASSWORD:-qiportal}" -N -e "$1"
}
# serve <root> <port> <pid file> <log>: the web host in the background, waiting until it answers.
serve() {
	nohup mono "$1/bin/QIPortal.Xsp4.exe" --root "$1" --address 127.0.0.1 --port "$2" >"$4" 2>&1 &
	echo $! >"$3"
	for _ in $(seq 60); do
		(exec 3<>"/dev/tcp/127.0.0.1/$2") 2>/dev/null && return 0
		sleep 0.5
	done
	echo "web host did not start; see $4" >&2
	return 1
}

# The installation's data key (~/qidata.bin, read by AesQI, which encodes stored passwords and settings), made once
# per site: 32 random bytes in the AES-CBC form AesQI reads them in.
if [ ! -f "$site/qidata.bin" ]; then
	QIDATA="$site/qidata.bin" csharp -e 'var aes = new System.Security.Cryptography.RijndaelManaged { Key = new byte[32], IV = new byte[16] };
		var k = new byte[32]; System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(k);
		System.IO.File.WriteAllBytes(System.Environment.GetEnvironmentVariable("QIDATA"), aes.CreateEncryptor().TransformFinalBlock(k, 0, 32));'
fi

# First start: the database through the product's installer, run from an install folder beside the site (the site's
# own Global.asax initialises the portal from the database, which does not exist yet).
sql "CREATE DATABASE IF NOT EXISTS \`$db\`"
if [ "$(sql "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = '$db' AND TABLE_NAME = 'qi_configuration'")" = 0 ]; then
	inst="$run/install"
	rm -rf "$inst" && mkdir -p "$inst/Install/QIPortal/Install"
	cp "$site/Installation.config" "$site/WebInstaller.aspx" "$inst/"
	ln -s "$site/bin" "$inst/bin"
	ln -s "$site/qidata.bin" "$inst/qidata.bin"
	ln -s "$site/Install/QIPortal/Install/DB" "$inst/Install/QIPortal/Install/DB"
	cat >"$inst/web.config" <<'XML'
<configuration><system.web><compilation debug="false" /><httpModules>
<add name="ThreadAbortSilencer" type="FENDANIA.Portal.Installer.ThreadAbortSilencerModule, FENDANIA.Portal.Installer" />
</httpModules></system.web></configuration>
XML
	# the installer's host on a free port of its own (the next one may be taken, e.g. by another running site)
	iport="$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
	serve "$inst" "$iport" "$run/install.pid" "$run/install.log"
	python3 - "http://127.0.0.1:$iport/WebInstaller.aspx?Exec=InstallDB" "$run/install.out" <<'PY' || true
import sys, urllib.request, urllib.error
try:
	body = urllib.request.urlopen(sys.argv[1], timeout=600).read()
except urllib.error.HTTPError as e:
	body = e.read()
open(sys.argv[2], "wb").write(body)
PY
	kill "$(cat "$run/install.pid")" 2>/dev/null || true
	rm -f "$run/install.pid"
	if [ "$(sql "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = '$db' AND TABLE_NAME = 'qi_configuration'")" = 0 ]; then
		echo "Database install failed; see $run/install.log (web host), $run/install.out (answer), $inst/WebInstaller.err" >&2
		sed -n 's/.*<h2 class="exceptionMessage">\([^<]*\)<.*/\1/p' "$run/install.out" >&2
		head -20 "$inst/WebInstaller.err" >&2 2>/dev/null || true
		exit 1
	fi
	echo "Database installed"
fi

if [ -f "$run/site.pid" ] && kill -0 "$(cat "$run/site.pid")" 2>/dev/null; then
	kill "$(cat "$run/site.pid")"
	sleep 1
fi
serve "$site" "$port" "$run/site.pid" "$run/site.log"
echo "QIPortal on http://127.0.0.1:$port/"
