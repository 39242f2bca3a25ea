#!/usr/bin/env bash
# PostgreSQL for the SQL Server stand-in (stubs/SqlServer): installs Debian's package when it is
# missing, starts the server and lets the current user in as a superuser.
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
versao=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$versao *main" || pg_createcluster "$versao" main
pg_ctlcluster "$versao" main start 2>/dev/null || true
until pg_isready -q; do sleep 1; done
usuario=$(id -un)
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = '$usuario'\"" | grep -q 1 \
  || su postgres -c "createuser -s $usuario"
