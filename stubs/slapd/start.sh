#!/bin/sh
# Stand-in for Active Directory: starts Debian's slapd on 127.0.0.1 at a free port with the account
# in security.ldif, and writes the address that the Domain setting takes to run/domain.
set -e
cd "$(dirname "$0")"
[ -f run/slapd.pid ] && kill "$(cat run/slapd.pid)" 2>/dev/null && sleep 1
rm -rf run
mkdir -p run/data
sed "s|@RUN@|$PWD/run|" slapd.conf > run/slapd.conf
slapadd -f run/slapd.conf -l security.ldif
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
slapd -f run/slapd.conf -h "ldap://127.0.0.1:$port/"
echo "127.0.0.1:$port/dc=security,dc=local" > run/domain
