#!/usr/bin/env bash
# Arranca el PostgreSQL que hace de servidor Oracle (como root): el cluster, el rol y la BD de los ajustes
# (ejemplo/appsettings.json) y la tabla de cambios. Se puede lanzar las veces que haga falta.
set -euo pipefail
cd "$(dirname "$0")/.."
USUARIO=integraciones CLAVE=integraciones BD=integraciones

command -v pg_ctlcluster >/dev/null || { apt-get update && apt-get install -y postgresql; }
VERSION=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$VERSION main " || pg_createcluster "$VERSION" main
pg_ctlcluster "$VERSION" main start &>/dev/null || pg_ctlcluster "$VERSION" main status >/dev/null

psql_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt -v usuario="$USUARIO" -v clave="$CLAVE" -v bd="$BD" <<< "$1"; }
[ "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname = :'usuario'")" = 1 ] ||
    psql_postgres "CREATE ROLE :\"usuario\" LOGIN PASSWORD :'clave'"
[ "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname = :'bd'")" = 1 ] ||
    psql_postgres "CREATE DATABASE :\"bd\" OWNER :\"usuario\""
PGPASSWORD=$CLAVE PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h localhost -U "$USUARIO" -d "$BD" \
    -f src/Repositorios/Contextos/Configuraciones/CAMBIOS_INTEG.sql
