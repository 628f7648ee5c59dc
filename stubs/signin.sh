#!/bin/sh
# Sign-in stand-in: signing in is another program's work. This stores a new token in Redis as that
# program does (token:<token> holding {"yhid","userid","dwid"}, for a day) and prints the token.
# Usage: stubs/signin.sh YHID USERID DWID   (REDIS_HOST / REDIS_PORT: default 127.0.0.1:6379)
set -e
[ $# -eq 3 ] || { echo "usage: $0 YHID USERID DWID" >&2; exit 2; }
token=$(head -c 16 /dev/urandom | od -An -tx1 | tr -d ' \n')
redis-cli -h "${REDIS_HOST:-127.0.0.1}" -p "${REDIS_PORT:-6379}" set "token:$token" \
  "{\"yhid\":\"$1\",\"userid\":\"$2\",\"dwid\":\"$3\"}" ex 86400 >/dev/null
echo "$token"
