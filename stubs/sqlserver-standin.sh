#!/usr/bin/env bash
# Stand-in for the SQL Server that holds Brims and MinovioMobile: PostgreSQL, reached through
# unixODBC and psqlODBC under the driver name "SQL Server". Starts the cluster, registers the
# driver name, creates the login and the databases brims and minoviomobile (schema dbo, on the
# search_path) and loads db/<name>.sql into a database when it is created. In brims it adds the
# implicit varchar-to-bigint cast SQL Server makes (OD_UnitId=Asset_ID). Safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."

pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start

if ! grep -q '^\[SQL Server\]' /etc/odbcinst.ini 2>/dev/null; then
    printf '[SQL Server]\nDescription=PostgreSQL standing in for SQL Server\nDriver=psqlodbcw.so\n' >> /etc/odbcinst.ini
fi

psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA $*"; }

if [ -z "$(psql_admin "-c \"select 1 from pg_roles where rolname='frims'\"")" ]; then
    psql_admin "-c \"create role frims login password 'frims'\""
fi

for db in brims minoviomobile; do
    if [ -z "$(psql_admin "-c \"select 1 from pg_database where datname='$db'\"")" ]; then
        psql_admin "-c \"create database $db owner frims\""
        psql_admin "-d $db -c \"create schema dbo authorization frims; alter database $db set search_path to dbo\""
        PGPASSWORD=frims psql -h 127.0.0.1 -U frims -d "$db" -v ON_ERROR_STOP=1 -q -f "db/$db.sql"
    fi
done

if [ -z "$(psql_admin "-d brims -c \"select 1 from pg_cast where castsource='varchar'::regtype and casttarget='bigint'::regtype\"")" ]; then
    psql_admin "-d brims -c \"create cast (varchar as bigint) with inout as implicit\""
fi
