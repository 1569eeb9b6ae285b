/*
 * Stand-in for the Solvinor ODBC driver's (tsSimba) setup library, which
 * can't be had here. unixODBC's SQLConfigDataSource loads it through the
 * Setup= key of the driver's odbcinst.ini section and calls ConfigDSN.
 * It only adds user DSNs: it writes the DSN= attribute's data source and
 * each of its other attributes into the user's odbc.ini. It connects to
 * nothing.
 *
 * Build: gcc -shared -fPIC -o libSolvinorSetup.so stubs/odbc/SolvinorSetup.c -lodbcinst
 */
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <odbcinst.h>

#ifndef TRUE
#define TRUE 1
#define FALSE 0
#endif

BOOL INSTAPI ConfigDSN(HWND hwnd, WORD fRequest, LPCSTR lpszDriver, LPCSTR lpszAttributes)
{
    const char *dsn = NULL;
    const char *a;
    char key[256];

    (void)hwnd;

    if (fRequest != ODBC_ADD_DSN) {
        SQLPostInstallerError(ODBC_ERROR_INVALID_REQUEST_TYPE,
                              "Solvinor stand-in: only ODBC_ADD_DSN is supported");
        return FALSE;
    }

    /* lpszAttributes is a list of "key=value\0" pairs ending with "\0" */
    for (a = lpszAttributes; a && *a; a += strlen(a) + 1)
        if (strncasecmp(a, "DSN=", 4) == 0 && a[4])
            dsn = a + 4;

    if (dsn == NULL) {
        SQLPostInstallerError(ODBC_ERROR_INVALID_KEYWORD_VALUE,
                              "Solvinor stand-in: no DSN attribute given");
        return FALSE;
    }

    if (!SQLWriteDSNToIni(dsn, lpszDriver))
        return FALSE;

    for (a = lpszAttributes; *a; a += strlen(a) + 1) {
        const char *eq = strchr(a, '=');
        size_t n = eq ? (size_t)(eq - a) : 0;

        if (n == 0 || n >= sizeof(key) || strncasecmp(a, "DSN=", 4) == 0)
            continue;
        memcpy(key, a, n);
        key[n] = '\0';
        if (!SQLWritePrivateProfileString(dsn, key, eq + 1, "ODBC.INI"))
            return FALSE;
    }
    return TRUE;
}
