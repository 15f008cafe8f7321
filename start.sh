#!/usr/bin/env bash
# Starts the site: MariaDB with the database, its user and schema, the build, fastcgi-mono-server4 and nginx.
# Settings: PORT (the site, default 8080) and FASTCGI_PORT (default 9000), both on 127.0.0.1.
# The database's name, user and password are those of the connection string in src/Web.config.
set -euo pipefail
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
DB_NAME=backoffice DB_USER=backoffice DB_PASSWORD=backoffice
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN=$ROOT/.run
mkdir -p "$RUN"

if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
fi
mysql -uroot <<SQL
CREATE DATABASE IF NOT EXISTS $DB_NAME;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON $DB_NAME.* TO '$DB_USER'@'localhost', '$DB_USER'@'127.0.0.1';
SQL
mysql -uroot "$DB_NAME" < "$ROOT/db/schema.sql"

dotnet build "$ROOT/src/BackOffice.csproj" -nologo -v quiet

# A new start serves the new build.
[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
pkill -f "fastcgi-mono-server4.exe.*tcp:127.0.0.1:$FASTCGI_PORT" || true
sleep 1

setsid nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FASTCGI_PORT \
    >"$RUN/fastcgi.log" 2>&1 < /dev/null &
sed -e "s|@RUN@|$RUN|g" -e "s|@ROOT@|$ROOT/src|g" -e "s|@PORT@|$PORT|g" -e "s|@FASTCGI_PORT@|$FASTCGI_PORT|g" \
    "$ROOT/deploy/nginx.conf" > "$RUN/nginx.conf"
nginx -p "$RUN" -c "$RUN/nginx.conf"

for i in $(seq 1 60); do
    if curl -sf -o /dev/null "http://127.0.0.1:$PORT/ApplicationError.aspx"; then
        echo "Serving http://127.0.0.1:$PORT/BackOfficeForNetNet.aspx"
        exit 0
    fi
    sleep 1
done
echo "The site did not answer on port $PORT; see $RUN/fastcgi.log" >&2
exit 1
