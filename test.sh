#!/usr/bin/env bash
# Builds the solution, starts a private PostgreSQL cluster on 127.0.0.1, loads the schema of
# Lorlaren.Core/database into a test database and runs every test project under tests/.
# Ends with one line: "N passed, N failed".
set -u
cd "$(dirname "$0")"
ROOT="$PWD"
PGBIN="${PGBIN:-$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)}"
PGDATA="$(mktemp -d /tmp/lorlaren-pg.XXXXXX)"
chmod 777 "$PGDATA"
PORT="$(python3 -c 'import socket;s=socket.socket();s.bind(("127.0.0.1",0));print(s.getsockname()[1])')"
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
stop_pg() { as_pg "$PGBIN/pg_ctl" -D "$PGDATA/data" -m fast stop >/dev/null 2>&1; rm -rf "$PGDATA"; }
as_pg "$PGBIN/initdb" -D "$PGDATA/data" -U postgres -A trust -E UTF8 --locale=C.UTF-8 >/dev/null || { echo "initdb failed"; exit 1; }
as_pg "$PGBIN/pg_ctl" -D "$PGDATA/data" -o "-h 127.0.0.1 -p $PORT -k $PGDATA" -l "$PGDATA/pg.log" -w start >/dev/null || { cat "$PGDATA/pg.log"; exit 1; }
trap stop_pg EXIT
as_pg "$PGBIN/psql" -h 127.0.0.1 -p "$PORT" -U postgres -q -c "alter user postgres password 'postgres'" -c "create database lorlaren_test" >/dev/null
for f in Lorlaren.Core/database/*.sql; do
  [ -e "$f" ] || continue
  "$PGBIN/psql" -h 127.0.0.1 -p "$PORT" -U postgres -d lorlaren_test -q -v ON_ERROR_STOP=1 -f "$f" >/dev/null 2>&1 || { echo "schema load failed: $f"; exit 1; }
done
export LORLAREN_DB_HOST=127.0.0.1 LORLAREN_DB_PORT="$PORT" LORLAREN_DB_USER=postgres LORLAREN_DB_PASSWORD=postgres
export PATH="$PGBIN:$PATH"
dotnet build Lorlaren.sln -v q -nologo -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
passed=0; failed=0; rc=0
for proj in tests/*/*.csproj; do
  # Each test project gets its own copy of the freshly loaded database.
  db="lorlaren_$(basename "$proj" .csproj | tr 'A-Z.' 'a-z_')"
  "$PGBIN/createdb" -h 127.0.0.1 -p "$PORT" -U postgres -T lorlaren_test "$db" || { failed=$((failed+1)); continue; }
  export LORLAREN_DB_NAME="$db"
  out="$(mktemp)"
  dotnet test "$proj" --no-build -v q -nologo 2>&1 | tee "$out"
  [ "${PIPESTATUS[0]}" = 0 ] || rc=1
  p=$(grep -oE 'Passed: +[0-9]+' "$out" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
  f=$(grep -oE 'Failed: +[0-9]+' "$out" | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
  passed=$((passed+p)); failed=$((failed+f)); rm -f "$out"
done
[ "$rc" = 0 ] || [ "$failed" -gt 0 ] || failed=$((failed+1))
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
