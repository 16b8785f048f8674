#!/usr/bin/env bash
# Runs the example program end to end. It starts the servers (scripts/servidores.sh), makes the
# system database with one company already stored ("Empresa Existente"), a fresh company database
# from sql/ (empresa_ejemplo: on PostgreSQL, and on MariaDB too for mysql), and a folder with the
# client DLL files, then runs the example under Xvfb and stops the servers.
# Usage: scripts/ejemplo.sh postgres|mysql [Key=value ...]   (e.g. "Descripcion=Empresa Existente")
set -euo pipefail
cd "$(dirname "$0")/.."
motor=${1:-postgres}
shift || true
dotnet build examples/AltaEmpresa -v q -nologo > /dev/null
bash scripts/servidores.sh start
trap 'bash scripts/servidores.sh stop' EXIT

export PGPASSWORD=${PG_CLAVE:-postgres}
pg="psql -h 127.0.0.1 -p ${PG_PORT:-55432} -U postgres -q -v ON_ERROR_STOP=1"
$pg -d postgres -c "CREATE DATABASE sistema" -c "CREATE DATABASE empresa_ejemplo"
$pg -d sistema -f sql/sistema_postgres.sql \
    -c "INSERT INTO dbo.\"Empresa\" VALUES (1, 'Npgsql', 'Empresa Existente')" \
    -c "INSERT INTO dbo.\"EmpresaAtributosConexion\" VALUES (1, 1, 'otro-servidor'), (1, 2, '5432'), (1, 3, 'otra')"
$pg -d empresa_ejemplo -f sql/empresa_postgres.sql
if [ "$motor" = mysql ]; then
    my="mariadb -h 127.0.0.1 -P ${MY_PORT:-53306} -upsig -p${MY_CLAVE:-psig}"
    $my -e "CREATE DATABASE empresa_ejemplo"
    $my empresa_ejemplo < sql/empresa_mysql.sql
fi

dlls=$(mktemp -d)
touch "$dlls"/atgdbl_psig6std_pgsql_p63_d5.0.2_{cvts,cvtc}_.dll
MONO_IOMAP=all xvfb-run -a mono examples/AltaEmpresa/bin/Debug/net48/AltaEmpresa.exe \
    "examples/AltaEmpresa/$motor.conf" "RutaDlls=$dlls" "$@"
