#!/usr/bin/env bash
# Installs what the back end needs (Debian's packages), starts PostgreSQL and loads the database
# anew: role and database ylfn on 127.0.0.1, the schema (src/schema.sql), the sample data (stubs/data.sql).
set -euo pipefail
cd "$(dirname "$0")/.."
need=""
for p in mono-devel postgresql nginx-light mono-fastcgi-server4; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
pg_start() { pg_ctlcluster 15 main start >/dev/null 2>&1 || pg_ctlcluster 15 main status >/dev/null; }
# A socket lock file left by a server that was killed stops a start: it is dropped and the start tried again.
pg_start || { rm -f /var/run/postgresql/.s.PGSQL.5432.lock; pg_start; }
psql_pg() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
psql_pg -tc "select 1 from pg_roles where rolname='ylfn'" | grep -q 1 || psql_pg -c "create role ylfn login password 'ylfn'"
psql_pg -tc "select 1 from pg_database where datname='ylfn'" | grep -q 1 || psql_pg -c "create database ylfn owner ylfn"
cat src/schema.sql stubs/data.sql | PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=ylfn psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U ylfn ylfn
