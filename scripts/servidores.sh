#!/usr/bin/env bash
# Starts or stops the PostgreSQL and MariaDB servers that the tests and the example use, on
# loopback, in a folder of their own (SERVIDORES_DIR). Usage: servidores.sh start|stop
# PostgreSQL listens on PG_PORT, with user postgres and password PG_CLAVE over TCP; MariaDB on
# MY_PORT, with user psig and password MY_CLAVE.
set -euo pipefail
dir=${SERVIDORES_DIR:-/tmp/utiles-alta-empresa-servidores}
PG_PORT=${PG_PORT:-55432}
MY_PORT=${MY_PORT:-53306}
PG_CLAVE=${PG_CLAVE:-postgres}
MY_CLAVE=${MY_CLAVE:-psig}
pgbin=/usr/lib/postgresql/15/bin

case "${1:-}" in
start)
    rm -rf "$dir"
    install -d -m 1777 "$dir"
    install -d -o postgres -m 700 "$dir/pg"
    echo "$PG_CLAVE" > "$dir/pgclave" && chown postgres "$dir/pgclave"
    runuser -u postgres -- "$pgbin/initdb" -D "$dir/pg" -U postgres --pwfile="$dir/pgclave" \
        --auth-local=trust --auth-host=scram-sha-256 > "$dir/pg-initdb.log"
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$dir/pg" -l "$dir/pg/servidor.log" -w \
        -o "-p $PG_PORT -k $dir -c listen_addresses=127.0.0.1" start > /dev/null
    runuser -u postgres -- psql -h "$dir" -p "$PG_PORT" -U postgres -qc "CREATE ROLE psig" postgres

    mariadb-install-db --datadir="$dir/my" --user=root > "$dir/my-install.log" 2>&1
    mariadbd --no-defaults --datadir="$dir/my" --socket="$dir/my.sock" --port="$MY_PORT" \
        --bind-address=127.0.0.1 --user=root --pid-file="$dir/my.pid" > "$dir/my.log" 2>&1 &
    for _ in $(seq 60); do
        mariadb --socket="$dir/my.sock" -uroot -e "SELECT 1" > /dev/null 2>&1 && break
        sleep 0.5
    done
    mariadb --socket="$dir/my.sock" -uroot -e "CREATE USER psig@'127.0.0.1' IDENTIFIED BY '$MY_CLAVE';
        GRANT ALL ON *.* TO psig@'127.0.0.1';"
    ;;
stop)
    if [ -f "$dir/pg/postmaster.pid" ]; then
        runuser -u postgres -- "$pgbin/pg_ctl" -D "$dir/pg" -m fast -w stop > /dev/null
    fi
    if [ -f "$dir/my.pid" ]; then
        pid=$(cat "$dir/my.pid")
        kill "$pid"
        while kill -0 "$pid" 2> /dev/null; do sleep 0.2; done
    fi
    ;;
*)
    echo "usage: $0 start|stop" >&2
    exit 2
    ;;
esac
