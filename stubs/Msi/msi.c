/*
 * Stand-in for msi.dll, the Windows Installer API, so that ProductUtils' MSI listing runs under
 * Mono on Linux (built as libmsi.so, which Mono finds for "msi.dll"). Linux has no Windows
 * Installer, so this machine has no installed products: enumeration ends at once and product
 * lookups answer "unknown product".
 */
#include <stdint.h>

#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_UNKNOWN_PRODUCT 1605u

unsigned MsiEnumProductsExW(const uint16_t *productCode, const uint16_t *userSid, unsigned context,
                            unsigned index, uint16_t *installedProductCode, unsigned *installedContext,
                            uint16_t *sid, unsigned *sidLength)
{
    (void)productCode; (void)userSid; (void)context; (void)index;
    (void)installedProductCode; (void)installedContext; (void)sid; (void)sidLength;
    return ERROR_NO_MORE_ITEMS;
}

unsigned MsiGetProductInfoExW(const uint16_t *productCode, const uint16_t *userSid, unsigned context,
                              const uint16_t *property, uint16_t *value, unsigned *valueLength)
{
    (void)productCode; (void)userSid; (void)context; (void)property; (void)value; (void)valueLength;
    return ERROR_UNKNOWN_PRODUCT;
}

/* Package and component queries: with no Windows Installer, no package opens and no component is
 * installed on this machine. */
#define ERROR_INVALID_HANDLE 6u
#define ERROR_OPEN_FAILED 110u
#define INSTALLSTATE_UNKNOWN (-1)

unsigned MsiOpenDatabaseW(const uint16_t *databasePath, const uint16_t *persist, void **database)
{
    (void)databasePath; (void)persist;
    *database = 0;
    return ERROR_OPEN_FAILED;
}

unsigned MsiDatabaseOpenViewW(void *database, const uint16_t *query, void **view)
{
    (void)database; (void)query;
    *view = 0;
    return ERROR_INVALID_HANDLE;
}

unsigned MsiViewExecute(void *view, void *record)
{
    (void)view; (void)record;
    return ERROR_INVALID_HANDLE;
}

unsigned MsiViewFetch(void *view, void **record)
{
    (void)view;
    *record = 0;
    return ERROR_NO_MORE_ITEMS;
}

unsigned MsiRecordGetStringW(void *record, unsigned field, uint16_t *value, unsigned *valueLength)
{
    (void)record; (void)field; (void)value; (void)valueLength;
    return ERROR_INVALID_HANDLE;
}

unsigned MsiCloseHandle(void *handle)
{
    (void)handle;
    return 0;
}

int MsiGetComponentPathW(const uint16_t *productCode, const uint16_t *componentId, uint16_t *path, unsigned *pathLength)
{
    (void)productCode; (void)componentId; (void)path; (void)pathLength;
    return INSTALLSTATE_UNKNOWN;
}

unsigned MsiGetProductInfoW(const uint16_t *productCode, const uint16_t *property, uint16_t *value, unsigned *valueLength)
{
    (void)productCode; (void)property; (void)value; (void)valueLength;
    return ERROR_UNKNOWN_PRODUCT;
}
