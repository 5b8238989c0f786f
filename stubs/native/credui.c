/* Stands in for credui's CredUIPromptForWindowsCredentials and CredUnPackAuthenticationBuffer and
   ole32's CoTaskMemFree (Windows' sign-in prompt): the prompt answers ERROR_CANCELLED. */
#include <stdint.h>
#include <stdlib.h>

#define ERROR_CANCELLED 1223

int32_t CredUIPromptForWindowsCredentials(void *info, int32_t authError, uint32_t *authPackage, void *inBuf,
                                          uint32_t inSize, void **outBuf, uint32_t *outSize, int32_t *save,
                                          int32_t flags)
{
    if (outBuf)
        *outBuf = NULL;
    if (outSize)
        *outSize = 0;
    return ERROR_CANCELLED;
}

/* No prompt ever gives a buffer, so there is nothing to unpack. */
int32_t CredUnPackAuthenticationBuffer(int32_t flags, void *authBuf, uint32_t authSize, void *user,
                                       int32_t *userMax, void *domain, int32_t *domainMax, void *password,
                                       int32_t *passwordMax)
{
    return 0;
}

void CoTaskMemFree(void *p)
{
    free(p);
}
