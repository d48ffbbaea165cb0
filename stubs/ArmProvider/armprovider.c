/*
 * Stand-in for ArmProvider.dll, the product's native licensing and anti-tamper library on
 * Windows, so that SDT's GetFingerPrint, GetMachineFingerprint and DisableAntiTampering tasks
 * run under Mono on Linux (built as libArmProvider.so, which Mono finds for "ArmProvider.dll").
 *
 * GetToken: this machine's token, a 64-bit FNV-1a hash of /etc/machine-id and the host name,
 * as 16 hex digits. GetTokenW writes UTF-16 (DllImport CharSet.Unicode), GetTokenA 8-bit
 * characters (CharSet.Auto on Linux); returns 0 when the buffer is too small.
 * VerifyCleanupKey: the anti-tamper key check; this stand-in refuses every key.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define TOKEN_CHARS 16

static uint64_t hash_text(uint64_t hash, const char *text)
{
    for (; *text && *text != '\n'; text++)
        hash = (hash ^ (unsigned char)*text) * 1099511628211ULL;
    return hash;
}

static int make_token(char token[TOKEN_CHARS + 1])
{
    char id[256] = "", host[256] = "";
    FILE *file = fopen("/etc/machine-id", "r");
    if (file) {
        if (!fgets(id, sizeof id, file)) id[0] = 0;
        fclose(file);
    }
    if (gethostname(host, sizeof host) != 0) host[0] = 0;
    if (!id[0] && !host[0]) return 0;
    uint64_t hash = hash_text(hash_text(14695981039346656037ULL, id), host);
    snprintf(token, TOKEN_CHARS + 1, "%016llX", (unsigned long long)hash);
    return 1;
}

int GetTokenA(char *token, int length)
{
    char text[TOKEN_CHARS + 1];
    if (!token || length <= TOKEN_CHARS || !make_token(text)) return 0;
    memcpy(token, text, sizeof text);
    return 1;
}

int GetTokenW(uint16_t *token, int length)
{
    char text[TOKEN_CHARS + 1];
    if (!token || length <= TOKEN_CHARS || !make_token(text)) return 0;
    for (int i = 0; i <= TOKEN_CHARS; i++) token[i] = (unsigned char)text[i];
    return 1;
}

int VerifyCleanupKey(const uint16_t *key, int length, int disableAgent)
{
    (void)key; (void)length; (void)disableAgent;
    return 0;
}
