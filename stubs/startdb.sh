#!/usr/bin/env bash
# Stand-in for the Oracle server: starts a local MariaDB (its own data folder, 127.0.0.1:${MES_DB_PORT:-3391}),
# creates the database "mes" and its user, the Oracle pieces MariaDB lacks (wm_concat, the cols view),
# and loads src/schema.sql afresh in sql_mode=ORACLE, then any SQL files given as arguments.
set -euo pipefail
cd "$(dirname "$0")/.."
DIR=${MES_DB_DIR:-${TMPDIR:-/tmp}/mes-mariadb}
PORT=${MES_DB_PORT:-3391}
SOCK=$DIR/mysqld.sock
if [ ! -d "$DIR/mysql" ]; then
  mkdir -p "$DIR"
  mariadb-install-db --no-defaults --datadir="$DIR" --user=root --lower-case-table-names=1 >"$DIR/install.log" 2>&1
fi
if ! mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1; then
  mariadbd --no-defaults --datadir="$DIR" --socket="$SOCK" --port="$PORT" --bind-address=127.0.0.1 --skip-name-resolve \
    --lower-case-table-names=1 --character-set-server=utf8mb4 --user=root \
    --pid-file="$DIR/mysqld.pid" --log-error="$DIR/error.log" &
  for _ in $(seq 60); do
    mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break
    sleep 0.5
  done
fi
db() { mariadb --no-defaults --socket="$SOCK" -uroot "$@"; }
db <<'SQL'
drop database if exists mes;
create database mes character set utf8mb4;
create user if not exists 'mes'@'%' identified by 'mes';
grant all on mes.* to 'mes'@'%';
use mes;
delimiter //
create aggregate function wm_concat(x text) returns text
begin
  declare r text default null;
  declare continue handler for not found return r;
  loop
    fetch group next row;
    if x is not null then set r = if(r is null, x, concat(r, ',', x)); end if;
  end loop;
end //
delimiter ;
create view cols as select upper(table_name) table_name, upper(column_name) column_name,
  case when data_type in ('varchar', 'char') then 'VARCHAR2' when data_type in ('datetime', 'date', 'timestamp') then 'DATE'
       when data_type in ('longtext', 'mediumtext', 'text') then 'CLOB' when data_type = 'float' then 'FLOAT' else 'NUMBER' end data_type
  from information_schema.columns where table_schema = database();
SQL
for f in src/schema.sql "$@"; do
  db --init-command="set sql_mode=ORACLE" mes <"$f"
done
