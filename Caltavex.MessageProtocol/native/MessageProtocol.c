/* MessageProtocol: the product's native message protocol for plug-in RPC. Caltavex.MessageProtocol imports it
 * as "MessageProtocol.dll" (MessageServer, MessageClient, MessageHandle, Message); native clients
 * use MessageProtocol.h.
 *
 * A server registers under a name: it listens on a loopback TCP port and writes that port into
 * /tmp/MessageProtocol/<name>, a file it keeps write-locked while it lives, so that a name has one
 * live server and a dead server's file is ignored. A client reads the port by name and connects.
 * A message is a type and typed named values (int, UTF-16 string, byte array). It travels as a
 * frame: u32 payload size, then i32 type, u32 value count and, per value, u8 kind, u32 name length
 * in UTF-16 units, the name, u32 data size in bytes, the data (host byte order: both ends are on
 * this machine). Calls return a Win32 BOOL; on FALSE errno holds a Win32 error code (or a system
 * call's errno), which Mono hands to Marshal.GetLastWin32Error. */
#define _GNU_SOURCE
#include "MessageProtocol.h"
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_DATA 13
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BROKEN_PIPE 109
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NOT_FOUND 1168
#define ERROR_TIMEOUT 1460
#define ERROR_INVALID_DATATYPE 1804

#define REGISTRY_DIR "/tmp/MessageProtocol"

enum { KIND_INT = 1, KIND_STRING = 2, KIND_BYTES = 3 };

typedef struct { mp_char *name; uint32_t name_len; uint8_t kind; uint32_t size; uint8_t *data; } mp_value;
struct mp_message { int32_t type; uint32_t count; mp_value *values; };
struct mp_conn { int fd; mp_conn *next; };
struct mp_server {
    int listen_fd, lock_fd, wake[2], registered;
    volatile int stopped;
    uint16_t port;
    char path[PATH_MAX];
    mp_on_connect on_connect;
    mp_on_message on_message;
    pthread_mutex_t mutex;
    mp_conn *conns;
};
struct mp_client { int fd; char path[PATH_MAX]; };

static MP_BOOL fail(int code) { errno = code; return 0; }
static void *fail_null(int code) { errno = code; return NULL; }

/* ---- messages ---- */

static mp_value *find(mp_message *m, const void *name, uint32_t len)
{
    for (uint32_t i = 0; i < m->count; i++)
        if (m->values[i].name_len == len && !memcmp(m->values[i].name, name, len * sizeof(mp_char)))
            return &m->values[i];
    return NULL;
}

/* A name keeps the kind it was first set with. */
static MP_BOOL set_value(mp_message *m, const void *name, uint32_t len, uint8_t kind, const void *data, uint32_t size)
{
    if (!m || !name || !len || (size && !data)) return fail(ERROR_INVALID_PARAMETER);
    mp_value *v = find(m, name, len);
    if (v && v->kind != kind) return fail(ERROR_INVALID_DATATYPE);
    uint8_t *copy = malloc(size ? size : 1);
    if (!copy) return fail(ERROR_NOT_ENOUGH_MEMORY);
    if (size) memcpy(copy, data, size);
    if (!v) {
        mp_char *n = malloc(len * sizeof(mp_char));
        mp_value *grown = n ? realloc(m->values, (m->count + 1) * sizeof(mp_value)) : NULL;
        if (!grown) { free(n); free(copy); return fail(ERROR_NOT_ENOUGH_MEMORY); }
        memcpy(n, name, len * sizeof(mp_char));
        m->values = grown;
        v = &grown[m->count++];
        *v = (mp_value){ n, len, kind, 0, NULL };
    }
    free(v->data);
    v->data = copy;
    v->size = size;
    return 1;
}

/* kind 0 accepts any kind. */
static mp_value *get_value(mp_message *m, const mp_char *name, uint32_t len, uint8_t kind)
{
    if (!m || !name) return fail_null(ERROR_INVALID_PARAMETER);
    mp_value *v = find(m, name, len);
    if (!v) return fail_null(ERROR_NOT_FOUND);
    if (kind && v->kind != kind) return fail_null(ERROR_INVALID_DATATYPE);
    return v;
}

static void clear_values(mp_message *m)
{
    for (uint32_t i = 0; i < m->count; i++) { free(m->values[i].name); free(m->values[i].data); }
    free(m->values);
    m->values = NULL;
    m->count = 0;
}

MP_API mp_message *AllocateMessage(int32_t type)
{
    mp_message *m = calloc(1, sizeof *m);
    if (!m) return fail_null(ERROR_NOT_ENOUGH_MEMORY);
    m->type = type;
    return m;
}

MP_API MP_BOOL FreeMessage(mp_message **message)
{
    if (!message || !*message) return fail(ERROR_INVALID_HANDLE);
    clear_values(*message);
    free(*message);
    *message = NULL;
    return 1;
}

MP_API MP_BOOL GetMessageType(mp_message *message, int32_t *type)
{
    if (!message || !type) return fail(ERROR_INVALID_PARAMETER);
    *type = message->type;
    return 1;
}

/* The text of a message, for logs: Request {Plugin="x", Param=5, Data=[0A0B]}. */
typedef struct { mp_char *out; uint32_t len, max; } text_writer;

static void put_unit(text_writer *w, mp_char c)
{
    if (w->out && w->len < w->max) w->out[w->len] = c;
    w->len++;
}

static void put_ascii(text_writer *w, const char *s)
{
    while (*s) put_unit(w, (unsigned char)*s++);
}

static uint32_t render(const mp_message *m, mp_char *out, uint32_t max)
{
    static const char *types[] = { "Request", "Response", "Error", "Test" };
    text_writer w = { out, 0, max };
    char num[16];
    snprintf(num, sizeof num, "%d", (int)m->type);
    put_ascii(&w, m->type >= 0 && m->type < 4 ? types[m->type] : num);
    put_ascii(&w, " {");
    for (uint32_t i = 0; i < m->count; i++) {
        const mp_value *v = &m->values[i];
        put_ascii(&w, i ? ", " : "");
        for (uint32_t j = 0; j < v->name_len; j++) put_unit(&w, v->name[j]);
        put_unit(&w, '=');
        if (v->kind == KIND_INT) {
            int32_t n;
            memcpy(&n, v->data, sizeof n);
            snprintf(num, sizeof num, "%d", (int)n);
            put_ascii(&w, num);
        } else if (v->kind == KIND_STRING) {
            put_unit(&w, '"');
            for (uint32_t j = 0; j < v->size / sizeof(mp_char); j++) put_unit(&w, ((mp_char *)v->data)[j]);
            put_unit(&w, '"');
        } else {
            put_unit(&w, '[');
            for (uint32_t j = 0; j < v->size; j++) { snprintf(num, sizeof num, "%02X", v->data[j]); put_ascii(&w, num); }
            put_unit(&w, ']');
        }
    }
    put_unit(&w, '}');
    return w.len;
}

MP_API MP_BOOL GetMessageLength(mp_message *message, uint32_t *length)
{
    if (!message || !length) return fail(ERROR_INVALID_PARAMETER);
    *length = render(message, NULL, 0);
    return 1;
}

MP_API MP_BOOL GetMessageText(mp_message *message, mp_char *text, uint32_t maxTextLength, uint32_t *textLength)
{
    if (!message || !text || !textLength) return fail(ERROR_INVALID_PARAMETER);
    uint32_t n = render(message, NULL, 0);
    if (n > maxTextLength) return fail(ERROR_INSUFFICIENT_BUFFER);
    render(message, text, maxTextLength);
    if (n < maxTextLength) text[n] = 0;
    *textLength = n;
    return 1;
}

MP_API MP_BOOL SetIntMessage(mp_message *message, const mp_char *name, uint32_t nameLength, int32_t value)
{
    return set_value(message, name, nameLength, KIND_INT, &value, sizeof value);
}

MP_API MP_BOOL SetStringMessage(mp_message *message, const mp_char *name, uint32_t nameLength, const mp_char *value, uint32_t valueLength)
{
    return set_value(message, name, nameLength, KIND_STRING, value, valueLength * sizeof(mp_char));
}

MP_API MP_BOOL SetByteArrayMessage(mp_message *message, const mp_char *name, uint32_t nameLength, const uint8_t *value, uint32_t valueLength)
{
    return set_value(message, name, nameLength, KIND_BYTES, value, valueLength);
}

MP_API MP_BOOL ExistsValue(mp_message *message, const mp_char *name, uint32_t nameLength)
{
    if (!message || !name) return fail(ERROR_INVALID_PARAMETER);
    return find(message, name, nameLength) ? 1 : fail(ERROR_NOT_FOUND);
}

MP_API MP_BOOL GetValueSize(mp_message *message, const mp_char *name, uint32_t nameLength, uint32_t *size)
{
    mp_value *v = get_value(message, name, nameLength, 0);
    if (!v) return 0;
    if (!size) return fail(ERROR_INVALID_PARAMETER);
    *size = v->size;
    return 1;
}

MP_API MP_BOOL GetIntMessage(mp_message *message, const mp_char *name, uint32_t nameLength, int32_t *value)
{
    mp_value *v = get_value(message, name, nameLength, KIND_INT);
    if (!v) return 0;
    if (!value) return fail(ERROR_INVALID_PARAMETER);
    memcpy(value, v->data, sizeof *value);
    return 1;
}

MP_API MP_BOOL GetStringMessage(mp_message *message, const mp_char *name, uint32_t nameLength, mp_char *value, uint32_t maxValueLength, uint32_t *valueLength)
{
    mp_value *v = get_value(message, name, nameLength, KIND_STRING);
    if (!v) return 0;
    uint32_t n = v->size / sizeof(mp_char);
    if (!value || !valueLength) return fail(ERROR_INVALID_PARAMETER);
    if (n > maxValueLength) return fail(ERROR_INSUFFICIENT_BUFFER);
    if (n) memcpy(value, v->data, v->size);
    if (n < maxValueLength) value[n] = 0;
    *valueLength = n;
    return 1;
}

MP_API MP_BOOL GetByteArrayMessage(mp_message *message, const mp_char *name, uint32_t nameLength, uint8_t *value, uint32_t maxValueLength, uint32_t *valueLength)
{
    mp_value *v = get_value(message, name, nameLength, KIND_BYTES);
    if (!v) return 0;
    if ((!value && v->size) || !valueLength) return fail(ERROR_INVALID_PARAMETER);
    if (v->size > maxValueLength) return fail(ERROR_INSUFFICIENT_BUFFER);
    if (v->size) memcpy(value, v->data, v->size);
    *valueLength = v->size;
    return 1;
}

/* ---- frames ---- */

static void put32(uint8_t **p, uint32_t v) { memcpy(*p, &v, 4); *p += 4; }

static uint8_t *serialize(const mp_message *m, uint32_t *total)
{
    size_t size = 12;
    for (uint32_t i = 0; i < m->count; i++) size += 9 + m->values[i].name_len * sizeof(mp_char) + m->values[i].size;
    uint8_t *buf = size <= UINT32_MAX ? malloc(size) : NULL, *p = buf;
    if (!buf) return fail_null(ERROR_NOT_ENOUGH_MEMORY);
    put32(&p, (uint32_t)size - 4);
    put32(&p, (uint32_t)m->type);
    put32(&p, m->count);
    for (uint32_t i = 0; i < m->count; i++) {
        const mp_value *v = &m->values[i];
        *p++ = v->kind;
        put32(&p, v->name_len);
        memcpy(p, v->name, v->name_len * sizeof(mp_char));
        p += v->name_len * sizeof(mp_char);
        put32(&p, v->size);
        if (v->size) memcpy(p, v->data, v->size);
        p += v->size;
    }
    *total = (uint32_t)size;
    return buf;
}

static int take(const uint8_t **p, const uint8_t *end, void *out, size_t n)
{
    if ((size_t)(end - *p) < n) return 0;
    if (out) memcpy(out, *p, n);
    *p += n;
    return 1;
}

/* Replaces the type and values of m with those of a frame's payload; returns 0 or an error code. */
static int parse(const uint8_t *p, uint32_t size, mp_message *m)
{
    const uint8_t *end = p + size;
    uint32_t count;
    clear_values(m);
    if (!take(&p, end, &m->type, 4) || !take(&p, end, &count, 4)) return ERROR_INVALID_DATA;
    for (uint32_t i = 0; i < count; i++) {
        uint8_t kind;
        uint32_t name_len, data_size;
        const uint8_t *name, *data;
        if (!take(&p, end, &kind, 1) || !take(&p, end, &name_len, 4)) return ERROR_INVALID_DATA;
        name = p;
        if (!take(&p, end, NULL, (size_t)name_len * sizeof(mp_char)) || !take(&p, end, &data_size, 4)) return ERROR_INVALID_DATA;
        data = p;
        if (!take(&p, end, NULL, data_size) || kind < KIND_INT || kind > KIND_BYTES || (kind == KIND_INT && data_size != 4))
            return ERROR_INVALID_DATA;
        if (!set_value(m, name, name_len, kind, data, data_size)) return errno;
    }
    return 0;
}

static int send_all(int fd, const uint8_t *buf, size_t n)
{
    while (n) {
        ssize_t sent = send(fd, buf, n, MSG_NOSIGNAL);
        if (sent < 0 && errno == EINTR) continue;
        if (sent < 0) return errno;
        buf += sent;
        n -= (size_t)sent;
    }
    return 0;
}

static int recv_all(int fd, void *buf, size_t n)
{
    while (n) {
        ssize_t got = recv(fd, buf, n, 0);
        if (got < 0 && errno == EINTR) continue;
        if (got <= 0) return got ? errno : ERROR_BROKEN_PIPE;
        buf = (uint8_t *)buf + got;
        n -= (size_t)got;
    }
    return 0;
}

static int send_message(int fd, mp_message *m)
{
    uint32_t size;
    uint8_t *buf = serialize(m, &size);
    if (!buf) return ERROR_NOT_ENOUGH_MEMORY;
    int err = send_all(fd, buf, size);
    free(buf);
    return err;
}

static int read_message(int fd, mp_message *m)
{
    uint32_t size;
    int err = recv_all(fd, &size, 4);
    if (err) return err;
    uint8_t *buf = malloc(size ? size : 1);
    if (!buf) return ERROR_NOT_ENOUGH_MEMORY;
    err = recv_all(fd, buf, size);
    if (!err) err = parse(buf, size, m);
    free(buf);
    return err;
}

/* ---- names ---- */

/* REGISTRY_DIR/<name>, the name in UTF-8 with '/' made '_'. */
static MP_BOOL name_path(const mp_char *name, uint32_t len, char *path)
{
    if (!name || !len) return fail(ERROR_INVALID_PARAMETER);
    size_t n = strlen(REGISTRY_DIR) + 1;
    memcpy(path, REGISTRY_DIR "/", n);
    for (uint32_t i = 0; i < len; i++) {
        mp_char c = name[i] == '/' || !name[i] ? '_' : name[i];
        if (n + 4 >= PATH_MAX) return fail(ERROR_INVALID_PARAMETER);
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = (char)(0xC0 | c >> 6); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else { path[n++] = (char)(0xE0 | c >> 12); path[n++] = (char)(0x80 | (c >> 6 & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    path[n] = 0;
    return 1;
}

static struct sockaddr_in loopback(uint16_t port)
{
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(port) };
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    return addr;
}

/* The port of the live server registered at path, or 0. */
static uint16_t lookup_port(const char *path)
{
    char buf[16] = { 0 };
    struct flock lock = { .l_type = F_RDLCK, .l_whence = SEEK_SET };
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    if (fd < 0) return 0;
    ssize_t n = pread(fd, buf, sizeof buf - 1, 0);
    int held = fcntl(fd, F_OFD_GETLK, &lock) == 0 && lock.l_type != F_UNLCK;
    close(fd);
    unsigned long port = n > 0 && held ? strtoul(buf, NULL, 10) : 0;
    return port <= 65535 ? (uint16_t)port : 0;
}

/* ---- server ---- */

static void destroy_server(mp_server *s)
{
    while (s->conns) {
        mp_conn *c = s->conns;
        s->conns = c->next;
        close(c->fd);
        free(c);
    }
    if (s->registered) unlink(s->path);
    int fds[] = { s->listen_fd, s->lock_fd, s->wake[0], s->wake[1] };
    for (int i = 0; i < 4; i++) if (fds[i] >= 0) close(fds[i]);
    pthread_mutex_destroy(&s->mutex);
    free(s);
}

/* Returns 0 or an error code. */
static int open_server(mp_server *s, const mp_char *name, uint32_t len)
{
    struct flock lock = { .l_type = F_WRLCK, .l_whence = SEEK_SET };
    struct sockaddr_in addr = loopback(0);
    socklen_t addr_len = sizeof addr;
    char port[16];
    if (!name_path(name, len, s->path)) return errno;
    if (mkdir(REGISTRY_DIR, 01777) == 0) chmod(REGISTRY_DIR, 01777);
    s->lock_fd = open(s->path, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    if (s->lock_fd < 0) return errno;
    if (fcntl(s->lock_fd, F_OFD_SETLK, &lock) < 0) return errno == EAGAIN || errno == EACCES ? ERROR_ALREADY_EXISTS : errno;
    s->registered = 1;
    s->listen_fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (s->listen_fd < 0 || bind(s->listen_fd, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(s->listen_fd, SOMAXCONN) < 0
        || getsockname(s->listen_fd, (struct sockaddr *)&addr, &addr_len) < 0 || pipe2(s->wake, O_CLOEXEC) < 0)
        return errno;
    s->port = ntohs(addr.sin_port);
    int n = snprintf(port, sizeof port, "%u\n", (unsigned)s->port);
    if (ftruncate(s->lock_fd, 0) < 0 || pwrite(s->lock_fd, port, (size_t)n, 0) != n) return errno;
    return 0;
}

MP_API mp_server *RegisterServer(const mp_char *name, uint32_t nameLength, mp_on_connect onConnect, mp_on_message onMessage)
{
    if (!onConnect || !onMessage) return fail_null(ERROR_INVALID_PARAMETER);
    mp_server *s = calloc(1, sizeof *s);
    if (!s) return fail_null(ERROR_NOT_ENOUGH_MEMORY);
    s->listen_fd = s->lock_fd = s->wake[0] = s->wake[1] = -1;
    s->on_connect = onConnect;
    s->on_message = onMessage;
    pthread_mutex_init(&s->mutex, NULL);
    int err = open_server(s, name, nameLength);
    if (err) { destroy_server(s); return fail_null(err); }
    return s;
}

MP_API MP_BOOL UnregisterServer(mp_server **server)
{
    if (!server || !*server) return fail(ERROR_INVALID_HANDLE);
    destroy_server(*server);
    *server = NULL;
    return 1;
}

MP_API MP_BOOL GetPortNumberServer(mp_server *server, uint16_t *port)
{
    if (!server || !port) return fail(ERROR_INVALID_PARAMETER);
    *port = server->port;
    return 1;
}

static void accept_client(mp_server *s)
{
    int fd = accept4(s->listen_fd, NULL, NULL, SOCK_CLOEXEC);
    if (fd < 0) return;
    mp_conn *c = malloc(sizeof *c);
    if (!c) { close(fd); return; }
    c->fd = fd;
    pthread_mutex_lock(&s->mutex);
    c->next = s->conns;
    s->conns = c;
    pthread_mutex_unlock(&s->mutex);
    s->on_connect(c);
}

static void drop_client(mp_server *s, mp_conn *c)
{
    pthread_mutex_lock(&s->mutex);
    for (mp_conn **p = &s->conns; *p; p = &(*p)->next)
        if (*p == c) { *p = c->next; break; }
    pthread_mutex_unlock(&s->mutex);
    close(c->fd);
    free(c);
}

/* Serves until StopServer: accepts clients and hands each message to onMessage on this thread;
 * the message is freed when onMessage returns. A client whose connection ends or sends a bad
 * frame is dropped. */
MP_API MP_BOOL StartServer(mp_server *s)
{
    if (!s) return fail(ERROR_INVALID_HANDLE);
    struct pollfd *fds = NULL;
    mp_conn **conns = NULL;
    size_t cap = 0;
    int err = 0;
    while (!s->stopped && !err) {
        size_t n = 2;
        pthread_mutex_lock(&s->mutex);
        for (mp_conn *c = s->conns; c; c = c->next) n++;
        if (n > cap) {
            struct pollfd *f = realloc(fds, n * sizeof *f);
            mp_conn **grown = f ? realloc(conns, n * sizeof *grown) : NULL;
            fds = f ? f : fds;
            conns = grown ? grown : conns;
            cap = grown ? n : cap;
        }
        if (n > cap) {
            pthread_mutex_unlock(&s->mutex);
            err = ERROR_NOT_ENOUGH_MEMORY;
            break;
        }
        fds[0] = (struct pollfd){ s->wake[0], POLLIN, 0 };
        fds[1] = (struct pollfd){ s->listen_fd, POLLIN, 0 };
        n = 2;
        for (mp_conn *c = s->conns; c; c = c->next) {
            conns[n] = c;
            fds[n++] = (struct pollfd){ c->fd, POLLIN, 0 };
        }
        pthread_mutex_unlock(&s->mutex);
        if (poll(fds, n, -1) < 0) {
            if (errno != EINTR) err = errno;
            continue;
        }
        if (s->stopped) break;
        if (fds[1].revents) accept_client(s);
        for (size_t i = 2; i < n; i++) {
            if (!fds[i].revents) continue;
            mp_message *m = AllocateMessage(MP_REQUEST);
            if (m && !read_message(fds[i].fd, m)) s->on_message(conns[i], m);
            else drop_client(s, conns[i]);
            if (m) FreeMessage(&m);
        }
    }
    free(fds);
    free(conns);
    return err ? fail(err) : 1;
}

/* Makes StartServer return, now or, if it has not started yet, as soon as it starts. */
MP_API MP_BOOL StopServer(mp_server *server)
{
    if (!server) return fail(ERROR_INVALID_HANDLE);
    server->stopped = 1;
    ssize_t r = write(server->wake[1], "x", 1);
    (void)r;
    return 1;
}

MP_API MP_BOOL SendToClient(mp_server *server, mp_conn *client, mp_message *message)
{
    if (!server || !client) return fail(ERROR_INVALID_HANDLE);
    if (!message) return fail(ERROR_INVALID_PARAMETER);
    int err = ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&server->mutex);
    for (mp_conn *c = server->conns; c; c = c->next)
        if (c == client) { err = send_message(c->fd, message); break; }
    pthread_mutex_unlock(&server->mutex);
    return err ? fail(err) : 1;
}

/* ---- client ---- */

MP_API mp_client *RegisterClient(const mp_char *name, uint32_t nameLength)
{
    mp_client *c = malloc(sizeof *c);
    if (!c) return fail_null(ERROR_NOT_ENOUGH_MEMORY);
    c->fd = -1;
    if (!name_path(name, nameLength, c->path)) { free(c); return fail_null(ERROR_INVALID_PARAMETER); }
    return c;
}

MP_API MP_BOOL DisconnectClient(mp_client *client)
{
    if (!client) return fail(ERROR_INVALID_HANDLE);
    if (client->fd >= 0) close(client->fd);
    client->fd = -1;
    return 1;
}

MP_API MP_BOOL UnregisterClient(mp_client **client)
{
    if (!client || !*client) return fail(ERROR_INVALID_HANDLE);
    DisconnectClient(*client);
    free(*client);
    *client = NULL;
    return 1;
}

/* Fails with ERROR_FILE_NOT_FOUND when no live server is registered under the client's name. */
MP_API MP_BOOL ConnectClient(mp_client *client)
{
    if (!client) return fail(ERROR_INVALID_HANDLE);
    uint16_t port = lookup_port(client->path);
    if (!port) return fail(ERROR_FILE_NOT_FOUND);
    struct sockaddr_in addr = loopback(port);
    int fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0), r;
    if (fd < 0) return fail(errno);
    while ((r = connect(fd, (struct sockaddr *)&addr, sizeof addr)) < 0 && (errno == EINTR || errno == EALREADY)) {
        struct pollfd p = { fd, POLLOUT, 0 };
        poll(&p, 1, 100);
    }
    if (r < 0 && errno != EISCONN) { int err = errno; close(fd); return fail(err); }
    DisconnectClient(client);
    client->fd = fd;
    return 1;
}

MP_API MP_BOOL SendToServer(mp_client *client, mp_message *message)
{
    if (!client || client->fd < 0) return fail(ERROR_INVALID_HANDLE);
    if (!message) return fail(ERROR_INVALID_PARAMETER);
    int err = send_message(client->fd, message);
    return err ? fail(err) : 1;
}

MP_API MP_BOOL ReceiveFromServer(mp_client *client, mp_message *message, int32_t timeoutMs)
{
    if (!client || client->fd < 0) return fail(ERROR_INVALID_HANDLE);
    if (!message) return fail(ERROR_INVALID_PARAMETER);
    struct pollfd p = { client->fd, POLLIN, 0 };
    int r;
    while ((r = poll(&p, 1, timeoutMs)) < 0 && errno == EINTR) { }
    if (r <= 0) return fail(r ? errno : ERROR_TIMEOUT);
    int err = read_message(client->fd, message);
    return err ? fail(err) : 1;
}
