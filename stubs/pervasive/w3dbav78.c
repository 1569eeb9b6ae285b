/*
 * Stand-in for the Pervasive PSQL Distributed Tuning Interface library
 * W3DBAV78.DLL (the real engine can't be had here).
 *
 * Build (the output must keep exactly this name and sit beside the .exe):
 *   gcc -shared -fPIC -o W3DBAV78.DLL stubs/pervasive/w3dbav78.c
 *
 * The engine's state is a plain text file named by the environment variable
 * PVSW_ENGINE_DATA, one record a line, fields separated by '|'
 * ('#' lines and blank lines are ignored):
 *   usage|<currentLicensesInUse>|<peakLicensesInUse>|<maxLicenses>
 *   category|<categoryId>|<category name>
 *   setting|<categoryId>|<settingId>|boolean|<name>|<0 or 1>
 *   setting|<categoryId>|<settingId>|long|<name>|<int>
 *   setting|<categoryId>|<settingId>|string|<name>|<text>
 *   setting|<categoryId>|<settingId>|single|<name>|<selected index>|<item0>;<item1>;...
 *   setting|<categoryId>|<settingId>|multi|<name>|<idx>,<idx>,...|<item0>;<item1>;...
 * PvStart reads the file, PvStop forgets it, and every Pv*Set*Value call
 * writes the whole file back at once. hConnection and whichData are ignored.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define P_OK                 0
#define P_E_BUFFER_TOO_SMALL 7003
#define P_E_FAIL             7004

enum { PVSETTING_BOOLEAN, PVSETTING_LONG, PVSETTING_STRING, PVSETTING_SINGLE_SEL, PVSETTING_MULTI_SEL };
static const char *type_names[] = { "boolean", "long", "string", "single", "multi" };

typedef struct {
    char cName[255];
    uint32_t numOfSettings;
} PVCATEGORYINFO;

typedef struct {
    int32_t sType;
    char sName[255];
    int32_t sRank;
    int16_t sClientServer;
} PVSETTINGINFO;

typedef struct {
    uint32_t currentLicensesInUse, peakLicensesInUse, maxLicenses;
    uint16_t curFilesInUse, peakFilesInUse, maxFiles;
    uint16_t curHandlesInUse, peakHandlesInUse, maxHandles;
    uint16_t curTransInUse, peakTransInUse, maxTrans;
    uint16_t curClients, peakClients, maxClients;
    uint16_t curThreads, peakThreads, maxThreads;
    uint16_t curLocksInUse, peakLocksInUse;
} PVMKDEUSAGE;

typedef struct {
    uint32_t id;
    char *name;
} Category;

typedef struct {
    uint32_t cat, id;
    int type;
    char *name;
    char *value;    /* the value field as written in the file */
    int nitems;     /* selection settings only */
    char **items;
} Setting;

static char *data_path;
static int have_usage;
static uint32_t usage[3];
static Category *cats;
static int ncats;
static Setting *sets;
static int nsets;

static void free_state(void)
{
    int i, j;
    for (i = 0; i < ncats; i++)
        free(cats[i].name);
    for (i = 0; i < nsets; i++) {
        free(sets[i].name);
        free(sets[i].value);
        for (j = 0; j < sets[i].nitems; j++)
            free(sets[i].items[j]);
        free(sets[i].items);
    }
    free(cats);
    free(sets);
    free(data_path);
    cats = NULL; sets = NULL; data_path = NULL;
    ncats = nsets = 0;
    have_usage = 0;
}

static Category *find_category(uint32_t id)
{
    int i;
    for (i = 0; i < ncats; i++)
        if (cats[i].id == id)
            return &cats[i];
    return NULL;
}

static Setting *find_setting(uint32_t id)
{
    int i;
    for (i = 0; i < nsets; i++)
        if (sets[i].id == id)
            return &sets[i];
    return NULL;
}

/* Splits s at '|' into at most max fields (the last one takes the rest). */
static int split(char *s, char **f, int max)
{
    int n = 0;
    f[n++] = s;
    while (n < max && (s = strchr(s, '|')) != NULL) {
        *s++ = '\0';
        f[n++] = s;
    }
    return n;
}

static int number(const char *s, long long lo, long long hi, long long *out)
{
    char *end;
    if (*s == '\0')
        return -1;
    *out = strtoll(s, &end, 10);
    return (*end == '\0' && *out >= lo && *out <= hi) ? 0 : -1;
}

/* Parses a selection setting's value into out (may be NULL); returns the count or -1. */
static int selected(const Setting *st, uint32_t *out)
{
    const char *p = st->value;
    char *end;
    long v;
    int n = 0;
    while (*p != '\0') {
        v = strtol(p, &end, 10);
        if (end == p || v < 0 || v >= st->nitems || (*end != ',' && *end != '\0'))
            return -1;
        if (out)
            out[n] = (uint32_t)v;
        n++;
        p = (*end == ',') ? end + 1 : end;
    }
    if (st->type == PVSETTING_SINGLE_SEL && n != 1)
        return -1;
    return n;
}

static int valid_value(const Setting *st)
{
    long long v;
    switch (st->type) {
    case PVSETTING_BOOLEAN: return number(st->value, 0, 1, &v);
    case PVSETTING_LONG:    return number(st->value, INT32_MIN, INT32_MAX, &v);
    case PVSETTING_STRING:  return 0;
    default:                return selected(st, NULL) < 0 ? -1 : 0;
    }
}

static int parse_line(char *line)
{
    char *f[7], *p;
    long long a, b, c;
    int t;
    Setting st;

    if (strncmp(line, "usage|", 6) == 0) {
        if (split(line, f, 4) != 4 || number(f[1], 0, UINT32_MAX, &a) ||
            number(f[2], 0, UINT32_MAX, &b) || number(f[3], 0, UINT32_MAX, &c))
            return -1;
        usage[0] = (uint32_t)a; usage[1] = (uint32_t)b; usage[2] = (uint32_t)c;
        have_usage = 1;
        return 0;
    }
    if (strncmp(line, "category|", 9) == 0) {
        if (split(line, f, 3) != 3 || number(f[1], 0, UINT32_MAX, &a) || find_category((uint32_t)a))
            return -1;
        cats = realloc(cats, (ncats + 1) * sizeof *cats);
        cats[ncats].id = (uint32_t)a;
        cats[ncats].name = strdup(f[2]);
        ncats++;
        return 0;
    }
    if (strncmp(line, "setting|", 8) != 0)
        return -1;
    if (split(line, f, 6) != 6 || number(f[1], 0, UINT32_MAX, &a) || !find_category((uint32_t)a) ||
        number(f[2], 0, UINT32_MAX, &b) || find_setting((uint32_t)b))
        return -1;
    for (t = 0; t < 5 && strcmp(f[3], type_names[t]) != 0; t++)
        ;
    if (t == 5)
        return -1;
    memset(&st, 0, sizeof st);
    st.cat = (uint32_t)a;
    st.id = (uint32_t)b;
    st.type = t;
    if (t == PVSETTING_SINGLE_SEL || t == PVSETTING_MULTI_SEL) {
        if (split(f[5], &f[5], 2) != 2)
            return -1;
        p = f[6];
        do {
            st.items = realloc(st.items, (st.nitems + 1) * sizeof *st.items);
            st.items[st.nitems++] = strndup(p, strcspn(p, ";"));
            p += strcspn(p, ";");
        } while (*p++ == ';');
    }
    st.name = strdup(f[4]);
    st.value = strdup(f[5]);
    sets = realloc(sets, (nsets + 1) * sizeof *sets);
    sets[nsets++] = st;    /* added before checking the value, so free_state frees it */
    return valid_value(&st);
}

static int load(void)
{
    const char *path = getenv("PVSW_ENGINE_DATA");
    FILE *fp;
    char *line = NULL;
    size_t cap = 0;
    int lineno = 0, rc = 0;

    if (path == NULL || (fp = fopen(path, "r")) == NULL)
        return -1;
    data_path = strdup(path);
    while (rc == 0 && getline(&line, &cap, fp) != -1) {
        lineno++;
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0' || line[0] == '#')
            continue;
        if (parse_line(line) != 0) {
            fprintf(stderr, "W3DBAV78 stand-in: %s line %d: bad record\n", path, lineno);
            rc = -1;
        }
    }
    free(line);
    fclose(fp);
    return rc;
}

/* Writes the whole file to <path>.tmp and renames it over the data file. */
static int save(void)
{
    char *tmp = malloc(strlen(data_path) + 5);
    FILE *fp;
    int i, j, rc;

    sprintf(tmp, "%s.tmp", data_path);
    if ((fp = fopen(tmp, "w")) == NULL) {
        free(tmp);
        return -1;
    }
    fprintf(fp, "# Stand-in for a Pervasive PSQL engine's settings and license data (the real engine can't be had here), written by the W3DBAV78.DLL stand-in\n");
    if (have_usage)
        fprintf(fp, "usage|%u|%u|%u\n", usage[0], usage[1], usage[2]);
    for (i = 0; i < ncats; i++)
        fprintf(fp, "category|%u|%s\n", cats[i].id, cats[i].name);
    for (i = 0; i < nsets; i++) {
        fprintf(fp, "setting|%u|%u|%s|%s|%s", sets[i].cat, sets[i].id,
                type_names[sets[i].type], sets[i].name, sets[i].value);
        if (sets[i].type == PVSETTING_SINGLE_SEL || sets[i].type == PVSETTING_MULTI_SEL)
            for (j = 0; j < sets[i].nitems; j++)
                fprintf(fp, "%s%s", j == 0 ? "|" : ";", sets[i].items[j]);
        fprintf(fp, "\n");
    }
    rc = (fclose(fp) == 0 && rename(tmp, data_path) == 0) ? 0 : -1;
    if (rc != 0)
        remove(tmp);
    free(tmp);
    return rc;
}

/* Replaces a setting's value text and saves the file; puts the old value back on failure. */
static int16_t set_value(Setting *st, char *value)
{
    char *old = st->value;
    st->value = value;
    if (valid_value(st) != 0 || save() != 0) {
        st->value = old;
        free(value);
        return P_E_FAIL;
    }
    free(old);
    return P_OK;
}

static Setting *setting_of_type(uint32_t id, int type)
{
    Setting *st = find_setting(id);
    return (st != NULL && st->type == type) ? st : NULL;
}

static Setting *selection_setting(uint32_t id)
{
    Setting *st = find_setting(id);
    return (st != NULL && (st->type == PVSETTING_SINGLE_SEL || st->type == PVSETTING_MULTI_SEL)) ? st : NULL;
}

/* Copies text into a caller's buffer of *pBufSize bytes. */
static int16_t copy_string(const char *text, uint32_t *pBufSize, char *buf)
{
    uint32_t need = (uint32_t)strlen(text) + 1;
    if (*pBufSize < need) {
        *pBufSize = need;
        return P_E_BUFFER_TOO_SMALL;
    }
    memcpy(buf, text, need);
    *pBufSize = need;
    return P_OK;
}

int16_t PvStart(int32_t reserved)
{
    (void)reserved;
    free_state();
    if (load() != 0) {
        free_state();
        return P_E_FAIL;
    }
    return P_OK;
}

int16_t PvStop(int32_t *preserved)
{
    (void)preserved;
    free_state();
    return P_OK;
}

int16_t PvGetMkdeUsage(uint32_t hConnection, PVMKDEUSAGE *pUsage)
{
    (void)hConnection;
    if (!have_usage)
        return P_E_FAIL;
    memset(pUsage, 0, sizeof *pUsage);
    pUsage->currentLicensesInUse = usage[0];
    pUsage->peakLicensesInUse = usage[1];
    pUsage->maxLicenses = usage[2];
    return P_OK;
}

int16_t PvGetCategoryListCount(uint32_t hConnection, uint32_t *pListCount)
{
    (void)hConnection;
    if (data_path == NULL)
        return P_E_FAIL;
    *pListCount = (uint32_t)ncats;
    return P_OK;
}

int16_t PvGetCategoryList(uint32_t hConnection, uint32_t *pNumCategories, uint32_t *pCategoriesList)
{
    int i;
    (void)hConnection;
    if (data_path == NULL)
        return P_E_FAIL;
    if (*pNumCategories < (uint32_t)ncats) {
        *pNumCategories = (uint32_t)ncats;
        return P_E_BUFFER_TOO_SMALL;
    }
    for (i = 0; i < ncats; i++)
        pCategoriesList[i] = cats[i].id;
    *pNumCategories = (uint32_t)ncats;
    return P_OK;
}

int16_t PvGetCategoryInfo(uint32_t hConnection, uint32_t categoryID, PVCATEGORYINFO *pCatInfo)
{
    Category *c = find_category(categoryID);
    uint32_t n = 0;
    int i;
    (void)hConnection;
    if (c == NULL)
        return P_E_FAIL;
    for (i = 0; i < nsets; i++)
        if (sets[i].cat == categoryID)
            n++;
    memset(pCatInfo, 0, sizeof *pCatInfo);
    strncpy(pCatInfo->cName, c->name, sizeof pCatInfo->cName - 1);
    pCatInfo->numOfSettings = n;
    return P_OK;
}

int16_t PvGetSettingListCount(uint32_t hConnection, uint32_t categoryID, uint32_t *pListSettings)
{
    PVCATEGORYINFO info;
    if (PvGetCategoryInfo(hConnection, categoryID, &info) != P_OK)
        return P_E_FAIL;
    *pListSettings = info.numOfSettings;
    return P_OK;
}

int16_t PvGetSettingList(uint32_t hConnection, uint32_t categoryID, uint32_t *pNumSettings, uint32_t *pSettingList)
{
    uint32_t need;
    int i, n = 0;
    if (PvGetSettingListCount(hConnection, categoryID, &need) != P_OK)
        return P_E_FAIL;
    if (*pNumSettings < need) {
        *pNumSettings = need;
        return P_E_BUFFER_TOO_SMALL;
    }
    for (i = 0; i < nsets; i++)
        if (sets[i].cat == categoryID)
            pSettingList[n++] = sets[i].id;
    *pNumSettings = need;
    return P_OK;
}

int16_t PvGetSettingInfo(uint32_t hConnection, uint32_t settingID, PVSETTINGINFO *pSettingInfo)
{
    Setting *st = find_setting(settingID);
    (void)hConnection;
    if (st == NULL)
        return P_E_FAIL;
    memset(pSettingInfo, 0, sizeof *pSettingInfo);
    pSettingInfo->sType = st->type;
    strncpy(pSettingInfo->sName, st->name, sizeof pSettingInfo->sName - 1);
    pSettingInfo->sRank = 0;
    pSettingInfo->sClientServer = 1;
    return P_OK;
}

int16_t PvGetBooleanValue(uint32_t hConnection, uint32_t settingID, int16_t *pValue, int16_t whichData)
{
    Setting *st = setting_of_type(settingID, PVSETTING_BOOLEAN);
    (void)hConnection; (void)whichData;
    if (st == NULL)
        return P_E_FAIL;
    *pValue = (int16_t)atoi(st->value);
    return P_OK;
}

int16_t PvSetBooleanValue(uint32_t hConnection, uint32_t settingID, int16_t newValue, int16_t whichData)
{
    Setting *st = setting_of_type(settingID, PVSETTING_BOOLEAN);
    (void)hConnection; (void)whichData;
    if (st == NULL)
        return P_E_FAIL;
    return set_value(st, strdup(newValue ? "1" : "0"));
}

int16_t PvGetLongValue(uint32_t hConnection, uint32_t settingID, int32_t *pValue, int16_t whichData)
{
    Setting *st = setting_of_type(settingID, PVSETTING_LONG);
    (void)hConnection; (void)whichData;
    if (st == NULL)
        return P_E_FAIL;
    *pValue = (int32_t)strtol(st->value, NULL, 10);
    return P_OK;
}

int16_t PvSetLongValue(uint32_t hConnection, uint32_t settingID, int32_t newValue, int16_t whichData)
{
    Setting *st = setting_of_type(settingID, PVSETTING_LONG);
    char buf[16];
    (void)hConnection; (void)whichData;
    if (st == NULL)
        return P_E_FAIL;
    snprintf(buf, sizeof buf, "%d", (int)newValue);
    return set_value(st, strdup(buf));
}

int16_t PvGetStringValueSize(uint32_t hConnection, uint32_t settingID, uint32_t *pBufSize, int16_t whichData)
{
    Setting *st = setting_of_type(settingID, PVSETTING_STRING);
    (void)hConnection; (void)whichData;
    if (st == NULL)
        return P_E_FAIL;
    *pBufSize = (uint32_t)strlen(st->value) + 1;
    return P_OK;
}

int16_t PvGetStringValue(uint32_t hConnection, uint32_t settingID, uint32_t *pBufSize, char *value, int16_t whichData)
{
    Setting *st = setting_of_type(settingID, PVSETTING_STRING);
    (void)hConnection; (void)whichData;
    if (st == NULL)
        return P_E_FAIL;
    return copy_string(st->value, pBufSize, value);
}

int16_t PvSetStringValue(uint32_t hConnection, uint32_t settingID, const char *newValue, int16_t whichData)
{
    Setting *st = setting_of_type(settingID, PVSETTING_STRING);
    (void)hConnection; (void)whichData;
    /* a line break would split the record in the data file */
    if (st == NULL || newValue == NULL || strpbrk(newValue, "\r\n") != NULL)
        return P_E_FAIL;
    return set_value(st, strdup(newValue));
}

int16_t PvCountSelectionItems(uint32_t hConnection, uint32_t settingID, uint32_t *pNumItems)
{
    Setting *st = selection_setting(settingID);
    (void)hConnection;
    if (st == NULL)
        return P_E_FAIL;
    *pNumItems = (uint32_t)st->nitems;
    return P_OK;
}

int16_t PvGetAllPossibleSelections(uint32_t hConnection, uint32_t settingID, uint32_t *pNumItems, uint32_t *pSelectionList)
{
    Setting *st = selection_setting(settingID);
    int i;
    (void)hConnection;
    if (st == NULL)
        return P_E_FAIL;
    if (*pNumItems < (uint32_t)st->nitems) {
        *pNumItems = (uint32_t)st->nitems;
        return P_E_BUFFER_TOO_SMALL;
    }
    for (i = 0; i < st->nitems; i++)
        pSelectionList[i] = (uint32_t)i;
    *pNumItems = (uint32_t)st->nitems;
    return P_OK;
}

int16_t PvGetSelectionValue(uint32_t hConnection, uint32_t settingID, uint32_t *pNumItems, uint32_t *pValue, int16_t whichData)
{
    Setting *st = selection_setting(settingID);
    int n;
    (void)hConnection; (void)whichData;
    if (st == NULL)
        return P_E_FAIL;
    n = selected(st, NULL);
    if (*pNumItems < (uint32_t)n) {
        *pNumItems = (uint32_t)n;
        return P_E_BUFFER_TOO_SMALL;
    }
    selected(st, pValue);
    *pNumItems = (uint32_t)n;
    return P_OK;
}

int16_t PvSetSelectionValue(uint32_t hConnection, uint32_t settingID, uint32_t numItems, const uint32_t *pValue, int16_t whichData)
{
    Setting *st = selection_setting(settingID);
    char *buf, *p;
    uint32_t i;
    (void)hConnection; (void)whichData;
    if (st == NULL || numItems > (uint32_t)st->nitems)
        return P_E_FAIL;
    p = buf = malloc(numItems * 12 + 1);
    *p = '\0';
    for (i = 0; i < numItems; i++)
        p += sprintf(p, "%s%u", i == 0 ? "" : ",", pValue[i]);
    return set_value(st, buf);   /* set_value rejects indices out of range, or not exactly one for single */
}

int16_t PvGetSelectionStringSize(uint32_t hConnection, uint32_t settingID, uint32_t selection, uint32_t *pBufSize)
{
    Setting *st = selection_setting(settingID);
    (void)hConnection;
    if (st == NULL || selection >= (uint32_t)st->nitems)
        return P_E_FAIL;
    *pBufSize = (uint32_t)strlen(st->items[selection]) + 1;
    return P_OK;
}

int16_t PvGetSelectionString(uint32_t hConnection, uint32_t settingID, uint32_t selection, uint32_t *pBufSize, char *value)
{
    Setting *st = selection_setting(settingID);
    (void)hConnection;
    if (st == NULL || selection >= (uint32_t)st->nitems)
        return P_E_FAIL;
    return copy_string(st->items[selection], pBufSize, value);
}
