/*
 * Stand-in for the third-party native document filter that the inspection engine loads twice:
 * as kv_lib/kvfilter.so (014's KeyViewFilter and KeyViewExtraction: two entry points that hand out
 * function tables) and as filterfordotnet.dll (013's Lorrono.API.Filter.Filter: flat entry points).
 * Both are built from this file. It reads what this product inspects most: plain text (UTF-8,
 * UTF-16 with a byte-order mark, or the code page the caller names), HTML (its text without tags,
 * scripts or styles) and zip archives (their entries as sub-files, inflated with zlib). Any other
 * format is detected as far as its signature goes and then reported as the callers expect:
 * KVERR_NoReader, or KVERR_PasswordProtected for an encrypted zip entry. No file has summary
 * information here, so the summary calls answer with no elements.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <iconv.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <zlib.h>

#define EXPORT __attribute__((visibility("default")))

/* KVErrorCode */
enum { KVERR_Success = 0, KVERR_badInputStream = 4, KVERR_General = 6, KVERR_PasswordProtected = 8,
       KVERR_NoReader = 13, KVERR_CreateOutputFileFailed = 14, KVERR_ErrorWritingToOutputFile = 16,
       KVERR_ArchiveFatalError = 21 };

/* Document formats and classes, numbered as the callers' DocFormat/ENdocFmt and DocClass enums. */
enum { FMT_UNKNOWN = 0, FMT_ASCII_TEXT = 2, FMT_PKZIP = 157, FMT_OLE = 217, FMT_HTML = 236, FMT_UNICODE = 293 };
enum { CLASS_NO_FORMAT = 0, CLASS_WORD_PROCESSOR = 1, CLASS_ENCAPSULATION = 8, CLASS_MISC = 12 };

/* Charsets (KVCS_*) with a meaning of their own here; the rest map to iconv names below. */
enum { CS_UNKNOWN = 0, CS_UNICODE = 51, CS_UTF16 = 52 };

/* Filter flags about Unicode output. */
#define FLAG_UNICODE_MSBLSB 0x02000000u
#define FLAG_UNICODE_LSBMSB 0x01000000u
#define FLAG_UNICODE_MARKER 0x00800000u

/* Sub-file types and flags of the extraction interface. */
enum { SUB_ATTACHMENT = 1, SUB_FOLDER = 3 };
enum { SUBINFO_NEEDS_EXTRACTION = 1, SUBINFO_SECURE = 2 };
enum { EXTRACTED_FILE_CREATED = 2 };
enum { EXTRACT_CREATE_DIR = 1, EXTRACT_OVERWRITE = 2 };

#define ERR_LEN 1000

typedef struct {
    unsigned char *data;
    size_t len;
} blob;

typedef struct {
    char *name;
    uint32_t csize, usize, offset, crc;
    uint16_t method, flags;
} zentry;

typedef struct doc {
    unsigned id;
    blob in;
    zentry *entries;
    int count;
    struct doc *next;
} doc;

typedef struct {
    int src_cs, out_cs;
    unsigned flags;
    unsigned next_id;
    doc *docs;
} session;

static const char *error_name(int code)
{
    switch (code) {
    case KVERR_badInputStream: return "KVERR_badInputStream";
    case KVERR_PasswordProtected: return "KVERR_PasswordProtected";
    case KVERR_NoReader: return "KVERR_NoReader";
    case KVERR_CreateOutputFileFailed: return "KVERR_CreateOutputFileFailed";
    case KVERR_ErrorWritingToOutputFile: return "KVERR_ErrorWritingToOutputFile";
    case KVERR_ArchiveFatalError: return "KVERR_ArchiveFatalError";
    default: return "KVERR_General";
    }
}

static int fail(char *err, int code, const char *what)
{
    if (err)
        snprintf(err, ERR_LEN, "%s: %s", error_name(code), what);
    return code;
}

/* ---------------------------------------------------------------- input */

static int load_file(const char *path, blob *b)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    long n;
    if (!f)
        return KVERR_badInputStream;
    if (fseek(f, 0, SEEK_END) != 0 || (n = ftell(f)) < 0 || fseek(f, 0, SEEK_SET) != 0) {
        fclose(f);
        return KVERR_badInputStream;
    }
    b->len = (size_t)n;
    b->data = malloc(b->len + 1);
    if (!b->data || fread(b->data, 1, b->len, f) != b->len) {
        free(b->data);
        fclose(f);
        return KVERR_badInputStream;
    }
    fclose(f);
    return KVERR_Success;
}

/* File input when a name is given, else a copy of the caller's bytes (which live only for the call). */
static int load(const char *path, const unsigned char *bytes, int len, blob *b)
{
    if (path)
        return load_file(path, b);
    if (!bytes || len < 0)
        return KVERR_badInputStream;
    b->len = (size_t)len;
    b->data = malloc(b->len + 1);
    if (!b->data)
        return KVERR_General;
    memcpy(b->data, bytes, b->len);
    return KVERR_Success;
}

/* ---------------------------------------------------------------- charsets */

/* iconv name of a KVCS_* charset, or NULL for none (unknown and UTF-16 are handled apart). */
static const char *charset_name(int cs, char *buf)
{
    if (cs >= 5 && cs <= 13) {                 /* KVCS_1250 .. KVCS_1258 */
        sprintf(buf, "CP%d", 1250 + cs - 5);
        return buf;
    }
    if (cs >= 14 && cs <= 22) {                /* KVCS_8859_1 .. KVCS_8859_9 */
        sprintf(buf, "ISO-8859-%d", cs - 13);
        return buf;
    }
    switch (cs) {
    case 1: return "SHIFT_JIS";
    case 2: case 61: return "GB2312";
    case 3: return "BIG5";
    case 4: case 60: return "CP949";
    case 23: return "ISO-8859-14";
    case 24: return "ISO-8859-15";
    case 41: return "CP874";
    case 53: return "UTF-8";
    case 54: return "UTF-7";
    case 55: return "ISO-2022-JP";
    case 66: return "EUC-JP";
    case 69: return "EUC-KR";
    case 73: return "KOI8-R";
    case 81: return "ISO-8859-10";
    case 82: return "ISO-8859-13";
    case 94: return "GB18030";
    case 98: return "KOI8-U";
    default: return NULL;
    }
}

/* Converts n bytes with iconv; characters the target lacks are transliterated or dropped. */
static char *convert(const char *from, const char *to, const char *in, size_t n, size_t *outn)
{
    char target[64];
    iconv_t cd;
    size_t cap = 4 * n + 16, left = cap;
    char *out, *p, *src = (char *)in;

    snprintf(target, sizeof target, "%s//TRANSLIT", to);
    cd = iconv_open(target, from);
    if (cd == (iconv_t)-1)
        return NULL;
    out = p = malloc(cap + 2);
    while (out && n > 0) {
        if (iconv(cd, &src, &n, &p, &left) == (size_t)-1) {
            if (errno != EILSEQ && errno != EINVAL)
                break;
            src++;                               /* skip a byte the source charset does not allow */
            n--;
        }
    }
    iconv(cd, NULL, NULL, &p, &left);
    iconv_close(cd);
    if (out) {
        *outn = cap - left;
        out[*outn] = out[*outn + 1] = 0;        /* ends a UTF-8 or a UTF-16 string */
    }
    return out;
}

static int valid_utf8(const unsigned char *s, size_t n)
{
    size_t i = 0;
    while (i < n) {
        int more = s[i] < 0x80 ? 0 : (s[i] & 0xE0) == 0xC0 ? 1 : (s[i] & 0xF0) == 0xE0 ? 2 : (s[i] & 0xF8) == 0xF0 ? 3 : -1;
        if (more < 0 || i + more >= n)
            return 0;
        for (i++; more > 0; more--, i++)
            if ((s[i] & 0xC0) != 0x80)
                return 0;
    }
    return 1;
}

/*
 * Decodes text input to UTF-8. A byte-order mark decides; else the source charset the caller set;
 * else UTF-8 if the bytes are valid UTF-8; else the output charset, when it is a code page (the
 * caller named the document's code page); else Windows-1252. *utf16 tells whether the input was UTF-16.
 */
static char *decode_text(const blob *b, int src_cs, int out_cs, size_t *n, int *utf16)
{
    const unsigned char *d = b->data;
    char name[16];
    const char *from;

    *utf16 = 0;
    if (b->len >= 2 && ((d[0] == 0xFF && d[1] == 0xFE) || (d[0] == 0xFE && d[1] == 0xFF))) {
        *utf16 = 1;
        return convert(d[0] == 0xFF ? "UTF-16LE" : "UTF-16BE", "UTF-8", (const char *)d + 2, b->len - 2, n);
    }
    if (b->len >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF)
        return convert("UTF-8", "UTF-8", (const char *)d + 3, b->len - 3, n);
    if ((from = charset_name(src_cs, name)) == NULL) {
        if (valid_utf8(d, b->len))
            from = "UTF-8";
        else if ((from = charset_name(out_cs, name)) == NULL)
            from = "CP1252";
    }
    return convert(from, "UTF-8", (const char *)d, b->len, n);
}

/* ---------------------------------------------------------------- formats */

static int is_zip(const blob *b)
{
    return b->len >= 4 && b->data[0] == 'P' && b->data[1] == 'K' &&
           ((b->data[2] == 3 && b->data[3] == 4) || (b->data[2] == 5 && b->data[3] == 6));
}

static int is_ole(const blob *b)
{
    static const unsigned char magic[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    return b->len >= 8 && memcmp(b->data, magic, 8) == 0;
}

/* Text: UTF-16 with a byte-order mark, or bytes with no NUL and few control characters. */
static int is_text(const blob *b, int *utf16)
{
    size_t i, controls = 0;
    *utf16 = b->len >= 2 && ((b->data[0] == 0xFF && b->data[1] == 0xFE) || (b->data[0] == 0xFE && b->data[1] == 0xFF));
    if (*utf16)
        return 1;
    for (i = 0; i < b->len; i++) {
        if (b->data[i] == 0)
            return 0;
        if (b->data[i] < 0x20 && !strchr("\t\n\r\f\v\x1b", b->data[i]))
            controls++;
    }
    return controls * 20 <= b->len;
}

static int is_html(const char *text, size_t n)
{
    static const char *marks[] = { "<html", "<!doctype html", "<head", "<body" };
    char head[1025];
    size_t i, k = n < 1024 ? n : 1024;
    for (i = 0; i < k; i++)
        head[i] = (text[i] >= 'A' && text[i] <= 'Z') ? text[i] + 32 : text[i];
    head[k] = 0;
    for (i = 0; i < sizeof marks / sizeof *marks; i++)
        if (strstr(head, marks[i]))
            return 1;
    return 0;
}

static void detect(const blob *b, int *format, int *doc_class)
{
    int utf16;
    *format = FMT_UNKNOWN;
    *doc_class = CLASS_NO_FORMAT;
    if (is_zip(b)) {
        *format = FMT_PKZIP;
        *doc_class = CLASS_ENCAPSULATION;
    } else if (is_ole(b)) {
        *format = FMT_OLE;
        *doc_class = CLASS_MISC;
    } else if (is_text(b, &utf16)) {
        size_t n;
        char *text = decode_text(b, CS_UNKNOWN, CS_UNKNOWN, &n, &utf16);
        *format = text && is_html(text, n) ? FMT_HTML : utf16 ? FMT_UNICODE : FMT_ASCII_TEXT;
        *doc_class = CLASS_WORD_PROCESSOR;
        free(text);
    }
}

/* ---------------------------------------------------------------- HTML */

static void put_code_point(char **p, unsigned long c)
{
    if (c < 0x80) {
        *(*p)++ = (char)c;
    } else if (c < 0x800) {
        *(*p)++ = (char)(0xC0 | (c >> 6));
        *(*p)++ = (char)(0x80 | (c & 0x3F));
    } else if (c < 0x10000) {
        *(*p)++ = (char)(0xE0 | (c >> 12));
        *(*p)++ = (char)(0x80 | ((c >> 6) & 0x3F));
        *(*p)++ = (char)(0x80 | (c & 0x3F));
    } else if (c < 0x110000) {
        *(*p)++ = (char)(0xF0 | (c >> 18));
        *(*p)++ = (char)(0x80 | ((c >> 12) & 0x3F));
        *(*p)++ = (char)(0x80 | ((c >> 6) & 0x3F));
        *(*p)++ = (char)(0x80 | (c & 0x3F));
    }
}

/* Decodes the entity at s (which starts with '&'); returns the bytes it took, 0 if it is none. */
static size_t put_entity(char **p, const char *s, const char *end)
{
    static const struct { const char *name; unsigned long c; } named[] = {
        { "amp;", '&' }, { "lt;", '<' }, { "gt;", '>' }, { "quot;", '"' }, { "apos;", '\'' }, { "nbsp;", ' ' } };
    size_t i, len;
    if (s + 2 < end && s[1] == '#') {
        char *stop;
        int hex = s[2] == 'x' || s[2] == 'X';
        unsigned long c = strtoul(s + 2 + hex, &stop, hex ? 16 : 10);
        if (stop < end && *stop == ';' && stop > s + 2 + hex) {
            put_code_point(p, c);
            return (size_t)(stop - s) + 1;
        }
        return 0;
    }
    for (i = 0; i < sizeof named / sizeof *named; i++) {
        len = strlen(named[i].name);
        if ((size_t)(end - s - 1) >= len && strncmp(s + 1, named[i].name, len) == 0) {
            put_code_point(p, named[i].c);
            return len + 1;
        }
    }
    return 0;
}

/* The text of an HTML page: tags, comments, scripts and styles dropped, block tags as line breaks. */
static char *html_text(const char *s, size_t n, size_t *outn)
{
    static const char blocks[] = " p br div tr td th li ul ol dt dd h1 h2 h3 h4 h5 h6 title table hr head body html ";
    const char *end = s + n;
    char *out = malloc(n + 1), *p = out;
    if (!out)
        return NULL;
    while (s < end) {
        if (*s == '<') {
            char name[12] = " ";
            size_t k = 1;
            const char *q = s + 1, *close;
            if (end - s >= 4 && strncmp(s, "<!--", 4) == 0) {
                close = memmem(s + 4, (size_t)(end - s - 4), "-->", 3);
                s = close ? close + 3 : end;
                continue;
            }
            if (q < end && *q == '/')
                q++;
            while (q < end && k < sizeof name - 2 && ((*q >= 'a' && *q <= 'z') || (*q >= 'A' && *q <= 'Z') || (*q >= '0' && *q <= '9')))
                name[k++] = (char)(*q >= 'A' && *q <= 'Z' ? *q++ + 32 : *q++);
            name[k] = ' ';
            name[k + 1] = 0;
            if (s[1] != '/' && (strcmp(name, " script ") == 0 || strcmp(name, " style ") == 0)) {
                char closing[16];
                snprintf(closing, sizeof closing, "</%s", name + 1);
                closing[strlen(closing) - 1] = 0;
                for (close = q; close < end && strncasecmp(close, closing, strlen(closing)) != 0; close++)
                    ;
                q = close;
            }
            while (q < end && *q != '>')
                q++;
            s = q < end ? q + 1 : end;
            if (k > 1 && strstr(blocks, name) && p > out && p[-1] != '\n')
                *p++ = '\n';
        } else if (*s == '&') {
            size_t used = put_entity(&p, s, end);
            if (used == 0)
                *p++ = *s++;
            else
                s += used;
        } else {
            *p++ = *s++;
        }
    }
    *outn = (size_t)(p - out);
    return out;
}

/* ---------------------------------------------------------------- text output */

/*
 * Writes the text of b to path. Output charset: UTF-16 (byte order and byte-order mark as the flags
 * say) for KVCS_UNICODE/UTF16, and for Unicode text when no charset is named; a code page through
 * iconv; else UTF-8. Formats other than text and HTML have no reader here.
 */
static int filter_to_file(const blob *b, const char *path, int src_cs, int out_cs, unsigned flags, char *err)
{
    int format, doc_class, utf16, big = 0, bom = 0;
    size_t n, outn;
    char *text, *out, name[16];
    const char *to;
    FILE *f;

    detect(b, &format, &doc_class);
    if (format != FMT_ASCII_TEXT && format != FMT_UNICODE && format != FMT_HTML)
        return fail(err, KVERR_NoReader, "no text reader for this format");
    text = decode_text(b, src_cs, out_cs, &n, &utf16);
    if (text && format == FMT_HTML) {
        char *plain = html_text(text, n, &n);
        free(text);
        text = plain;
    }
    if (!text)
        return fail(err, KVERR_General, "cannot decode the text");
    if (out_cs == CS_UNICODE || out_cs == CS_UTF16 || (out_cs == CS_UNKNOWN && format == FMT_UNICODE)) {
        big = (flags & FLAG_UNICODE_MSBLSB) && !(flags & FLAG_UNICODE_LSBMSB);
        bom = (flags & FLAG_UNICODE_MARKER) != 0;
        to = big ? "UTF-16BE" : "UTF-16LE";
    } else if ((to = charset_name(out_cs, name)) == NULL) {
        to = "UTF-8";
    }
    out = convert("UTF-8", to, text, n, &outn);
    free(text);
    if (!out)
        return fail(err, KVERR_General, "unsupported output charset");
    if ((f = fopen(path, "wb")) == NULL) {
        free(out);
        return fail(err, KVERR_CreateOutputFileFailed, path);
    }
    if ((bom && fwrite(big ? "\xFE\xFF" : "\xFF\xFE", 1, 2, f) != 2) | (fwrite(out, 1, outn, f) != outn) | (fclose(f) != 0)) {
        free(out);
        return fail(err, KVERR_ErrorWritingToOutputFile, path);
    }
    free(out);
    return KVERR_Success;
}

static int can_filter(const blob *b)
{
    int format, doc_class;
    detect(b, &format, &doc_class);
    return format == FMT_ASCII_TEXT || format == FMT_UNICODE || format == FMT_HTML ? KVERR_Success : KVERR_NoReader;
}

/* ---------------------------------------------------------------- zip */

static uint16_t u16(const unsigned char *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t u32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static void zip_free(zentry *entries, int count)
{
    while (count-- > 0)
        free(entries[count].name);
    free(entries);
}

/* Lists the entries of a zip archive from its central directory. */
static int zip_list(const blob *b, zentry **entries, int *count)
{
    const unsigned char *d = b->data, *end = b->data + b->len, *p;
    size_t pos;
    int i, n;

    if (!is_zip(b))
        return KVERR_NoReader;
    if (b->len < 22)
        return KVERR_ArchiveFatalError;
    for (pos = b->len - 22; u32(d + pos) != 0x06054b50; pos--)      /* end of central directory */
        if (pos == 0 || b->len - pos > 22 + 0xFFFF)
            return KVERR_ArchiveFatalError;
    if (u32(d + pos + 16) > b->len)
        return KVERR_ArchiveFatalError;
    n = u16(d + pos + 10);
    p = d + u32(d + pos + 16);
    *entries = calloc((size_t)n + 1, sizeof(zentry));
    if (!*entries)
        return KVERR_General;
    for (i = 0; i < n; i++) {
        zentry *e = *entries + i;
        if (end - p < 46 || u32(p) != 0x02014b50 || end - p - 46 < u16(p + 28)) {
            zip_free(*entries, i);
            return KVERR_ArchiveFatalError;
        }
        e->flags = u16(p + 8);
        e->method = u16(p + 10);
        e->crc = u32(p + 16);
        e->csize = u32(p + 20);
        e->usize = u32(p + 24);
        e->offset = u32(p + 42);
        e->name = strndup((const char *)p + 46, u16(p + 28));
        p += 46 + u16(p + 28) + u16(p + 30) + u16(p + 32);
    }
    *count = n;
    return KVERR_Success;
}

static int is_folder(const zentry *e)
{
    size_t n = strlen(e->name);
    return n > 0 && e->name[n - 1] == '/';
}

/* Index of the folder entry holding entry i, or -1. */
static int zip_parent(const zentry *entries, int count, int i)
{
    const char *name = entries[i].name;
    size_t len = strlen(name) - (size_t)is_folder(&entries[i]);
    int k;
    while (len > 0 && name[len - 1] != '/')
        len--;
    for (k = 0; len > 0 && k < count; k++)
        if (strlen(entries[k].name) == len && strncmp(entries[k].name, name, len) == 0)
            return k;
    return -1;
}

/* The bytes of an entry, stored or deflated, checked against its CRC. */
static int zip_read(const blob *b, const zentry *e, unsigned char **out)
{
    const unsigned char *local = b->data + e->offset;
    size_t start;
    z_stream z;

    if (e->flags & 1)
        return KVERR_PasswordProtected;
    if (e->method != 0 && e->method != 8)
        return KVERR_NoReader;
    if ((size_t)e->offset + 30 > b->len || u32(local) != 0x04034b50)
        return KVERR_ArchiveFatalError;
    start = (size_t)e->offset + 30 + u16(local + 26) + u16(local + 28);
    if (start > b->len || b->len - start < e->csize || (e->method == 0 && e->csize != e->usize))
        return KVERR_ArchiveFatalError;
    if ((*out = malloc((size_t)e->usize + 1)) == NULL)
        return KVERR_General;
    if (e->method == 0) {
        memcpy(*out, b->data + start, e->usize);
    } else {
        int rc;
        memset(&z, 0, sizeof z);
        if (inflateInit2(&z, -MAX_WBITS) != Z_OK) {
            free(*out);
            return KVERR_General;
        }
        z.next_in = b->data + start;
        z.avail_in = e->csize;
        z.next_out = *out;
        z.avail_out = e->usize;
        rc = inflate(&z, Z_FINISH);
        inflateEnd(&z);
        if (rc != Z_STREAM_END || z.total_out != e->usize) {
            free(*out);
            return KVERR_ArchiveFatalError;
        }
    }
    if (crc32(0, *out, e->usize) != e->crc) {
        free(*out);
        return KVERR_ArchiveFatalError;
    }
    return KVERR_Success;
}

/* ---------------------------------------------------------------- documents opened for extraction */

static void close_doc(doc *d)
{
    zip_free(d->entries, d->count);
    free(d->in.data);
    free(d);
}

/* Opens a container; takes over the input. Anything but a zip archive has no reader here. */
static int open_doc(blob *in, doc **out)
{
    doc *d = calloc(1, sizeof *d);
    int rc = d ? zip_list(in, &d->entries, &d->count) : KVERR_General;
    if (rc != KVERR_Success) {
        free(in->data);
        free(d);
        return rc;
    }
    d->in = *in;
    *out = d;
    return KVERR_Success;
}

static void make_parent_dirs(const char *path)
{
    char *copy = strdup(path), *s;
    for (s = copy ? copy + 1 : NULL; s && *s; s++) {
        if (*s == '/') {
            *s = 0;
            mkdir(copy, 0777);
            *s = '/';
        }
    }
    free(copy);
}

/*
 * Writes sub-file i to path (the callers always name the file). Returns a copy of the path in
 * *written and the sub-file's format in *format and *doc_class.
 */
static int extract_sub_file(const doc *d, int i, const char *path, int flags,
                            char **written, int *format, int *doc_class, char *err)
{
    unsigned char *data;
    const zentry *e;
    FILE *f;
    blob x;
    int rc;

    if (i < 0 || i >= d->count)
        return fail(err, KVERR_General, "no such sub-file");
    e = &d->entries[i];
    if (is_folder(e))
        return fail(err, KVERR_General, "the sub-file is a folder");
    if (!path || !*path)
        return fail(err, KVERR_CreateOutputFileFailed, "no file path for the sub-file");
    if ((*written = strdup(path)) == NULL)
        return fail(err, KVERR_General, "out of memory");
    if ((rc = zip_read(&d->in, e, &data)) != KVERR_Success) {
        free(*written);
        return fail(err, rc, rc == KVERR_PasswordProtected ? "the sub-file is encrypted" : "cannot read the sub-file");
    }
    if (flags & EXTRACT_CREATE_DIR)
        make_parent_dirs(*written);
    if ((f = fopen(*written, (flags & EXTRACT_OVERWRITE) ? "wb" : "wbx")) == NULL)
        rc = KVERR_CreateOutputFileFailed;
    else if ((fwrite(data, 1, e->usize, f) != e->usize) | (fclose(f) != 0))
        rc = KVERR_ErrorWritingToOutputFile;
    if (rc != KVERR_Success) {
        free(data);
        free(*written);
        return fail(err, rc, "cannot write the sub-file");
    }
    x.data = data;
    x.len = e->usize;
    detect(&x, format, doc_class);
    free(data);
    return KVERR_Success;
}

static session *new_session(int out_cs, unsigned flags)
{
    session *s = calloc(1, sizeof *s);
    if (s) {
        s->out_cs = out_cs;
        s->flags = flags;
        s->next_id = 1;
    }
    return s;
}

/* ================================================================ filterfordotnet.dll (013) */

/* The session behind *pp, made on first use; each call restates the output charset and flags. */
static session *use_session(void **pp, int out_cs, unsigned flags, int *initialized)
{
    session *s = *pp;
    if (!s)
        *pp = s = new_session(out_cs, flags);
    if (s) {
        s->out_cs = out_cs;
        s->flags = flags;
    }
    if (initialized)
        *initialized = s != NULL;
    return s;
}

static doc *find_doc(session *s, int id)
{
    doc *d;
    for (d = s ? s->docs : NULL; d && d->id != (unsigned)id; d = d->next)
        ;
    return d;
}

typedef struct { int type, value; char *data; } config_option;
typedef struct { unsigned documentClass, documentFormat, formatVersion, documentAttributes; } doc_format_info;
typedef struct { int elementNumber; void *elements; } summary_info;
typedef struct { char *userName, *password, *userIdFile, *extractDir; int createRootNode, modify; } open_doc_config;
typedef struct { unsigned numSubFiles; doc_format_info docInfo; unsigned charset, isLittleEndian, hasContent; } main_file_info;
typedef struct {
    char *subFileName;
    unsigned subFileNameLen, subFileType, subFileSize, infoFlag, charset, isLittleEndian;
    unsigned char fileTime[8];
    unsigned parentIndex, childCount;
    int *childArray;
} sub_file_info;
typedef struct {
    char *filePath;
    int filePathLength;
    char *fileName;
    int fileNameLength, infoFlag;
    doc_format_info docInfo;
} sub_file_extract_info;
typedef struct { int sourceCharset, targetCharset, isLittleEndian, extractFlag; char *filePath, *extractDir; int outIsStream; } sub_file_extract_config;

static int filter_input(void **pp, const char *in, const unsigned char *bytes, int len, const char *out,
                        int out_cs, unsigned flags, int *initialized, char *err)
{
    session *s = use_session(pp, out_cs, flags, initialized);
    blob b;
    int rc;
    if (!s)
        return fail(err, KVERR_General, "out of memory");
    if ((rc = load(in, bytes, len, &b)) != KVERR_Success)
        return fail(err, rc, in ? in : "no input");
    rc = filter_to_file(&b, out, s->src_cs, out_cs, flags, err);
    free(b.data);
    return rc;
}

EXPORT int FilterFiletoFile(void **pp, const char *in, const char *out, const char *dir, int out_cs,
                            config_option *configs, int count, unsigned flags, int *initialized, char *err)
{
    (void)dir; (void)configs; (void)count;
    return filter_input(pp, in, NULL, 0, out, out_cs, flags, initialized, err);
}

EXPORT int FilterStreamtoFile(void **pp, const unsigned char *bytes, int len, const char *dir, const char *out,
                              int out_cs, config_option *configs, int count, unsigned flags, int *initialized, char *err)
{
    (void)dir; (void)configs; (void)count;
    return filter_input(pp, NULL, bytes, len, out, out_cs, flags, initialized, err);
}

static int can_filter_input(void **pp, const char *in, const unsigned char *bytes, int len, int out_cs,
                            unsigned flags, int *initialized, char *err)
{
    blob b;
    int rc;
    use_session(pp, out_cs, flags, initialized);
    if ((rc = load(in, bytes, len, &b)) != KVERR_Success)
        return fail(err, rc, in ? in : "no input");
    rc = can_filter(&b);
    free(b.data);
    return rc == KVERR_Success ? rc : fail(err, rc, "no text reader for this format");
}

EXPORT int CanFilterFile(void **pp, const char *in, const char *dir, int out_cs, int *setup, unsigned flags,
                         int *initialized, char *err)
{
    (void)dir; (void)setup;
    return can_filter_input(pp, in, NULL, 0, out_cs, flags, initialized, err);
}

EXPORT int CanFilterStream(void **pp, const unsigned char *bytes, int len, const char *dir, int out_cs,
                           unsigned flags, int *initialized, char *err)
{
    (void)dir;
    return can_filter_input(pp, NULL, bytes, len, out_cs, flags, initialized, err);
}

static int doc_format_input(void **pp, doc_format_info *info, const char *in, const unsigned char *bytes, int len,
                            int out_cs, unsigned flags, int *initialized, char *err)
{
    blob b;
    int rc, format, doc_class;
    use_session(pp, out_cs, flags, initialized);
    if ((rc = load(in, bytes, len, &b)) != KVERR_Success)
        return fail(err, rc, in ? in : "no input");
    detect(&b, &format, &doc_class);
    free(b.data);
    memset(info, 0, sizeof *info);
    info->documentClass = (unsigned)doc_class;
    info->documentFormat = (unsigned)format;
    return KVERR_Success;
}

EXPORT int GetFileDocFormatInfo(void **pp, doc_format_info *info, const char *in, const char *dir, int out_cs,
                                unsigned flags, int *initialized, char *err)
{
    (void)dir;
    return doc_format_input(pp, info, in, NULL, 0, out_cs, flags, initialized, err);
}

EXPORT int GetStreamDocFormatInfo(void **pp, doc_format_info *info, const unsigned char *bytes, int len,
                                  const char *dir, int out_cs, unsigned flags, int *initialized, char *err)
{
    (void)dir;
    return doc_format_input(pp, info, NULL, bytes, len, out_cs, flags, initialized, err);
}

/* No format read here carries summary information: a readable input gives no elements. */
static int summary_input(void **pp, summary_info *info, const char *in, const unsigned char *bytes, int len,
                         int out_cs, unsigned flags, int *initialized, char *err)
{
    blob b;
    int rc;
    use_session(pp, out_cs, flags, initialized);
    info->elementNumber = 0;
    info->elements = NULL;
    if ((rc = load(in, bytes, len, &b)) != KVERR_Success)
        return fail(err, rc, in ? in : "no input");
    free(b.data);
    return KVERR_Success;
}

EXPORT int GetFileSummaryInfo(void **pp, summary_info *info, const char *in, const char *dir, int out_cs,
                              unsigned flags, int *initialized, char *err)
{
    (void)dir;
    return summary_input(pp, info, in, NULL, 0, out_cs, flags, initialized, err);
}

EXPORT int GetStreamSummaryInfo(void **pp, summary_info *info, const unsigned char *bytes, int len, const char *dir,
                                int out_cs, unsigned flags, int *initialized, char *err)
{
    (void)dir;
    return summary_input(pp, info, NULL, bytes, len, out_cs, flags, initialized, err);
}

/* Returns the document id, 0 on error; the credentials, root node and extraction folder go unused. */
EXPORT unsigned ExtractOpenDocument(void **pp, open_doc_config config, const char *in, const unsigned char *bytes,
                                    int len, const char *dir, int out_cs, unsigned flags, int *initialized, char *err)
{
    session *s = use_session(pp, out_cs, flags, initialized);
    blob b;
    doc *d;
    int rc;
    (void)config; (void)dir;
    if (!s) {
        fail(err, KVERR_General, "out of memory");
        return 0;
    }
    if ((rc = load(in, bytes, len, &b)) != KVERR_Success || (rc = open_doc(&b, &d)) != KVERR_Success) {
        fail(err, rc, rc == KVERR_NoReader ? "not a container" : "cannot open the document");
        return 0;
    }
    d->id = s->next_id++;
    d->next = s->docs;
    s->docs = d;
    return d->id;
}

EXPORT unsigned ExtractCloseDocument(void **pp, int *initialized, int id, char *err)
{
    session *s = *pp;
    doc **link;
    (void)initialized;
    for (link = s ? &s->docs : NULL; link && *link; link = &(*link)->next) {
        if ((*link)->id == (unsigned)id) {
            doc *d = *link;
            *link = d->next;
            close_doc(d);
            return KVERR_Success;
        }
    }
    return (unsigned)fail(err, KVERR_General, "no such document");
}

EXPORT int ExtractGetMainFileInfo(void **pp, main_file_info *info, int *initialized, int id, char *err)
{
    doc *d = find_doc(*pp, id);
    (void)initialized;
    if (!d)
        return fail(err, KVERR_General, "no such document");
    memset(info, 0, sizeof *info);
    info->numSubFiles = (unsigned)d->count;
    info->docInfo.documentClass = CLASS_ENCAPSULATION;
    info->docInfo.documentFormat = FMT_PKZIP;
    info->isLittleEndian = 1;
    return KVERR_Success;
}

EXPORT int ExtractGetSubFileInfo(void **pp, sub_file_info *info, int *initialized, int i, int id, char *err)
{
    doc *d = find_doc(*pp, id);
    const zentry *e;
    (void)initialized;
    if (!d || i < 0 || i >= d->count)
        return fail(err, KVERR_General, d ? "no such sub-file" : "no such document");
    e = &d->entries[i];
    memset(info, 0, sizeof *info);
    info->subFileName = strdup(e->name);
    info->subFileNameLen = info->subFileName ? (unsigned)strlen(e->name) : 0;
    info->subFileType = is_folder(e) ? SUB_FOLDER : SUB_ATTACHMENT;
    info->subFileSize = e->usize;
    info->infoFlag = SUBINFO_NEEDS_EXTRACTION | ((e->flags & 1) ? SUBINFO_SECURE : 0);
    info->isLittleEndian = 1;
    info->parentIndex = (unsigned)zip_parent(d->entries, d->count, i);
    return KVERR_Success;
}

/* Writes the sub-file to the config's file path; stream output is not offered. */
EXPORT int ExtractSubFile(void **pp, sub_file_extract_info *info, sub_file_extract_config config, void **out,
                          int *out_count, int initialized, int i, int id, char *err)
{
    doc *d = find_doc(*pp, id);
    char *written;
    const char *name;
    int rc, format, doc_class;
    (void)initialized;
    *out = NULL;
    *out_count = 0;
    if (!d)
        return fail(err, KVERR_General, "no such document");
    rc = extract_sub_file(d, i, config.filePath, config.extractFlag, &written, &format, &doc_class, err);
    if (rc != KVERR_Success)
        return rc;
    name = strrchr(d->entries[i].name, '/');
    name = name ? name + 1 : d->entries[i].name;
    memset(info, 0, sizeof *info);
    info->filePath = written;
    info->filePathLength = (int)strlen(written);
    info->fileName = strdup(name);
    info->fileNameLength = info->fileName ? (int)strlen(name) : 0;
    info->infoFlag = EXTRACTED_FILE_CREATED;
    info->docInfo.documentClass = (unsigned)doc_class;
    info->docInfo.documentFormat = (unsigned)format;
    return KVERR_Success;
}

/* There is no PDF reader here, so the order has nothing to act on. */
EXPORT int SetPDFLogicalOrder(void **pp, int order, const char *dir, int out_cs, unsigned flags, int *initialized, char *err)
{
    (void)order; (void)dir; (void)err;
    return use_session(pp, out_cs, flags, initialized) ? KVERR_Success : KVERR_General;
}

EXPORT int FilterFreeMemory(void *p)
{
    free(p);
    return KVERR_Success;
}

EXPORT int CloseFilter(void *context, int initialized)
{
    session *s = context;
    (void)initialized;
    while (s && s->docs) {
        doc *d = s->docs;
        s->docs = d->next;
        close_doc(d);
    }
    free(s);
    return KVERR_Success;
}

/* ================================================================ kv_lib/kvfilter.so (014) */

typedef struct { int16_t version, size; int32_t reserved; void *internal; } kv_header;
typedef struct { int eClass, eFormat; intptr_t lVersion; uintptr_t ulAttributes; } kv_doc_info;
typedef struct { intptr_t nElem; void *pElem; } kv_summary;

typedef struct {
    void *(*fpInit)(void *, void *, const char *, intptr_t, intptr_t);
    void (*fpShutdown)(void *);
    void *fpOpenStream_to_fpCanFilterCharMap[4];
    int (*fpCanFilterFile)(void *, const char *);
    void *fpCanFilterStream_fpFilterStream[2];
    int (*fpFilterFile)(void *, const char *, const char *, kv_summary *);
    void *fpAutoRecFile_to_fpGetOLESummaryInfo[3];
    int (*fpGetOLESummaryInfoFile)(void *, const char *, kv_summary *);
    int (*fpFreeOLESummaryInfo)(void *, kv_summary *);
    int (*fpGetTrgCharSet)(void *);
    void *fpSetTimeout;
    int (*fpSetSrcCharSet)(void *, int);
    void *fpSetReplacementChar_fpGetDocInfoStream[2];
    int (*fpGetDocInfoFile)(void *, const char *, kv_doc_info *);
    void *fpIsArchiveFile_to_fpGetKvErrorCodeEx[19];
    int (*fpFilterConfig)(void *, intptr_t, intptr_t, void *);
    void *fpGetSubFileMetadata_to_fpSetExtractionTimeout[12];
} kv_filter_interface;

typedef struct { kv_header header; void *cred, *stream; const uint16_t *filePath, *extractDir; int openFlag; void *reserved, *pReserved; } kv_open_arg;
typedef struct { kv_header header; intptr_t numSubFiles; kv_doc_info docInfo; int charset; intptr_t isMSBLSB; uintptr_t infoFlag; } kv_main_file_info;
typedef struct {
    kv_header header;
    uint16_t *subFileName;
    intptr_t subFileType, subFileSize;
    uintptr_t infoFlag;
    int charset;
    intptr_t isMSBLSB;
    int fileTime;
    intptr_t parentIndex, childCount;
    void *childArray;
} kv_sub_file_info;
typedef struct {
    kv_header header;
    intptr_t index;
    int srcCharset, trgCharset;
    intptr_t isMSBLSB;
    int extractionFlag;
    const uint16_t *filePath, *extractDir;
    void *stream, *reserved, *pReserved;
} kv_extract_arg;
typedef struct { kv_header header; uint16_t *filePath, *fileName; int infoFlag; kv_doc_info docInfo; void *reserved; } kv_extract_info;

typedef struct {
    int (*fpOpenFile)(void *, kv_open_arg *, void **);
    int (*fpCloseFile)(void *);
    int (*fpGetMainFileInfo)(void *, void **);
    int (*fpGetSubFileInfo)(void *, intptr_t, void **);
    void *fpGetSubFileMetaData;
    int (*fpExtractSubFile)(void *, kv_extract_arg *, void **);
    int (*fpFreeStruct)(void *, void *);
} kv_extract_functions;

typedef struct { kv_header header; kv_extract_functions functions; } kv_extract_interface;

/* The UTF-8 form of a UTF-16 path, to be freed. */
static char *from_utf16(const uint16_t *s)
{
    size_t n = 0, outn;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    return convert("UTF-16LE", "UTF-8", (const char *)s, 2 * n, &outn);
}

/*
 * A struct of the given size followed, in one block that fpFreeStruct frees whole, by the UTF-16
 * forms of a and b, whose addresses go into the pointer fields at offsets off_a and off_b.
 */
static void *with_utf16(size_t size, size_t off_a, const char *a, size_t off_b, const char *b)
{
    const char *text[2] = { a, b };
    size_t off[2] = { off_a, off_b }, n[2] = { 0, 0 };
    char *u[2] = { NULL, NULL }, *block, *at;
    int k;
    for (k = 0; k < 2; k++)
        if (text[k])
            u[k] = convert("UTF-8", "UTF-16LE", text[k], strlen(text[k]), &n[k]);
    block = calloc(1, size + n[0] + n[1] + 4);
    for (k = 0, at = block ? block + size : NULL; at && k < 2; at += n[k] + 2, k++) {
        if (u[k]) {
            memcpy(at, u[k], n[k]);
            *(uint16_t **)(block + off[k]) = (uint16_t *)at;
        }
    }
    free(u[0]);
    free(u[1]);
    if (block) {
        ((kv_header *)block)->version = 6;
        ((kv_header *)block)->size = (int16_t)size;
    }
    return block;
}

static void *kv_init(void *allocator, void *dynamic_link, const char *dir, intptr_t out_cs, intptr_t flags)
{
    (void)allocator; (void)dynamic_link; (void)dir;
    return new_session((int)out_cs, (unsigned)flags);
}

static void kv_shutdown(void *context)
{
    CloseFilter(context, 1);
}

static int kv_can_filter_file(void *context, const char *file)
{
    blob b;
    int rc = load_file(file, &b);
    (void)context;
    if (rc != KVERR_Success)
        return rc;
    rc = can_filter(&b);
    free(b.data);
    return rc;
}

static int kv_filter_file(void *context, const char *in, const char *out, kv_summary *summary)
{
    session *s = context;
    blob b;
    int rc = load_file(in, &b);
    summary->nElem = 0;
    summary->pElem = NULL;
    if (rc != KVERR_Success)
        return rc;
    rc = filter_to_file(&b, out, s->src_cs, s->out_cs, s->flags, NULL);
    free(b.data);
    return rc;
}

/* As in GetFileSummaryInfo: a readable file has no summary elements here. */
static int kv_get_summary(void *context, const char *file, kv_summary *summary)
{
    blob b;
    int rc = load_file(file, &b);
    (void)context;
    summary->nElem = 0;
    summary->pElem = NULL;
    if (rc == KVERR_Success)
        free(b.data);
    return rc;
}

static int kv_free_summary(void *context, kv_summary *summary)
{
    (void)context;
    free(summary->pElem);
    summary->nElem = 0;
    summary->pElem = NULL;
    return 1;
}

static int kv_get_trg_charset(void *context)
{
    return ((session *)context)->out_cs;
}

static int kv_set_src_charset(void *context, int charset)
{
    ((session *)context)->src_cs = charset;
    return 1;
}

static int kv_get_doc_info(void *context, const char *file, kv_doc_info *info)
{
    blob b;
    (void)context;
    if (load_file(file, &b) != KVERR_Success)
        return 0;
    memset(info, 0, sizeof *info);
    detect(&b, &info->eFormat, &info->eClass);
    free(b.data);
    return 1;
}

/* The one option the engine sets is the PDF direction, and there is no PDF reader here to use it. */
static int kv_filter_config(void *context, intptr_t type, intptr_t value, void *p)
{
    (void)context; (void)type; (void)value; (void)p;
    return 1;
}

static int kv_open_file(void *context, kv_open_arg *arg, void **file)
{
    char *path = from_utf16(arg->filePath);
    doc *d = NULL;
    blob b;
    int rc = path ? load_file(path, &b) : KVERR_badInputStream;
    (void)context;
    if (rc == KVERR_Success)
        rc = open_doc(&b, &d);
    *file = d;
    free(path);
    return rc;
}

static int kv_close_file(void *file)
{
    if (file)
        close_doc(file);
    return KVERR_Success;
}

static int kv_get_main_file_info(void *file, void **out)
{
    kv_main_file_info *info = with_utf16(sizeof *info, 0, NULL, 0, NULL);
    if (!(*out = info))
        return KVERR_General;
    info->numSubFiles = ((doc *)file)->count;
    info->docInfo.eClass = CLASS_ENCAPSULATION;
    info->docInfo.eFormat = FMT_PKZIP;
    return KVERR_Success;
}

static int kv_get_sub_file_info(void *file, intptr_t i, void **out)
{
    doc *d = file;
    kv_sub_file_info *info;
    *out = NULL;
    if (i < 0 || i >= d->count)
        return KVERR_General;
    info = with_utf16(sizeof *info, offsetof(kv_sub_file_info, subFileName), d->entries[i].name, 0, NULL);
    if (!(*out = info))
        return KVERR_General;
    info->subFileType = is_folder(&d->entries[i]) ? SUB_FOLDER : SUB_ATTACHMENT;
    info->subFileSize = d->entries[i].usize;
    info->infoFlag = SUBINFO_NEEDS_EXTRACTION | ((d->entries[i].flags & 1) ? SUBINFO_SECURE : 0);
    info->parentIndex = zip_parent(d->entries, d->count, (int)i);
    return KVERR_Success;
}

static int kv_extract_sub_file(void *file, kv_extract_arg *arg, void **out)
{
    doc *d = file;
    char *path = from_utf16(arg->filePath), *written, *name;
    kv_extract_info *info;
    int rc, format, doc_class;
    *out = NULL;
    rc = extract_sub_file(d, (int)arg->index, path, arg->extractionFlag, &written, &format, &doc_class, NULL);
    free(path);
    if (rc != KVERR_Success)
        return rc;
    name = strrchr(d->entries[arg->index].name, '/');
    info = with_utf16(sizeof *info, offsetof(kv_extract_info, filePath), written,
                      offsetof(kv_extract_info, fileName), name ? name + 1 : d->entries[arg->index].name);
    free(written);
    if (!(*out = info))
        return KVERR_General;
    info->infoFlag = EXTRACTED_FILE_CREATED;
    info->docInfo.eClass = doc_class;
    info->docInfo.eFormat = format;
    return KVERR_Success;
}

static int kv_free_struct(void *file, void *p)
{
    (void)file;
    free(p);
    return KVERR_Success;
}

EXPORT int KV_GetFilterInterfaceEx(kv_filter_interface *table, intptr_t version)
{
    (void)version;
    memset(table, 0, sizeof *table);
    table->fpInit = kv_init;
    table->fpShutdown = kv_shutdown;
    table->fpCanFilterFile = kv_can_filter_file;
    table->fpFilterFile = kv_filter_file;
    table->fpGetOLESummaryInfoFile = kv_get_summary;
    table->fpFreeOLESummaryInfo = kv_free_summary;
    table->fpGetTrgCharSet = kv_get_trg_charset;
    table->fpSetSrcCharSet = kv_set_src_charset;
    table->fpGetDocInfoFile = kv_get_doc_info;
    table->fpFilterConfig = kv_filter_config;
    return KVERR_Success;
}

EXPORT int KVGetExtractInterface(void *context, kv_extract_interface *extract)
{
    (void)context;
    extract->functions.fpOpenFile = kv_open_file;
    extract->functions.fpCloseFile = kv_close_file;
    extract->functions.fpGetMainFileInfo = kv_get_main_file_info;
    extract->functions.fpGetSubFileInfo = kv_get_sub_file_info;
    extract->functions.fpGetSubFileMetaData = NULL;
    extract->functions.fpExtractSubFile = kv_extract_sub_file;
    extract->functions.fpFreeStruct = kv_free_struct;
    return KVERR_Success;
}
