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
