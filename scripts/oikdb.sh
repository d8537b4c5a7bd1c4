#!/usr/bin/env bash
# Starts (or reuses) a throw-away PostgreSQL cluster for the web server and (re)creates database oikdb
# in it: src/Sql/oikdb.sql, then stubs/Belbeno.Oik.Tm/tms.sql.
#
# The cluster lives in ${TMPDIR:-/tmp}/oikdb-$OIK_SQL_PORT (data/ and server.log), listens on
# 127.0.0.1:${OIK_SQL_PORT:-55432} only (no unix socket), trust auth, superuser postgres.
# As root the server runs as the postgres OS user. A second call reuses the running server and
# recreates the database. Stop it with:
#   runuser -u postgres -- pg_ctl -D "${TMPDIR:-/tmp}/oikdb-55432/data" stop   (without runuser when not root)
set -euo pipefail

repo_root="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
port="${OIK_SQL_PORT:-55432}"
work_dir="${TMPDIR:-/tmp}/oikdb-$port"
data_dir="$work_dir/data"
log_file="$work_dir/server.log"
schema_sql="$repo_root/src/Sql/oikdb.sql"
tms_sql="$repo_root/stubs/Belbeno.Oik.Tm/tms.sql"

# Server binaries: initdb on PATH, else the newest Debian PostgreSQL.
if command -v initdb >/dev/null 2>&1 && command -v pg_ctl >/dev/null 2>&1; then
    initdb_bin="$(command -v initdb)"
    pg_ctl_bin="$(command -v pg_ctl)"
else
    pg_bin="$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1 || true)"
    if [[ -z "$pg_bin" || ! -x "$pg_bin/initdb" ]]; then
        echo "oikdb: initdb not found; install PostgreSQL (apt-get install -y postgresql)" >&2
        exit 1
    fi
    initdb_bin="$pg_bin/initdb"
    pg_ctl_bin="$pg_bin/pg_ctl"
fi
if ! command -v psql >/dev/null 2>&1; then
    echo "oikdb: psql not found; install PostgreSQL (apt-get install -y postgresql)" >&2
    exit 1
fi

# The server refuses to run as root: then run server commands as the postgres OS user.
as_server=()
if [[ "$(id -u)" == 0 ]]; then
    if ! id -u postgres >/dev/null 2>&1; then
        echo "oikdb: running as root, but there is no postgres OS user" >&2
        exit 1
    fi
    as_server=(runuser -u postgres --)
fi

# Server commands run from the temp folder, never from the work tree.
mkdir -p "$work_dir"
if [[ "$(id -u)" == 0 ]]; then
    chown postgres: "$work_dir"
fi
chmod 700 "$work_dir"
cd "$work_dir"
if ! "${as_server[@]}" test -w "$work_dir"; then
    echo "oikdb: $work_dir is not writable by the server user (set TMPDIR to a folder it can reach)" >&2
    exit 1
fi

run_psql() {
    PGOPTIONS="-c client_min_messages=warning" psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$port" -U postgres "$@"
}

# A server that went down uncleanly leaves postmaster.pid behind; once another process
# holds that pid, pg_ctl takes the server for running. Such a file names no postgres process: drop it.
pid_file="$data_dir/postmaster.pid"
if [[ -f "$pid_file" && "$(cat "/proc/$(head -n 1 "$pid_file")/comm" 2>/dev/null)" != postgres ]]; then
    rm -f "$pid_file"
fi

if "${as_server[@]}" "$pg_ctl_bin" -D "$data_dir" status >/dev/null 2>&1; then
    echo "oikdb: reusing the server running from $data_dir on 127.0.0.1:$port"
else
    if [[ ! -f "$data_dir/PG_VERSION" ]]; then
        # No cluster yet (or a broken one from an interrupted call): make a fresh one.
        rm -rf "$data_dir"
        echo "oikdb: initdb $data_dir"
        "${as_server[@]}" "$initdb_bin" -D "$data_dir" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
        "${as_server[@]}" tee -a "$data_dir/postgresql.conf" >/dev/null <<CONF

# oikdb.sh: throw-away cluster for the web server
listen_addresses = '127.0.0.1'
port = $port
unix_socket_directories = ''
CONF
    fi
    echo "oikdb: starting the server on 127.0.0.1:$port (log: $log_file)"
    if ! "${as_server[@]}" "$pg_ctl_bin" -D "$data_dir" -l "$log_file" -w -t 60 start >/dev/null; then
        echo "oikdb: the server did not start; end of $log_file:" >&2
        tail -n 20 "$log_file" >&2 || true
        exit 1
    fi
fi

echo "oikdb: recreating database oikdb"
run_psql -d postgres -c 'DROP DATABASE IF EXISTS oikdb WITH (FORCE)' -c 'CREATE DATABASE oikdb'

echo "oikdb: loading ${schema_sql#"$repo_root"/}"
run_psql -d oikdb -f "$schema_sql"

if [[ -f "$tms_sql" ]]; then
    echo "oikdb: loading ${tms_sql#"$repo_root"/}"
    run_psql -d oikdb -f "$tms_sql"
else
    echo "oikdb: skipping ${tms_sql#"$repo_root"/} (not there yet)"
fi

echo "oikdb: ready: Host=127.0.0.1;Port=$port;Database=oikdb;Username=postgres"
