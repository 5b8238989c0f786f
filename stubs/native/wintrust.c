/* Stands in for wintrust's WinVerifyTrust and the WTHelper* functions (signature check): every
   file is reported as not signed. */
#include <stdint.h>
#include <stddef.h>

#define TRUST_E_NOSIGNATURE ((int32_t)0x800B0100)

int32_t WinVerifyTrust(void *hwnd, void *action, void *data)
{
    return TRUST_E_NOSIGNATURE;
}

void *WTHelperProvDataFromStateData(void *state)
{
    return NULL;
}

void *WTHelperGetProvSignerFromChain(void *provData, int32_t signer, int32_t counterSigner, int32_t counterIdx)
{
    return NULL;
}

void *WTHelperGetProvCertFromChain(void *sgnr, int32_t cert)
{
    return NULL;
}
