#!/bin/bash
# Installs what dynCompile needs on Debian (Mono, PostgreSQL), starts PostgreSQL, which stands in
# for SQL Server, makes the login and database of src/App.config and loads the schema and the
# README's example. Safe to run twice.
set -e
cd "$(dirname "$0")"
missing=""
for pkg in mono-complete postgresql; do
    dpkg -s $pkg >/dev/null 2>&1 || missing="$missing $pkg"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
service postgresql start
sql() { su postgres -c "psql -tAc \"$1\""; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'dyncompile'")" = 1 ] ||
    sql "CREATE ROLE dyncompile LOGIN PASSWORD 'dyncompile'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname = 'dyncompile'")" = 1 ] ||
    sql "CREATE DATABASE dyncompile OWNER dyncompile"
PGPASSWORD=dyncompile PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -U dyncompile -d dyncompile -q -v ON_ERROR_STOP=1 \
    -f schema.sql -f example.sql
