#!/usr/bin/env bash
# Starts or stops the site: PostgreSQL, the SQL Server stand-in, the Mono FastCGI server and nginx.
#   ./run.sh start | stop        (RESET_DB=1 ./run.sh start begins on a new, empty database)
# Ports: SITE_PORT (nginx, default 8080), FASTCGI_PORT (9000), PG_PORT (55432); the SQL Server
# stand-in listens on 14330, the port named in src/web.config.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=${RUN_DIR:-/tmp/backoffice}
SITE_PORT=${SITE_PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
PG_PORT=${PG_PORT:-55432}
SQLSERVER_PORT=14330
PG_BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
PGDATA=$RUN/pg

start() {
  mkdir -p "$RUN/nginx" "$RUN/mail" "$RUN/sqlimport" "$PGDATA" "src/ExportFiles/Dp Batch" src/Documents src/Import
  chmod 755 "$RUN" "$RUN/sqlimport"
  chown postgres "$PGDATA"
  if [ ! -f "$PGDATA/PG_VERSION" ]; then
    runuser -u postgres -- "$PG_BIN/initdb" -D "$PGDATA" -U postgres --auth=trust >/dev/null
  fi
  runuser -u postgres -- "$PG_BIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/log" -w \
    -o "-p $PG_PORT -k $PGDATA -c listen_addresses=127.0.0.1" start >/dev/null
  if [ -n "$RESET_DB" ]; then "$PG_BIN/dropdb" --if-exists -h 127.0.0.1 -p "$PG_PORT" -U postgres backoffice; fi
  if ! "$PG_BIN/psql" -h 127.0.0.1 -p "$PG_PORT" -U postgres -tAc "select 1 from pg_database where datname='backoffice'" | grep -q 1; then
    "$PG_BIN/createdb" -h 127.0.0.1 -p "$PG_PORT" -U postgres backoffice
    "$PG_BIN/psql" -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PG_PORT" -U postgres -d backoffice -f db/schema.sql >/dev/null
  fi

  SQLSERVER_PORT=$SQLSERVER_PORT PG_CONNECTION="Host=127.0.0.1;Port=$PG_PORT;Username=postgres;Database=backoffice" \
    nohup dotnet stubs/SqlServer/bin/SqlServer.dll >"$RUN/sqlserver.log" 2>&1 &
  echo $! >"$RUN/sqlserver.pid"

  MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FASTCGI_PORT \
    >"$RUN/fastcgi.log" 2>&1 &
  echo $! >"$RUN/fastcgi.pid"

  cat >"$RUN/nginx/nginx.conf" <<CONF
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
  access_log $RUN/nginx/access.log;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $ROOT/src;
    location / {
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
  nginx -c "$RUN/nginx/nginx.conf"

  for _ in $(seq 1 120); do
    if [ "$(curl -s -o /dev/null -w "%{http_code}" "http://127.0.0.1:$SITE_PORT/Login.aspx")" = 200 ]; then
      echo "Site up: sign in at http://127.0.0.1:$SITE_PORT/Login.aspx"
      return 0
    fi
    sleep 1
  done
  echo "the site did not answer; see $RUN/*.log" >&2
  return 1
}

stop() {
  [ -f "$RUN/nginx/nginx.pid" ] && kill "$(cat "$RUN/nginx/nginx.pid")" 2>/dev/null || true
  for name in fastcgi sqlserver; do
    if [ -f "$RUN/$name.pid" ]; then kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true; rm -f "$RUN/$name.pid"; fi
  done
  if [ -f "$PGDATA/postmaster.pid" ]; then runuser -u postgres -- "$PG_BIN/pg_ctl" -D "$PGDATA" -m fast -w stop >/dev/null || true; fi
}

case "$1" in
  start) start ;;
  stop) stop ;;
  *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
