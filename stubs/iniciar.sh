#!/usr/bin/env bash
# Starts ComercialAPP on this machine: PostgreSQL, the SQL Server stand-in on 127.0.0.1,1433 with the
# shop database (Loja) and BancoVendas made anew from src/Database plus the try-out seed, and then the
# phone stand-in in this terminal. Options go to stubs/Host (--preferencias <arquivo>).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/postgres.sh
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo
dotnet build stubs/Host/Host.csproj -v q -nologo
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll \
  --banco Loja=src/Database/Loja.sql,stubs/SqlServer/Seed/Loja.sql \
  --banco BancoVendas=src/Database/BancoVendas.sql,stubs/SqlServer/Seed/BancoVendas.sql \
  > /tmp/comercialapp-sqlserver.log 2>&1 &
servidor=$!
trap 'kill $servidor' EXIT
until (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null; do
  kill -0 $servidor 2>/dev/null || { cat /tmp/comercialapp-sqlserver.log; exit 1; }
  sleep 0.5
done
dotnet stubs/Host/bin/Debug/net10.0/Host.dll "$@"
