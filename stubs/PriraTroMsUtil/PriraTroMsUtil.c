/*
 * Stand-in for the maker's native Windows DLL PriraTroMsUtil.dll, for Linux/Mono.
 * Only GetDataSourceList (DalteNex.Data OdbcProvider.cs) is given: it lists this machine's ODBC data
 * sources and their driver descriptions through unixODBC (SQLDataSources), each buffer holding
 * the entries joined by nine semicolons, paired by position. Returns 1, or 0 with the error
 * text in dataSources. Mono loads it as libPriraTroMsUtil.so for DllImport("PriraTroMsUtil.dll").
 * Build: gcc -shared -fPIC -o libPriraTroMsUtil.so PriraTroMsUtil.c -lodbc
 */
#include <string.h>
#include <sql.h>
#include <sqlext.h>

/* the capacity of the StringBuilders OdbcProvider passes */
#define BUFFER_SIZE (10 * 1024)
#define SEPARATOR ";;;;;;;;;"

/* appends text (after the separator unless first), cut to the buffer */
static void append(char *buffer, int first, const char *text)
{
	if (!first)
		strncat(buffer, SEPARATOR, BUFFER_SIZE - 1 - strlen(buffer));
	strncat(buffer, text, BUFFER_SIZE - 1 - strlen(buffer));
}

int GetDataSourceList(char *dataSources, char *descriptions)
{
	SQLHENV env;
	SQLCHAR dsn[SQL_MAX_DSN_LENGTH + 1], desc[256];
	SQLSMALLINT dsnLen, descLen;
	SQLUSMALLINT direction = SQL_FETCH_FIRST;

	dataSources[0] = descriptions[0] = '\0';
	if (!SQL_SUCCEEDED(SQLAllocHandle(SQL_HANDLE_ENV, SQL_NULL_HANDLE, &env))) {
		append(dataSources, 1, "cannot allocate the ODBC environment");
		return 0;
	}
	SQLSetEnvAttr(env, SQL_ATTR_ODBC_VERSION, (SQLPOINTER) SQL_OV_ODBC3, 0);
	while (SQL_SUCCEEDED(SQLDataSources(env, direction, dsn, sizeof dsn, &dsnLen,
			desc, sizeof desc, &descLen))) {
		append(dataSources, direction == SQL_FETCH_FIRST, (char *) dsn);
		append(descriptions, direction == SQL_FETCH_FIRST, (char *) desc);
		direction = SQL_FETCH_NEXT;
	}
	SQLFreeHandle(SQL_HANDLE_ENV, env);
	return 1;
}
