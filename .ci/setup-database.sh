#!/usr/bin/env bash
# Sets up the report database host (run as root; safe to run again):
# starts PostgreSQL, lets the role "reporter" in from localhost without a password, makes the
# test database, registers the psqlODBC drivers "DalteNex Server" and "DalteNex" that
# PostgresProvider.GetCodeReportsStandardConnection names, and the test DSN "DalteNexTest".
# Needs the Debian packages postgresql, unixodbc and odbc-postgresql.
set -euo pipefail
TEST_DB=daltenex_test

# PostgreSQL: the first cluster (Debian's postgresql makes "main" on port 5432); no systemd here
if [ -z "$(pg_lsclusters -h)" ]; then
	pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -1)" main
fi
read -r PGVER PGCLUSTER PGPORT PGSTATUS _ < <(pg_lsclusters -h | head -1)
HBA=/etc/postgresql/$PGVER/$PGCLUSTER/pg_hba.conf
if ! grep -q '^host all reporter 127.0.0.1/32 trust' "$HBA"; then
	# first match wins, so these go before the password lines
	sed -i '1i host all reporter 127.0.0.1/32 trust\nhost all reporter ::1/128 trust' "$HBA"
	[ "$PGSTATUS" = online ] && pg_ctlcluster "$PGVER" "$PGCLUSTER" reload
fi
[ "$PGSTATUS" = online ] || pg_ctlcluster "$PGVER" "$PGCLUSTER" start

psql_admin() { runuser -u postgres -- psql -p "$PGPORT" -v ON_ERROR_STOP=1 -qtA "$@"; }
[ "$(psql_admin -c "SELECT 1 FROM pg_roles WHERE rolname='reporter'")" = 1 ] ||
	psql_admin -c "CREATE ROLE reporter LOGIN CREATEDB"
[ "$(psql_admin -c "SELECT 1 FROM pg_database WHERE datname='$TEST_DB'")" = 1 ] ||
	psql_admin -c "CREATE DATABASE $TEST_DB OWNER reporter"

# ODBC drivers (/etc/odbcinst.ini) and the test DSN (/etc/odbc.ini)
for name in "DalteNex Server" "DalteNex"; do
	odbcinst -q -d -n "$name" >/dev/null 2>&1 ||
		printf '[%s]\nDescription=PostgreSQL ODBC driver (Unicode version)\nDriver=psqlodbcw.so\nSetup=libodbcpsqlS.so\n' "$name" |
		odbcinst -i -d -r >/dev/null
done
odbcinst -q -s -l -n DalteNexTest >/dev/null 2>&1 ||
	printf '[DalteNexTest]\nDriver=PostgreSQL Unicode\nServername=localhost\nPort=%s\nDatabase=%s\nUsername=reporter\n' "$PGPORT" "$TEST_DB" |
	odbcinst -i -s -l -r >/dev/null
