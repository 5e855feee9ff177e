/*
 * Stand-in for MinizipWrapper.dll, the native zip library that
 * SelmeZa.Infrastructure/src/Services/Zip/MiniZip (MinizipArchive, MinizipReadableEntry,
 * MinizipWritableEntry) calls. Written from those callers, over zlib.
 *
 * Archives are read and written only through the caller's read/write callbacks. Zip64 is
 * used where sizes or offsets pass 4 GiB. OpenSplitR reads a split set (.z01, .z02, ..., .zip)
 * that the caller shows as one stream of fixed-size segments: disk numbers in the archive
 * become segment offsets.
 *
 * A deflated entry is written as blocks the caller compresses through its callback (which
 * uses GetDeflatedBytes: raw deflate ending in a sync flush, so blocks join into one stream);
 * CloseEntryForWrite ends the stream with an empty final block (03 00). OpenEntryForWrite
 * drops those two bytes again to append to the last entry (a paused backup resumed). The
 * local header always carries a zip64 extra field, so it can be rewritten in place.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <zlib.h>

#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

typedef int (*read_fn)(void *dst, int64_t offset, int length);
typedef int (*write_fn)(const void *src, int64_t offset, int length);
typedef void *(*compress_fn)(void *data, int size, int *outSize, int compress);

/* MinizipEntryShortInfo: int, IntPtr, long. */
typedef struct {
    int32_t FileNameSize;
    char *Filename;
    int64_t Size;
} ShortInfo;

typedef struct {
    char *name;
    int name_len;
    uint16_t flags, method, time, date;
    uint32_t crc;
    uint64_t csize, usize, header;
} Entry;

typedef struct WEntry WEntry;

typedef struct {
    read_fn read;
    write_fn write;
    uint64_t segment; /* 0: one stream; else the split segment size */
    Entry *entries;
    int count, cap, current;
    uint64_t cd_start; /* where the central directory is, or is written on close */
    int dirty;
    WEntry *open_w;
} Archive;

struct WEntry {
    Archive *a;
    int index;
    compress_fn compress;
    uint64_t data, wpos, usize, csize;
    uint32_t crc;
};

typedef struct {
    Archive *a;
    Entry e;
    uint64_t data, pos, cpos, crc_pos;
    uint32_t crc;
    z_stream z;
    int zinit, ended;
    uint8_t *in;
} REntry;

#define IN_CHUNK (256 * 1024)
#define SIG_LOCAL 0x04034b50u
#define SIG_CENTRAL 0x02014b50u
#define SIG_EOCD 0x06054b50u
#define SIG_EOCD64 0x06064b50u
#define SIG_LOC64 0x07064b50u

static uint16_t get16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t get32(const uint8_t *p) { return (uint32_t)get16(p) | (uint32_t)get16(p + 2) << 16; }
static uint64_t get64(const uint8_t *p) { return (uint64_t)get32(p) | (uint64_t)get32(p + 4) << 32; }
static void put16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void put32(uint8_t *p, uint32_t v) { put16(p, (uint16_t)v); put16(p + 2, (uint16_t)(v >> 16)); }
static void put64(uint8_t *p, uint64_t v) { put32(p, (uint32_t)v); put32(p + 4, (uint32_t)(v >> 32)); }

static int rd(Archive *a, void *dst, uint64_t off, size_t len)
{
    uint8_t *p = dst;
    while (len > 0) {
        int n = len > (1u << 30) ? (1 << 30) : (int)len;
        int r = a->read(p, (int64_t)off, n);
        if (r <= 0)
            return -1;
        p += r; off += (uint64_t)r; len -= (size_t)r;
    }
    return 0;
}

static int wr(Archive *a, const void *src, uint64_t off, size_t len)
{
    const uint8_t *p = src;
    if (!a->write)
        return -1;
    while (len > 0) {
        int n = len > (1u << 30) ? (1 << 30) : (int)len;
        int r = a->write(p, (int64_t)off, n);
        if (r <= 0)
            return -1;
        p += r; off += (uint64_t)r; len -= (size_t)r;
    }
    return 0;
}

static uint64_t at_disk(Archive *a, uint32_t disk, uint64_t off)
{
    return a->segment ? disk * a->segment + off : off;
}

static Entry *add_entry(Archive *a)
{
    if (a->count == a->cap) {
        int cap = a->cap ? a->cap * 2 : 4;
        Entry *n = realloc(a->entries, sizeof(Entry) * (size_t)cap);
        if (!n)
            return NULL;
        a->entries = n;
        a->cap = cap;
    }
    Entry *e = &a->entries[a->count++];
    memset(e, 0, sizeof *e);
    return e;
}

static void free_archive(Archive *a)
{
    for (int i = 0; i < a->count; i++)
        free(a->entries[i].name);
    free(a->entries);
    free(a);
}

/* Reads the end records and the central directory. */
static int parse(Archive *a, uint64_t size)
{
    uint8_t rec[56];
    if (size < 22)
        return -1;
    size_t tail = size < 65557 ? (size_t)size : 65557;
    uint8_t *buf = malloc(tail);
    if (!buf || rd(a, buf, size - tail, tail) != 0) {
        free(buf);
        return -1;
    }
    long i = (long)tail - 22;
    while (i >= 0 && get32(buf + i) != SIG_EOCD)
        i--;
    if (i < 0) {
        free(buf);
        return -1;
    }
    uint64_t eocd_pos = size - tail + (uint64_t)i;
    uint32_t cd_disk = get16(buf + i + 6);
    uint64_t total = get16(buf + i + 10), cd_size = get32(buf + i + 12), cd_off = get32(buf + i + 16);
    free(buf);

    if (eocd_pos >= 20 && rd(a, rec, eocd_pos - 20, 20) == 0 && get32(rec) == SIG_LOC64) {
        uint64_t z64 = at_disk(a, get32(rec + 4), get64(rec + 8));
        if (rd(a, rec, z64, 56) != 0 || get32(rec) != SIG_EOCD64)
            return -1;
        cd_disk = get32(rec + 20);
        total = get64(rec + 32);
        cd_size = get64(rec + 40);
        cd_off = get64(rec + 48);
    }

    a->cd_start = at_disk(a, cd_disk, cd_off);
    if (cd_size > (1u << 30) || a->cd_start + cd_size > size)
        return -1;
    uint8_t *cd = malloc(cd_size ? (size_t)cd_size : 1);
    if (!cd || rd(a, cd, a->cd_start, (size_t)cd_size) != 0) {
        free(cd);
        return -1;
    }
    size_t p = 0;
    for (uint64_t n = 0; n < total; n++) {
        if (p + 46 > cd_size || get32(cd + p) != SIG_CENTRAL)
            goto bad;
        const uint8_t *c = cd + p;
        size_t name_len = get16(c + 28), extra_len = get16(c + 30), comment_len = get16(c + 32);
        if (p + 46 + name_len + extra_len + comment_len > cd_size)
            goto bad;
        Entry *e = add_entry(a);
        if (!e)
            goto bad;
        e->flags = get16(c + 8);
        e->method = get16(c + 10);
        e->time = get16(c + 12);
        e->date = get16(c + 14);
        e->crc = get32(c + 16);
        e->csize = get32(c + 20);
        e->usize = get32(c + 24);
        uint32_t disk = get16(c + 34);
        uint64_t off = get32(c + 42);
        e->name_len = (int)name_len;
        e->name = malloc(name_len + 1);
        if (!e->name)
            goto bad;
        memcpy(e->name, c + 46, name_len);
        e->name[name_len] = 0;
        const uint8_t *x = c + 46 + name_len, *xend = x + extra_len;
        while (x + 4 <= xend) {
            uint16_t id = get16(x), len = get16(x + 2);
            const uint8_t *v = x + 4, *vend = v + len;
            if (vend > xend)
                break;
            if (id == 1) {
                if (e->usize == 0xFFFFFFFFu && v + 8 <= vend) { e->usize = get64(v); v += 8; }
                if (e->csize == 0xFFFFFFFFu && v + 8 <= vend) { e->csize = get64(v); v += 8; }
                if (off == 0xFFFFFFFFu && v + 8 <= vend) { off = get64(v); v += 8; }
                if (disk == 0xFFFFu && v + 4 <= vend) disk = get32(v);
            }
            x = vend;
        }
        e->header = at_disk(a, disk, off);
        p += 46 + name_len + extra_len + comment_len;
    }
    free(cd);
    return 0;
bad:
    free(cd);
    return -1;
}

/* Start of the entry's data, after its local header; extra_len gets the header's extra size. */
static int data_start(Archive *a, const Entry *e, uint64_t *data, uint8_t *extra, int *extra_len)
{
    uint8_t h[30];
    if (rd(a, h, e->header, 30) != 0 || get32(h) != SIG_LOCAL)
        return -1;
    int n = get16(h + 26), x = get16(h + 28);
    *data = e->header + 30 + (uint64_t)n + (uint64_t)x;
    if (extra_len) {
        *extra_len = x;
        if (x >= 4 && rd(a, extra, e->header + 30 + (uint64_t)n, 4) != 0)
            return -1;
    }
    return 0;
}

static Archive *open_read(read_fn read, write_fn write, int64_t size, int64_t segment)
{
    if (!read || size < 0 || segment < 0)
        return NULL;
    Archive *a = calloc(1, sizeof *a);
    if (!a)
        return NULL;
    a->read = read;
    a->write = write;
    a->segment = (uint64_t)segment;
    if (size > 0 && parse(a, (uint64_t)size) != 0) {
        free_archive(a);
        return NULL;
    }
    return a;
}

EXPORT void *OpenR(read_fn read, int64_t size) { return open_read(read, NULL, size, 0); }

EXPORT void *OpenSplitR(read_fn read, int64_t size, int64_t segmentSize) { return open_read(read, NULL, size, segmentSize); }

EXPORT void *OpenW(read_fn read, write_fn write, int64_t size)
{
    if (!write)
        return NULL;
    return open_read(read, write, size, 0);
}

static int write_local(Archive *a, const Entry *e)
{
    size_t n = 30 + (size_t)e->name_len + 20;
    uint8_t *b = malloc(n);
    if (!b)
        return -1;
    put32(b, SIG_LOCAL);
    put16(b + 4, 45);
    put16(b + 6, e->flags);
    put16(b + 8, e->method);
    put16(b + 10, e->time);
    put16(b + 12, e->date);
    put32(b + 14, e->crc);
    put32(b + 18, 0xFFFFFFFFu);
    put32(b + 22, 0xFFFFFFFFu);
    put16(b + 26, (uint16_t)e->name_len);
    put16(b + 28, 20);
    memcpy(b + 30, e->name, (size_t)e->name_len);
    uint8_t *x = b + 30 + e->name_len;
    put16(x, 1);
    put16(x + 2, 16);
    put64(x + 4, e->usize);
    put64(x + 12, e->csize);
    int r = wr(a, b, e->header, n);
    free(b);
    return r;
}

/* Central directory, zip64 end records where needed, end record; at a->cd_start. */
static int write_cd(Archive *a)
{
    size_t cap = 256, len = 0;
    for (int i = 0; i < a->count; i++)
        cap += 46 + (size_t)a->entries[i].name_len + 28;
    uint8_t *b = calloc(1, cap + 98);
    if (!b)
        return -1;
    for (int i = 0; i < a->count; i++) {
        const Entry *e = &a->entries[i];
        uint8_t *c = b + len, x[28];
        int xl = 4;
        int big_u = e->usize >= 0xFFFFFFFFu, big_c = e->csize >= 0xFFFFFFFFu, big_o = e->header >= 0xFFFFFFFFu;
        if (big_u) { put64(x + xl, e->usize); xl += 8; }
        if (big_c) { put64(x + xl, e->csize); xl += 8; }
        if (big_o) { put64(x + xl, e->header); xl += 8; }
        int z64 = xl > 4;
        put16(x, 1);
        put16(x + 2, (uint16_t)(xl - 4));
        put32(c, SIG_CENTRAL);
        put16(c + 4, 45);
        put16(c + 6, z64 ? 45 : 20);
        put16(c + 8, e->flags);
        put16(c + 10, e->method);
        put16(c + 12, e->time);
        put16(c + 14, e->date);
        put32(c + 16, e->crc);
        put32(c + 20, big_c ? 0xFFFFFFFFu : (uint32_t)e->csize);
        put32(c + 24, big_u ? 0xFFFFFFFFu : (uint32_t)e->usize);
        put16(c + 28, (uint16_t)e->name_len);
        put16(c + 30, z64 ? (uint16_t)xl : 0);
        put32(c + 42, big_o ? 0xFFFFFFFFu : (uint32_t)e->header);
        memcpy(c + 46, e->name, (size_t)e->name_len);
        if (z64)
            memcpy(c + 46 + e->name_len, x, (size_t)xl);
        len += 46 + (size_t)e->name_len + (z64 ? (size_t)xl : 0);
    }
    uint64_t cd_size = len, cd_off = a->cd_start;
    if (a->count >= 0xFFFF || cd_size >= 0xFFFFFFFFu || cd_off >= 0xFFFFFFFFu) {
        uint8_t *z = b + len;
        put32(z, SIG_EOCD64);
        put64(z + 4, 44);
        put16(z + 12, 45);
        put16(z + 14, 45);
        put64(z + 24, (uint64_t)a->count);
        put64(z + 32, (uint64_t)a->count);
        put64(z + 40, cd_size);
        put64(z + 48, cd_off);
        put32(z + 56, SIG_LOC64);
        put64(z + 64, cd_off + cd_size);
        put32(z + 72, 1);
        len += 76;
    }
    uint8_t *e = b + len;
    uint16_t count16 = a->count >= 0xFFFF ? 0xFFFF : (uint16_t)a->count;
    put32(e, SIG_EOCD);
    put16(e + 8, count16);
    put16(e + 10, count16);
    put32(e + 12, cd_size >= 0xFFFFFFFFu ? 0xFFFFFFFFu : (uint32_t)cd_size);
    put32(e + 16, cd_off >= 0xFFFFFFFFu ? 0xFFFFFFFFu : (uint32_t)cd_off);
    len += 22;
    int r = wr(a, b, a->cd_start, len);
    free(b);
    if (r == 0)
        a->dirty = 0;
    return r;
}

/* Enumeration: the archive keeps the current entry; the short-info record is the caller's. */
EXPORT void *StartEntryEnumerator(Archive *a)
{
    if (!a)
        return NULL;
    a->current = 0;
    return calloc(1, sizeof(ShortInfo));
}

EXPORT int EnumeratorNextEntry(Archive *a)
{
    if (!a || a->current + 1 >= a->count)
        return -100;
    a->current++;
    return 0;
}

EXPORT void EnumeratorGetCurrentEntry(Archive *a, ShortInfo *info)
{
    if (!info)
        return;
    memset(info, 0, sizeof *info);
    if (!a || a->current >= a->count)
        return;
    const Entry *e = &a->entries[a->current];
    info->FileNameSize = e->name_len;
    info->Filename = e->name;
    info->Size = (int64_t)e->usize;
}

EXPORT void EnumeratorClose(ShortInfo *info) { free(info); }

/* Reading the current entry. */
EXPORT void *OpenEntryForRead(Archive *a)
{
    if (!a || a->current >= a->count)
        return NULL;
    const Entry *e = &a->entries[a->current];
    if ((e->method != 0 && e->method != 8) || (e->flags & 1))
        return NULL;
    REntry *r = calloc(1, sizeof *r);
    if (!r)
        return NULL;
    r->a = a;
    r->e = *e;
    if (data_start(a, e, &r->data, NULL, NULL) != 0)
        goto bad;
    if (e->method == 8) {
        r->in = malloc(IN_CHUNK);
        if (!r->in || inflateInit2(&r->z, -MAX_WBITS) != Z_OK)
            goto bad;
        r->zinit = 1;
    }
    return r;
bad:
    free(r->in);
    free(r);
    return NULL;
}

static int inflate_to(REntry *r, uint8_t *out, size_t n)
{
    size_t done = 0;
    while (done < n) {
        if (r->ended)
            return -1;
        if (r->z.avail_in == 0 && r->cpos < r->e.csize) {
            uint64_t left = r->e.csize - r->cpos;
            uInt chunk = left < IN_CHUNK ? (uInt)left : IN_CHUNK;
            if (rd(r->a, r->in, r->data + r->cpos, chunk) != 0)
                return -1;
            r->cpos += chunk;
            r->z.next_in = r->in;
            r->z.avail_in = chunk;
        }
        size_t want = n - done;
        r->z.next_out = out + done;
        r->z.avail_out = want > (1u << 30) ? (1u << 30) : (uInt)want;
        uInt before = r->z.avail_out;
        int z = inflate(&r->z, Z_NO_FLUSH);
        uInt got = before - r->z.avail_out;
        r->crc = (uint32_t)crc32(r->crc, out + done, got);
        done += got;
        r->pos += got;
        if (z == Z_STREAM_END)
            r->ended = 1;
        else if (z != Z_OK && !(z == Z_BUF_ERROR && got > 0))
            return -1;
        else if (got == 0 && r->z.avail_in == 0 && r->cpos >= r->e.csize)
            return -1;
    }
    return 0;
}

EXPORT int ReadEntry(REntry *r, uint8_t *dst, int64_t offset, int len)
{
    if (!r || offset < 0 || len < 0 || (len > 0 && !dst))
        return -1;
    if ((uint64_t)offset >= r->e.usize || len == 0)
        return 0;
    if ((uint64_t)len > r->e.usize - (uint64_t)offset)
        len = (int)(r->e.usize - (uint64_t)offset);
    if (r->e.method == 0) {
        if (rd(r->a, dst, r->data + (uint64_t)offset, (size_t)len) != 0)
            return -1;
        if ((uint64_t)offset == r->crc_pos) {
            r->crc = (uint32_t)crc32(r->crc, dst, (uInt)len);
            r->crc_pos += (uint64_t)len;
            r->pos = r->crc_pos;
        }
    } else {
        if ((uint64_t)offset < r->pos) {
            if (inflateReset(&r->z) != Z_OK)
                return -1;
            r->z.avail_in = 0;
            r->pos = r->cpos = 0;
            r->crc = 0;
            r->ended = 0;
        }
        uint8_t skip[64 * 1024];
        while (r->pos < (uint64_t)offset) {
            uint64_t left = (uint64_t)offset - r->pos;
            if (inflate_to(r, skip, left < sizeof skip ? (size_t)left : sizeof skip) != 0)
                return -1;
        }
        if (inflate_to(r, dst, (size_t)len) != 0)
            return -1;
    }
    if (r->pos == r->e.usize && r->crc != r->e.crc)
        return -1;
    return len;
}

EXPORT void CloseEntryForRead(Archive *a, REntry *r)
{
    (void)a;
    if (!r)
        return;
    if (r->zinit)
        inflateEnd(&r->z);
    free(r->in);
    free(r);
}

EXPORT void CloseR(Archive *a)
{
    if (a)
        free_archive(a);
}

/* Writing. */
static void dos_now(uint16_t *t, uint16_t *d)
{
    time_t now = time(NULL);
    struct tm tm = *localtime(&now);
    *t = (uint16_t)(tm.tm_hour << 11 | tm.tm_min << 5 | tm.tm_sec / 2);
    *d = (uint16_t)((tm.tm_year - 80) << 9 | (tm.tm_mon + 1) << 5 | tm.tm_mday);
}

/* The name as UTF-8 (the marshaller hands the ANSI code page on Windows). */
static char *utf8_name(const char *s, int *len, uint16_t *flags)
{
    int ascii = 1;
    for (const char *p = s; *p; p++)
        if (*p & 0x80)
            ascii = 0;
    char *out = NULL;
#ifdef _WIN32
    if (!ascii) {
        int wn = MultiByteToWideChar(CP_ACP, 0, s, -1, NULL, 0);
        wchar_t *w = wn > 0 ? malloc(sizeof(wchar_t) * (size_t)wn) : NULL;
        if (w && MultiByteToWideChar(CP_ACP, 0, s, -1, w, wn) > 0) {
            int un = WideCharToMultiByte(CP_UTF8, 0, w, -1, NULL, 0, NULL, NULL);
            out = un > 0 ? malloc((size_t)un) : NULL;
            if (out)
                WideCharToMultiByte(CP_UTF8, 0, w, -1, out, un, NULL, NULL);
        }
        free(w);
    }
#endif
    if (!out) {
        out = malloc(strlen(s) + 1);
        if (out)
            strcpy(out, s);
    }
    if (out) {
        *len = (int)strlen(out);
        if (!ascii)
            *flags |= 0x800;
    }
    return out;
}

EXPORT void *CreateEntryForWrite(Archive *a, const char *filename, int compression, compress_fn compress)
{
    if (!a || !a->write || a->open_w || !filename || compression < 0 || compression > 1)
        return NULL;
    if (compression == 1 && !compress)
        return NULL;
    uint16_t flags = 0;
    int name_len = 0;
    char *name = utf8_name(filename, &name_len, &flags);
    if (!name || name_len > 0xFFFF) {
        free(name);
        return NULL;
    }
    WEntry *w = calloc(1, sizeof *w);
    Entry *e = w ? add_entry(a) : NULL;
    if (!e) {
        free(w);
        free(name);
        return NULL;
    }
    e->name = name;
    e->name_len = name_len;
    e->flags = flags;
    e->method = compression == 1 ? 8 : 0;
    dos_now(&e->time, &e->date);
    e->header = a->cd_start;
    if (write_local(a, e) != 0) {
        free(name);
        a->count--;
        free(w);
        return NULL;
    }
    w->a = a;
    w->index = a->count - 1;
    w->compress = compress;
    w->data = w->wpos = e->header + 30 + (uint64_t)name_len + 20;
    a->open_w = w;
    a->dirty = 1;
    return w;
}

/* Reopens the current entry for appending; it must be the last one and written by this library. */
EXPORT void *OpenEntryForWrite(Archive *a, compress_fn compress)
{
    if (!a || !a->write || a->open_w || a->current >= a->count)
        return NULL;
    Entry *e = &a->entries[a->current];
    uint8_t x[4];
    int extra_len = 0;
    uint64_t data;
    if ((e->method != 0 && e->method != 8) || (e->method == 8 && !compress))
        return NULL;
    if (data_start(a, e, &data, x, &extra_len) != 0 || extra_len != 20 || get16(x) != 1 || get16(x + 2) != 16)
        return NULL;
    if (data + e->csize != a->cd_start)
        return NULL;
    uint64_t csize = e->csize;
    if (e->method == 8) {
        uint8_t end[2];
        if (csize < 2 || rd(a, end, data + csize - 2, 2) != 0 || end[0] != 0x03 || end[1] != 0x00)
            return NULL;
        csize -= 2;
    }
    WEntry *w = calloc(1, sizeof *w);
    if (!w)
        return NULL;
    w->a = a;
    w->index = a->current;
    w->compress = compress;
    w->data = data;
    w->wpos = data + csize;
    w->csize = csize;
    w->usize = e->usize;
    w->crc = e->crc;
    a->open_w = w;
    a->dirty = 1;
    return w;
}

EXPORT int WriteEntry(WEntry *w, const uint8_t *src, int64_t offset, int len)
{
    if (!w || len < 0 || (len > 0 && !src) || (uint64_t)offset != w->usize)
        return -1;
    if (len == 0)
        return 0;
    Archive *a = w->a;
    const void *out = src;
    int out_len = len;
    if (a->entries[w->index].method == 8) {
        out_len = -1;
        out = w->compress((void *)src, len, &out_len, 1);
        if (!out || out_len < 0)
            return -1;
    }
    if (wr(a, out, w->wpos, (size_t)out_len) != 0)
        return -1;
    w->crc = (uint32_t)crc32(w->crc, src, (uInt)len);
    w->usize += (uint64_t)len;
    w->csize += (uint64_t)out_len;
    w->wpos += (uint64_t)out_len;
    return len;
}

EXPORT void CloseEntryForWrite(Archive *a, WEntry *w)
{
    if (!w)
        return;
    if (!a)
        a = w->a;
    Entry *e = &a->entries[w->index];
    if (e->method == 8) {
        static const uint8_t final_block[2] = {0x03, 0x00};
        if (wr(a, final_block, w->wpos, 2) == 0) {
            w->wpos += 2;
            w->csize += 2;
        }
    }
    e->crc = w->crc;
    e->usize = w->usize;
    e->csize = w->csize;
    a->cd_start = w->data + w->csize;
    write_local(a, e);
    write_cd(a);
    if (a->open_w == w)
        a->open_w = NULL;
    free(w);
}

EXPORT void CloseW(Archive *a)
{
    if (!a)
        return;
    if (a->open_w)
        CloseEntryForWrite(a, a->open_w);
    if (a->dirty)
        write_cd(a);
    free_archive(a);
}

/*
 * Compresses (raw deflate, ending in a sync flush and no final block) or expands one block
 * into tempBuffer; outSize gets the length, or -1 when it does not fit or fails. Each call has
 * its own stream, so the caller may run several at once.
 */
EXPORT void *GetDeflatedBytes(void *buf, int size, void *tempBuffer, int tempBufferSize, int *outSize, int compress)
{
    z_stream z;
    int ok = 0;
    if (outSize)
        *outSize = -1;
    if (!outSize || size < 0 || tempBufferSize <= 0 || !tempBuffer || (size > 0 && !buf))
        return NULL;
    memset(&z, 0, sizeof z);
    z.next_in = buf;
    z.avail_in = (uInt)size;
    z.next_out = tempBuffer;
    z.avail_out = (uInt)tempBufferSize;
    if (compress) {
        if (deflateInit2(&z, Z_DEFAULT_COMPRESSION, Z_DEFLATED, -MAX_WBITS, 8, Z_DEFAULT_STRATEGY) != Z_OK)
            return NULL;
        ok = deflate(&z, Z_SYNC_FLUSH) == Z_OK && z.avail_in == 0 && z.avail_out > 0;
        deflateEnd(&z);
    } else {
        if (inflateInit2(&z, -MAX_WBITS) != Z_OK)
            return NULL;
        int r = inflate(&z, Z_SYNC_FLUSH);
        ok = (r == Z_OK || r == Z_STREAM_END) && z.avail_in == 0;
        inflateEnd(&z);
    }
    if (!ok)
        return NULL;
    *outSize = (int)z.total_out;
    return tempBuffer;
}
