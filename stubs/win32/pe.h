/*
 * Reading a Windows PE file (DLL/EXE) for the win32 stand-ins: headers, sections and the
 * resource directory. Shared by version.c, kernel32.c and imagehlp.c.
 */
#ifndef PE_H
#define PE_H
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

struct pe {
    unsigned char *data;   /* whole file */
    size_t size;
    uint32_t opt;          /* file offset of the optional header */
    uint32_t dirs;         /* file offset of the data directories */
    uint32_t ndirs;
    uint32_t sections;     /* file offset of the section table */
    uint16_t nsections;
};

static inline uint16_t pe_u16(const struct pe *pe, size_t off) { return off + 2 <= pe->size ? (uint16_t)(pe->data[off] | pe->data[off + 1] << 8) : 0; }
static inline uint32_t pe_u32(const struct pe *pe, size_t off) { return off + 4 <= pe->size ? (uint32_t)pe_u16(pe, off) | (uint32_t)pe_u16(pe, off + 2) << 16 : 0; }

/* Reads the file and checks its headers; 0 on success. */
static inline int pe_load(struct pe *pe, unsigned char *data, size_t size)
{
    uint32_t nt;
    uint16_t magic, optsize;
    memset(pe, 0, sizeof *pe);
    pe->data = data;
    pe->size = size;
    if (size < 0x40 || data[0] != 'M' || data[1] != 'Z') return -1;
    nt = pe_u32(pe, 0x3c);
    if (nt + 24 > size || memcmp(data + nt, "PE\0\0", 4) != 0) return -1;
    pe->nsections = pe_u16(pe, nt + 6);
    optsize = pe_u16(pe, nt + 20);
    pe->opt = nt + 24;
    magic = pe_u16(pe, pe->opt);
    if (magic == 0x10b) { pe->ndirs = pe_u32(pe, pe->opt + 92); pe->dirs = pe->opt + 96; }
    else if (magic == 0x20b) { pe->ndirs = pe_u32(pe, pe->opt + 108); pe->dirs = pe->opt + 112; }
    else return -1;
    pe->sections = pe->opt + optsize;
    if (pe->sections + 40u * pe->nsections > size) return -1;
    return 0;
}

static inline int pe_read_file(const char *path, struct pe *pe)
{
    FILE *f = fopen(path, "rb");
    unsigned char *data;
    long size;
    if (!f) return -1;
    if (fseek(f, 0, SEEK_END) != 0 || (size = ftell(f)) <= 0 || fseek(f, 0, SEEK_SET) != 0) { fclose(f); return -1; }
    data = malloc(size);
    if (!data || fread(data, 1, size, f) != (size_t)size) { free(data); fclose(f); return -1; }
    fclose(f);
    if (pe_load(pe, data, size) != 0) { free(data); return -1; }
    return 0;
}

static inline uint32_t pe_rva_to_offset(const struct pe *pe, uint32_t rva)
{
    uint16_t i;
    for (i = 0; i < pe->nsections; i++) {
        uint32_t s = pe->sections + 40u * i;
        uint32_t vsize = pe_u32(pe, s + 8), va = pe_u32(pe, s + 12), rawsize = pe_u32(pe, s + 16), raw = pe_u32(pe, s + 20);
        uint32_t span = vsize > rawsize ? vsize : rawsize;
        if (rva >= va && rva < va + span) return rva - va + raw;
    }
    return 0;
}

/* The entry of a resource directory level matching id (any entry if id < 0); returns its
 * OffsetToData field, or 0 when none matches. */
static inline uint32_t pe_res_entry(const struct pe *pe, uint32_t base, uint32_t dir, long id, uint32_t *found)
{
    uint32_t n = (uint32_t)pe_u16(pe, base + dir + 12) + pe_u16(pe, base + dir + 14), i;
    for (i = 0; i < n; i++) {
        uint32_t e = base + dir + 16 + 8 * i, name = pe_u32(pe, e);
        if (id < 0 || (!(name & 0x80000000u) && name == (uint32_t)id)) {
            if (found) *found = name;
            return pe_u32(pe, e + 4);
        }
    }
    return 0;
}

/* Finds a resource by type, id and language (id/lang < 0: the first one); gives the file
 * offset and size of its data. 0 on success. */
static inline int pe_find_resource(const struct pe *pe, long type, long id, long lang, uint32_t *offset, uint32_t *size, uint32_t *found_lang)
{
    uint32_t base, e, entry;
    if (pe->ndirs < 3 || pe_u32(pe, pe->dirs + 16) == 0) return -1;
    base = pe_rva_to_offset(pe, pe_u32(pe, pe->dirs + 16));
    if (!base) return -1;
    if (!(e = pe_res_entry(pe, base, 0, type, NULL)) || !(e & 0x80000000u)) return -1;
    if (!(e = pe_res_entry(pe, base, e & 0x7fffffffu, id, NULL)) || !(e & 0x80000000u)) return -1;
    if (!(e = pe_res_entry(pe, base, e & 0x7fffffffu, lang, found_lang)) || (e & 0x80000000u)) return -1;
    entry = base + e;
    *offset = pe_rva_to_offset(pe, pe_u32(pe, entry));
    *size = pe_u32(pe, entry + 4);
    if (!*offset || *offset + (size_t)*size > pe->size) return -1;
    return 0;
}
#endif
