#!/usr/bin/env bash
# Installs what a new machine lacks and builds the stand-ins (stubs/) and the tests.
set -e
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v fastcgi-mono-server4 >/dev/null || need="$need mono-fastcgi-server4"
command -v nginx >/dev/null || need="$need nginx-light"
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need="$need postgresql-15"
command -v curl >/dev/null || need="$need curl"
if [ -n "$need" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi
mkdir -p src/Bin
mcs -nologo -target:library -out:src/Bin/DevExpress.Web.dll -r:System.Web.dll -r:System.Data.dll stubs/DevExpress/*.cs
mcs -nologo -target:library -out:src/Bin/CrystalDecisions.dll -r:System.Web.dll -r:System.Data.dll stubs/CrystalDecisions/*.cs
dotnet build -nologo -v q stubs/SqlServer/SqlServer.csproj -o stubs/SqlServer/bin
if [ -d tests ]; then dotnet build -nologo -v q tests; fi
