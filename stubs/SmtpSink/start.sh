#!/usr/bin/env bash
# Starts the mail sink in place of an SMTP server: Debian's python3-aiosmtpd on 127.0.0.1:${QIPORTAL_SMTP_PORT:-2525} in the
# background, keeping every mail it receives in the maildir received/ (new/ holds one file per mail).
cd "$(dirname "$0")"
[ -f smtpsink.pid ] && kill -0 "$(cat smtpsink.pid)" 2>/dev/null && { echo "already running ($(cat smtpsink.pid))"; exit 0; }
py=python3
"$py" -c "import aiosmtpd" 2>/dev/null || py=/usr/bin/python3
mkdir -p received/tmp received/new received/cur
nohup "$py" -m aiosmtpd -n -l "127.0.0.1:${QIPORTAL_SMTP_PORT:-2525}" -c aiosmtpd.handlers.Mailbox received >smtpsink.log 2>&1 &
echo $! >smtpsink.pid
echo "SMTP sink started (pid $!, port ${QIPORTAL_SMTP_PORT:-2525})"
