/*
 * Stand-in for version.dll (Linux/Mono): GetFileVersionInfoSize, GetFileVersionInfo and
 * VerQueryValue, as the Vista patcher (010) calls them. Real work: the RT_VERSION resource
 * (VS_VERSIONINFO) is read from the PE file's resource directory and its tree is walked.
 * The block handed out is the resource exactly as stored (same size), so that it can be
 * written back in place by the kernel32 stand-in's UpdateResource.
 * Names: GetFileVersionInfo(Size) take a UTF-8 path; VerQueryValue takes a UTF-16 sub-block.
 */
#include <ctype.h>
#include "pe.h"

#define RT_VERSION 16

static int find_version(const char *path, unsigned char **block, uint32_t *size)
{
    struct pe pe;
    uint32_t off;
    if (!path || pe_read_file(path, &pe) != 0) return -1;
    if (pe_find_resource(&pe, RT_VERSION, 1, -1, &off, size, NULL) != 0 &&
        pe_find_resource(&pe, RT_VERSION, -1, -1, &off, size, NULL) != 0) {
        free(pe.data);
        return -1;
    }
    if (block) {
        *block = malloc(*size);
        memcpy(*block, pe.data + off, *size);
    }
    free(pe.data);
    return 0;
}

uint32_t GetFileVersionInfoSize(const char *path, uint32_t *handle)
{
    uint32_t size = 0;
    if (handle) *handle = 0;
    if (find_version(path, NULL, &size) != 0) return 0;
    return size;
}

int GetFileVersionInfo(const char *path, uint32_t handle, uint32_t len, void *data)
{
    unsigned char *block;
    uint32_t size;
    (void)handle;
    if (!data || find_version(path, &block, &size) != 0) return 0;
    memcpy(data, block, size < len ? size : len);
    free(block);
    return 1;
}

static uint16_t u16(const unsigned char *p) { return (uint16_t)(p[0] | p[1] << 8); }

/* A node of the VS_VERSIONINFO tree at `node` (offset from the block start):
 * wLength, wValueLength, wType, szKey (UTF-16), padding, Value, padding, Children. */
static uint32_t key_end(const unsigned char *b, uint32_t node)
{
    uint32_t p = node + 6;
    while (u16(b + p)) p += 2;
    return (p + 2 + 3) & ~3u;   /* the value starts on a 32-bit boundary */
}

static uint32_t value_bytes(const unsigned char *b, uint32_t node)
{
    return u16(b + node + 4) == 1 ? 2u * u16(b + node + 2) : u16(b + node + 2);
}

static int key_equals(const unsigned char *b, uint32_t node, const uint16_t *name, size_t n)
{
    size_t i;
    for (i = 0; i < n; i++) {
        uint16_t c = u16(b + node + 6 + 2 * i);
        if (c == 0 || c >= 128 || name[i] >= 128 || tolower(c) != tolower(name[i])) return 0;
    }
    return u16(b + node + 6 + 2 * n) == 0;
}

int VerQueryValue(const void *block, const uint16_t *sub_block, void **buffer, uint32_t *len)
{
    const unsigned char *b = block;
    uint32_t node = 0;
    const uint16_t *p = sub_block;
    if (!b || !sub_block) return 0;
    while (*p) {
        const uint16_t *name;
        uint32_t end, child;
        size_t n;
        while (*p == '\\') p++;
        if (!*p) break;
        name = p;
        while (*p && *p != '\\') p++;
        n = (size_t)(p - name);
        end = node + u16(b + node);
        child = (key_end(b, node) + value_bytes(b, node) + 3) & ~3u;
        while (child + 6 < end && u16(b + child) != 0) {
            if (key_equals(b, child, name, n)) break;
            child = (child + u16(b + child) + 3) & ~3u;
        }
        if (child + 6 >= end || u16(b + child) == 0) return 0;
        node = child;
    }
    if (buffer) *buffer = (void *)(b + key_end(b, node));
    if (len) *len = u16(b + node + 2);
    return 1;
}
