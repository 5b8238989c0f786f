/* Stands in for the updater agent Ekc3220.dll / Ekc6420.dll (H33 open, H34 close, H35 error text,
   H37 background check, H9A, H9D, HFA, HFB, HFE): the service opens and closes, and a background
   check calls the result callback once, from its own thread, with "up to date" (no update). */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define RES_SUCCESS 0
#define MODE_UP_TO_DATE 1

typedef void (*ResultProc)(uint16_t type, uint16_t mode, const char *parameter);

typedef struct {
    ResultProc proc;
    uint16_t type;
} Check;

uint16_t H33(uint16_t type, uint32_t keyId, uint16_t programId)
{
    return RES_SUCCESS;
}

uint16_t H34(uint16_t type)
{
    return RES_SUCCESS;
}

void H35(uint16_t type, uint16_t err, char *text)
{
    if (!text)
        return;
    if (err == RES_SUCCESS)
        snprintf(text, 128, "Success");
    else
        snprintf(text, 128, "Error %u", err);
}

static void *check(void *arg)
{
    Check *c = arg;
    c->proc(c->type, MODE_UP_TO_DATE, "");
    free(c);
    return NULL;
}

uint16_t H37(uint16_t type, uint32_t keyIdEx1, uint16_t r1, uint16_t r2, uint16_t r3, int32_t r4, uint16_t cmd,
             ResultProc proc)
{
    pthread_t t;
    Check *c;
    if (!proc || !(c = malloc(sizeof *c)))
        return RES_SUCCESS;
    c->proc = proc;
    c->type = type;
    if (pthread_create(&t, NULL, check, c) == 0)
        pthread_detach(t);
    else
        free(c);
    return RES_SUCCESS;
}

uint16_t HFA(uint16_t type, uint32_t keyIdEx1, uint32_t action)
{
    return RES_SUCCESS;
}

uint16_t HFB(uint16_t type, uint32_t keyIdEx1, const char *userId, uint16_t flag)
{
    return RES_SUCCESS;
}

uint16_t HFE(uint16_t type, uint32_t keyIdEx1, const char *str, uint16_t cmd)
{
    return RES_SUCCESS;
}

void H9A(const char *appPath)
{
}

void H9D(const char *startupParam)
{
}
