#!/usr/bin/env bash
# Runs a command beside a throwaway PostgreSQL cluster, which stands in for the portal's SQL Server,
# and the stand-in server for Twilio, SendGrid and Paycloud (stubs/StandIn), then stops both and
# exits with the command's code. Usage: stubs/run.sh COMMAND [ARGS...]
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
standin=
stop() {
    [ -z "$standin" ] || kill "$standin" 2>/dev/null || true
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

key() { echo "${1:-}$(od -An -tx1 -N16 /dev/urandom | tr -d ' \n')"; }
export MYPOLICY_TWILIO_SID=$(key AC) MYPOLICY_TWILIO_TOKEN=$(key) MYPOLICY_SENDGRID_KEY=$(key SG.) MYPOLICY_PAYCLOUD_KEY=$(key)
standin_port=$(free_port)
export MYPOLICY_STANDIN="http://127.0.0.1:$standin_port"
dotnet build -v q -nologo "$root/stubs/StandIn" >/dev/null
dotnet "$root/stubs/StandIn/bin/Debug/net10.0/StandIn.dll" --urls "$MYPOLICY_STANDIN" &
standin=$!
for _ in $(seq 100); do
    (exec 3<>"/dev/tcp/127.0.0.1/$standin_port") 2>/dev/null && break
    sleep 0.2
done

"$@"
