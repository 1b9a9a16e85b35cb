#!/bin/sh
# Runs the updater example: starts an FTP server (python3-pyftpdlib) and the updater host stand-in on 127.0.0.1,
# runs the example, then stops both.
set -e
cd "$(dirname "$0")"
work=$(mktemp -d)
mkdir "$work/ftp"
port=$(/usr/bin/python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$port" -w -d "$work/ftp" 2>/dev/null &
ftp=$!
mono bin/Debug/UptodataServer.exe edition=Professional oem=melvetia product=DataSuite oemcode=3 productcode=12 &
host=$!
trap 'kill $ftp $host; rm -rf "$work"' EXIT
sleep 2
mono bin/Debug/UpdaterExample.exe "$port" "$work"
