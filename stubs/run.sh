#!/usr/bin/env bash
# Runs a command beside a throwaway PostgreSQL cluster, which stands in for the portal's SQL Server,
# then stops it and exits with the command's code. Usage: stubs/run.sh COMMAND [ARGS...]
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
pg=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)

free_port() {
    local port
    while :; do
        port=$((20000 + RANDOM % 20000))
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null || { echo "$port"; return; }
    done
}

# PostgreSQL won't run as root, so root runs it as the postgres user.
as_postgres() {
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

data=$(mktemp -d)
[ "$(id -u)" != 0 ] || chown postgres "$data"
db_port=$(free_port)
stop() {
    as_postgres "$pg/pg_ctl" -D "$data/db" -m fast stop >/dev/null 2>&1 || true
    rm -rf "$data"
}
trap stop EXIT

as_postgres "$pg/initdb" -D "$data/db" -U postgres -A trust -N >/dev/null
as_postgres "$pg/pg_ctl" -D "$data/db" -l "$data/db.log" -w \
    -o "-p $db_port -k $data -c listen_addresses=127.0.0.1" start >/dev/null
psql() { "$pg/psql" -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$db_port" -U postgres "$@"; }
psql -d postgres -c "CREATE DATABASE portal"
psql -d portal -f "$root/src/Database/Portal.sql" >/dev/null
export MYPOLICY_DB="Data Source=127.0.0.1,$db_port;Initial Catalog=portal;User ID=postgres"

set +e
"$@"
code=$?
exit $code
