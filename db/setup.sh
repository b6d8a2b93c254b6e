#!/bin/bash
# Starts the local PostgreSQL cluster (installing Debian's package first when it is missing),
# recreates role and database encore and loads db/schema.sql.
set -e
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null || [ -z "$(ls /usr/lib/postgresql 2>/dev/null)" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -1)
if ! pg_lsclusters -h | grep -q "^$version main"; then
    pg_createcluster "$version" main >/dev/null
fi
pg_ctlcluster "$version" main start >/dev/null 2>&1 || true
until pg_isready -q -h localhost; do sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS encore;
DROP ROLE IF EXISTS encore;
CREATE ROLE encore LOGIN PASSWORD 'encore';
CREATE DATABASE encore OWNER encore;
SQL
PGPASSWORD=encore psql -q -v ON_ERROR_STOP=1 -h localhost -U encore -d encore -f schema.sql
