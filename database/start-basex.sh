#!/bin/bash
# Starts the BaseX database server (Debian package basex) on 127.0.0.1:1984 with the databases
# the programs use: AT3DB (made from AT3DB.xml beside this script when it does not exist yet),
# an empty PRSDB, and the user sysdba (password as in 020 AT3DB_Access.cs) with write access to
# both. A server already answering on 127.0.0.1:1984 is reused. Its data lives in .basex/.
#   start-basex.sh          start (or reuse) the server
#   start-basex.sh --reset  the same, then set AT3DB and PRSDB back to the seed
#   start-basex.sh stop     stop the server
set -e
cd "$(dirname "$0")"
HOME_DIR="$PWD/.basex"
SEED="$PWD/AT3DB.xml"
DB_USER=sysdba
DB_PASSWORD='<DB_PASSWORD>'
export JAVA_ARGS="-Dorg.basex.path=$HOME_DIR/"
mkdir -p "$HOME_DIR"

answers() { (exec 3<>/dev/tcp/127.0.0.1/1984) 2>/dev/null; }
admin() {
  basexclient -n127.0.0.1 -p1984 -Uadmin -Padmin "$@" >/dev/null 2>"$HOME_DIR/client.err" ||
    { grep -v '^\[warning\]' "$HOME_DIR/client.err" >&2; return 1; }
}
# $1 = true() to replace existing content by the seed (in place: open sessions do not stop it).
seed() {
  admin -c "XQUERY if (not(db:exists('AT3DB'))) then db:create('AT3DB', '$SEED', 'AT3DB.xml') else if ($1) then db:replace('AT3DB', 'AT3DB.xml', '$SEED') else ()" \
    -c "XQUERY if (not(db:exists('PRSDB'))) then db:create('PRSDB', <ROOT/>, 'PRSDB.xml') else if ($1) then db:replace('PRSDB', 'PRSDB.xml', <ROOT/>) else ()" \
    -c "XQUERY if (user:exists('$DB_USER')) then () else user:create('$DB_USER', '$DB_PASSWORD')" \
    -c "GRANT WRITE ON AT3DB TO $DB_USER" -c "GRANT WRITE ON PRSDB TO $DB_USER"
}

exec 9>"$HOME_DIR/lock"
flock 9
if [ "$1" = stop ]; then
  answers && basexserver -p1984 stop 9>&- >/dev/null 2>&1
  for i in $(seq 1 50); do answers || exit 0; sleep 0.3; done
  exit 1
fi
if ! answers; then
  setsid basexserver -n127.0.0.1 -p1984 </dev/null >"$HOME_DIR/server.log" 2>&1 9>&- &
  for i in $(seq 1 100); do answers && break; sleep 0.3; done
  answers || { echo "basexserver did not start, see $HOME_DIR/server.log" >&2; exit 1; }
  seed "$([ "$1" = --reset ] && echo 'true()' || echo 'false()')"
elif [ "$1" = --reset ]; then
  seed 'true()'
fi
