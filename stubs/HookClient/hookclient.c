/* Stand-in for the product's native hooks (the mail-client add-ins and the application hooks),
 * which call the agent's plug-ins over the MessageProtocol: like a hook, it connects to the
 * plug-in server (the agent's PluginManager), sends one request naming a plug-in, a method and
 * its string parameter, and prints the answer.
 *
 *   hookclient [-s SERVICE] PLUGIN METHOD [PARAM]
 *
 * PARAM "-" is read from standard input; with no PARAM the method is called without one.
 * SERVICE defaults to the agent's plug-in service (SDPPluginService). The Result of a response
 * is printed (a string as UTF-8, an int in decimal); an Error message goes to standard error
 * and the exit code is 1; no answer within 60 s exits with 2. */
#include "MessageProtocol.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* UTF-8 to UTF-16; *length gets the number of units. */
static mp_char *to_utf16(const char *text, uint32_t *length)
{
    size_t n = strlen(text);
    mp_char *out = malloc((n + 1) * sizeof(mp_char));
    uint32_t k = 0;
    const unsigned char *s = (const unsigned char *)text;
    while (*s) {
        uint32_t c;
        int extra;
        if (*s < 0x80) { c = *s; extra = 0; }
        else if ((*s & 0xE0) == 0xC0) { c = *s & 0x1F; extra = 1; }
        else if ((*s & 0xF0) == 0xE0) { c = *s & 0x0F; extra = 2; }
        else { c = *s & 0x07; extra = 3; }
        s++;
        while (extra-- > 0 && (*s & 0xC0) == 0x80) c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[k++] = (mp_char)(0xD800 | (c >> 10));
            out[k++] = (mp_char)(0xDC00 | (c & 0x3FF));
        } else {
            out[k++] = (mp_char)c;
        }
    }
    *length = k;
    return out;
}

static void print_utf16(FILE *f, const mp_char *text, uint32_t length)
{
    for (uint32_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) fputc((int)c, f);
        else if (c < 0x800) fprintf(f, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else if (c < 0x10000) fprintf(f, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
        else fprintf(f, "%c%c%c%c", 0xF0 | (c >> 18), 0x80 | ((c >> 12) & 0x3F), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

static char *read_stdin(void)
{
    size_t size = 0, capacity = 4096;
    char *text = malloc(capacity);
    size_t got;
    while ((got = fread(text + size, 1, capacity - size - 1, stdin)) > 0) {
        size += got;
        if (capacity - size < 2) text = realloc(text, capacity *= 2);
    }
    text[size] = 0;
    return text;
}

static MP_BOOL set_string(mp_message *m, const char *name, const char *value)
{
    uint32_t name_len, value_len;
    mp_char *wname = to_utf16(name, &name_len), *wvalue = to_utf16(value, &value_len);
    MP_BOOL ok = SetStringMessage(m, wname, name_len, wvalue, value_len);
    free(wname);
    free(wvalue);
    return ok;
}

/* Prints the named value of the answer; false when it holds none. */
static int print_value(FILE *f, mp_message *m, const char *name)
{
    uint32_t name_len, size, length;
    int32_t number;
    int found = 0;
    mp_char *wname = to_utf16(name, &name_len);
    if (GetValueSize(m, wname, name_len, &size)) {
        mp_char *value = malloc(size + sizeof(mp_char));
        if (GetStringMessage(m, wname, name_len, value, size / sizeof(mp_char) + 1, &length)) {
            print_utf16(f, value, length);
            found = 1;
        } else if (GetIntMessage(m, wname, name_len, &number)) {
            fprintf(f, "%d", number);
            found = 1;
        }
        free(value);
    }
    free(wname);
    if (found) fputc('\n', f);
    return found;
}

int main(int argc, char **argv)
{
    const char *service = "SDPPluginService";
    int arg = 1;
    if (argc > 2 && !strcmp(argv[1], "-s")) {
        service = argv[2];
        arg = 3;
    }
    if (argc - arg < 2 || argc - arg > 3) {
        fprintf(stderr, "usage: hookclient [-s SERVICE] PLUGIN METHOD [PARAM|-]\n");
        return 64;
    }

    uint32_t service_len;
    mp_char *wservice = to_utf16(service, &service_len);
    mp_client *client = RegisterClient(wservice, service_len);
    if (!client || !ConnectClient(client)) {
        fprintf(stderr, "hookclient: cannot connect to %s\n", service);
        return 3;
    }

    mp_message *request = AllocateMessage(MP_REQUEST);
    set_string(request, "Plugin", argv[arg]);
    set_string(request, "Method", argv[arg + 1]);
    if (argc - arg == 3) {
        char *param = strcmp(argv[arg + 2], "-") ? argv[arg + 2] : read_stdin();
        set_string(request, "Param", param);
    }

    mp_message *answer = AllocateMessage(MP_TEST);
    if (!SendToServer(client, request) || !ReceiveFromServer(client, answer, 60000)) {
        fprintf(stderr, "hookclient: no answer from %s\n", service);
        return 2;
    }

    int32_t type = MP_ERROR;
    GetMessageType(answer, &type);
    int rc = 0;
    if (type == MP_ERROR) {
        fprintf(stderr, "hookclient: ");
        print_value(stderr, answer, "Error");
        rc = 1;
    } else {
        print_value(stdout, answer, "Result");
    }

    FreeMessage(&request);
    FreeMessage(&answer);
    DisconnectClient(client);
    UnregisterClient(&client);
    free(wservice);
    return rc;
}
