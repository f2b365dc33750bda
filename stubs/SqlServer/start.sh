#!/usr/bin/env bash
# Stand-in replacing SQL Server for this project: starts PostgreSQL (cluster in <repo>/.run/pg, port 54329),
# recreates database quaveria, builds and starts the TDS stand-in on 127.0.0.1:14330 and loads src/App_Data/quaveria.sql.
# Usage: stubs/SqlServer/start.sh [repo-root]   (idempotent; safe to run again)
set -euo pipefail
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
REPO="$(cd "${1:-$HERE/../..}" && pwd)"
RUN="$REPO/.run"; PGDIR="$RUN/pg"; PGBIN=/usr/lib/postgresql/15/bin; PGPORT=54329
mkdir -p "$RUN"

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
mkdir -p "$PGDIR"; chmod o+x "$RUN"
if [ "$(id -u)" = 0 ]; then   # initdb refuses root: the cluster belongs to user postgres
  chown -R postgres "$PGDIR"
  if ! runuser -u postgres -- test -w "$PGDIR"; then   # repo below a folder postgres cannot enter
    PGDIR="/var/tmp/quaveria-pg-$(printf %s "$REPO" | md5sum | cut -c1-8)"; mkdir -p "$PGDIR"; chown -R postgres "$PGDIR"
    echo "note: $RUN/pg is not reachable for user postgres, cluster kept in $PGDIR"
  fi
fi

if [ ! -f "$PGDIR/data/PG_VERSION" ]; then
  as_pg "$PGBIN/initdb" -D "$PGDIR/data" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >"$RUN/pg-initdb.log"
fi
if ! as_pg "$PGBIN/pg_ctl" -D "$PGDIR/data" status >/dev/null 2>&1; then
  as_pg "$PGBIN/pg_ctl" -D "$PGDIR/data" -l "$PGDIR/postgres.log" -w -t 60 \
    -o "-p $PGPORT -k $PGDIR -c listen_addresses=127.0.0.1" start >/dev/null
fi
PSQL=("$PGBIN/psql" -h "$PGDIR" -p $PGPORT -U postgres -v ON_ERROR_STOP=1 -q)

# stop a previous stand-in before the database it uses is dropped
if [ -f "$RUN/sqlserver.pid" ]; then
  kill "$(cat "$RUN/sqlserver.pid")" 2>/dev/null || true
  for _ in $(seq 50); do kill -0 "$(cat "$RUN/sqlserver.pid")" 2>/dev/null || break; sleep 0.1; done
  rm -f "$RUN/sqlserver.pid"
fi
"${PSQL[@]}" -d postgres -c "DROP DATABASE IF EXISTS quaveria WITH (FORCE)" -c "CREATE DATABASE quaveria"

(cd "$HERE" && dotnet build -c Release -o "$HERE/bin" --nologo -v q >"$RUN/sqlserver-build.log" 2>&1) \
  || { cat "$RUN/sqlserver-build.log"; exit 1; }

export SQLSTUB_PG="Host=$PGDIR;Port=$PGPORT;Username=postgres;Database=quaveria"
nohup dotnet "$HERE/bin/SqlServer.dll" >"$RUN/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"
for _ in $(seq 300); do
  if (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; then break; fi
  kill -0 "$(cat "$RUN/sqlserver.pid")" 2>/dev/null || { cat "$RUN/sqlserver.log"; exit 1; }
  sleep 0.1
done
if [ -f "$REPO/src/App_Data/quaveria.sql" ]; then
  dotnet "$HERE/bin/SqlServer.dll" --load "$REPO/src/App_Data/quaveria.sql"
fi
echo "SQL Server stand-in on 127.0.0.1:14330 (pid $(cat "$RUN/sqlserver.pid")), PostgreSQL on port $PGPORT"
