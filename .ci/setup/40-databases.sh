# Databases, capture and containers: PostgreSQL and MariaDB on loopback with throwaway
# data folders, Redis and memcached on loopback, libpcap for live capture, and the
# docker stand-in first on PATH.
# Sourced by .ci/run as root; safe to source again (running servers are left alone).

_lorlato_pkgs=""
for _p in postgresql mariadb-server mariadb-client redis-server memcached libpcap0.8; do
  dpkg -s "$_p" >/dev/null 2>&1 || _lorlato_pkgs="$_lorlato_pkgs $_p"
done
if [ -n "$_lorlato_pkgs" ]; then
  apt-get update -qq >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq -o DPkg::Lock::Timeout=600 $_lorlato_pkgs >/dev/null
  # The packages' own services (if they started) would hold the ports the throwaway servers use.
  service mariadb stop >/dev/null 2>&1 || true
  service postgresql stop >/dev/null 2>&1 || true
  service redis-server stop >/dev/null 2>&1 || true
  service memcached stop >/dev/null 2>&1 || true
fi

export LORLATO_PG_HOST=127.0.0.1 LORLATO_PG_PORT="${LORLATO_PG_PORT:-5432}"
export LORLATO_PG_USER=lorlato LORLATO_PG_PASSWORD=lorlato LORLATO_PG_DATABASE=lorlato
_pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
if ! "$_pgbin/pg_isready" -q -h 127.0.0.1 -p "$LORLATO_PG_PORT"; then
  _pgdir=$(mktemp -d /tmp/lorlato-pg.XXXXXX)
  chown postgres "$_pgdir"
  echo postgres > "$_pgdir/pw" && chown postgres "$_pgdir/pw"
  runuser -u postgres -- "$_pgbin/initdb" -D "$_pgdir/data" -U postgres --pwfile="$_pgdir/pw" \
    --auth-local=trust --auth-host=scram-sha-256 >/dev/null
  runuser -u postgres -- "$_pgbin/pg_ctl" -D "$_pgdir/data" -l "$_pgdir/log" -w \
    -o "-h 127.0.0.1 -p $LORLATO_PG_PORT -k $_pgdir" start >/dev/null
  runuser -u postgres -- "$_pgbin/psql" -h "$_pgdir" -p "$LORLATO_PG_PORT" -U postgres -qc \
    "CREATE ROLE lorlato LOGIN PASSWORD 'lorlato'" -c "CREATE DATABASE lorlato OWNER lorlato" >/dev/null
fi

export LORLATO_MARIADB_HOST=127.0.0.1 LORLATO_MARIADB_PORT="${LORLATO_MARIADB_PORT:-3306}"
export LORLATO_MARIADB_USER=lorlato LORLATO_MARIADB_PASSWORD=lorlato LORLATO_MARIADB_DATABASE=lorlato
if ! (exec 3<>"/dev/tcp/127.0.0.1/$LORLATO_MARIADB_PORT") 2>/dev/null; then
  _mdir=$(mktemp -d /tmp/lorlato-mariadb.XXXXXX)
  chown mysql "$_mdir"
  mariadb-install-db --user=mysql --datadir="$_mdir/data" --skip-test-db >/dev/null 2>&1
  (setsid mariadbd --user=mysql --datadir="$_mdir/data" --socket="$_mdir/sock" --pid-file="$_mdir/pid" \
    --bind-address=127.0.0.1 --port="$LORLATO_MARIADB_PORT" --skip-name-resolve >"$_mdir/log" 2>&1 &)
  for _i in $(seq 60); do [ -S "$_mdir/sock" ] && break; sleep 0.5; done
  mariadb --socket="$_mdir/sock" -u root -e "CREATE DATABASE lorlato;
    CREATE USER 'lorlato'@'127.0.0.1' IDENTIFIED BY 'lorlato';
    GRANT ALL ON lorlato.* TO 'lorlato'@'127.0.0.1';"
fi

export LORLATO_REDIS_HOST=127.0.0.1 LORLATO_REDIS_PORT="${LORLATO_REDIS_PORT:-6379}"
if ! (exec 3<>"/dev/tcp/127.0.0.1/$LORLATO_REDIS_PORT") 2>/dev/null; then
  _rdir=$(mktemp -d /tmp/lorlato-redis.XXXXXX)
  chown redis "$_rdir"
  runuser -u redis -- redis-server --bind 127.0.0.1 --port "$LORLATO_REDIS_PORT" --dir "$_rdir" \
    --save '' --appendonly no --daemonize yes --logfile "$_rdir/log" --pidfile "$_rdir/pid"
  for _i in $(seq 60); do (exec 3<>"/dev/tcp/127.0.0.1/$LORLATO_REDIS_PORT") 2>/dev/null && break; sleep 0.5; done
fi

export LORLATO_MEMCACHED_HOST=127.0.0.1 LORLATO_MEMCACHED_PORT="${LORLATO_MEMCACHED_PORT:-11211}"
if ! (exec 3<>"/dev/tcp/127.0.0.1/$LORLATO_MEMCACHED_PORT") 2>/dev/null; then
  memcached -d -u memcache -l 127.0.0.1 -p "$LORLATO_MEMCACHED_PORT" -U 0
  for _i in $(seq 60); do (exec 3<>"/dev/tcp/127.0.0.1/$LORLATO_MEMCACHED_PORT") 2>/dev/null && break; sleep 0.5; done
fi

# The tests' `docker` is the stand-in under stubs/docker (no daemon can run here).
export PATH="$PWD/stubs/docker:$PATH"
