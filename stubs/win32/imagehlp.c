/*
 * Stand-in for Imagehlp.dll (Linux/Mono): ImageRemoveCertificate, as the Vista patcher (010)
 * calls it before rewriting a DLL's version resource. Real work: the certificate at the given
 * index is taken out of the PE file's certificate table (the security data directory), the file
 * is shortened when the table was at its end, and the PE checksum is recomputed when it was
 * set. The handle is the open file; under Mono a file handle is the file descriptor.
 */
#include <sys/stat.h>
#include <unistd.h>
#include "pe.h"

static void put32(unsigned char *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

static uint32_t checksum(const struct pe *pe, size_t size, uint32_t field)
{
    uint64_t sum = 0;
    size_t i;
    for (i = 0; i < size; i += 2) {
        if (i == field || i == field + 2) continue;
        sum += pe->data[i] | (i + 1 < size ? pe->data[i + 1] << 8 : 0);
        sum = (sum & 0xffff) + (sum >> 16);
    }
    sum = (sum & 0xffff) + (sum >> 16);
    return (uint32_t)(sum + size);
}

int ImageRemoveCertificate(void *handle, uint32_t index)
{
    int fd = (int)(intptr_t)handle;
    struct stat st;
    struct pe pe;
    unsigned char *data;
    uint32_t table, size, at, i, entry_len = 0, newsize;
    size_t filesize;
    int ok = 0;
    if (fstat(fd, &st) != 0 || st.st_size <= 0) return 0;
    data = malloc(st.st_size);
    if (!data || pread(fd, data, st.st_size, 0) != st.st_size || pe_load(&pe, data, st.st_size) != 0) { free(data); return 0; }
    if (pe.ndirs < 5 || (table = pe_u32(&pe, pe.dirs + 32)) == 0 || (size = pe_u32(&pe, pe.dirs + 36)) == 0
        || table + (size_t)size > pe.size) goto out;
    /* WIN_CERTIFICATE entries: dwLength, wRevision, wCertificateType, data; each 8-byte aligned */
    for (at = table, i = 0; at + 8 <= table + size; at += (entry_len + 7) & ~7u, i++) {
        entry_len = pe_u32(&pe, at);
        if (entry_len < 8) goto out;
        if (i == index) break;
    }
    if (at + 8 > table + size) goto out;
    entry_len = (entry_len + 7) & ~7u;
    if (at + entry_len > table + size) entry_len = table + size - at;
    memmove(data + at, data + at + entry_len, table + size - at - entry_len);
    newsize = size - entry_len;
    memset(data + table + newsize, 0, entry_len);
    put32(data + pe.dirs + 32, newsize ? table : 0);
    put32(data + pe.dirs + 36, newsize);
    filesize = pe.size;
    if (table + (size_t)size == pe.size) filesize = table + newsize;
    if (pe_u32(&pe, pe.opt + 64)) put32(data + pe.opt + 64, checksum(&pe, filesize, pe.opt + 64));
    if (pwrite(fd, data, filesize, 0) != (ssize_t)filesize || ftruncate(fd, filesize) != 0) goto out;
    ok = 1;
out:
    free(data);
    return ok;
}
