/*
 * Stand-in for mscoree.dll (the .NET strong-name API) on Linux/Mono, the calls the new-project
 * wizard makes to write the public key token of the project's key into the loader manifest.
 * Real work: StrongNameTokenFromPublicKey computes the token as .NET defines it (the last 8 bytes
 * of the SHA-1 hash of the public key blob, in reverse order) into a buffer that
 * StrongNameFreeBuffer frees.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ROL(x, n) (((x) << (n)) | ((x) >> (32 - (n))))

static void sha1(const unsigned char *data, size_t len, unsigned char out[20])
{
    uint32_t h[5] = { 0x67452301u, 0xEFCDAB89u, 0x98BADCFEu, 0x10325476u, 0xC3D2E1F0u };
    size_t total = ((len + 8) / 64 + 1) * 64, i, off;
    unsigned char *msg = calloc(1, total);
    uint64_t bits = (uint64_t)len * 8;
    memcpy(msg, data, len);
    msg[len] = 0x80;
    for (i = 0; i < 8; i++) msg[total - 1 - i] = (unsigned char)(bits >> (8 * i));
    for (off = 0; off < total; off += 64) {
        uint32_t w[80], a, b, c, d, e, f, k, t;
        for (i = 0; i < 16; i++)
            w[i] = (uint32_t)msg[off + 4 * i] << 24 | (uint32_t)msg[off + 4 * i + 1] << 16 | (uint32_t)msg[off + 4 * i + 2] << 8 | msg[off + 4 * i + 3];
        for (i = 16; i < 80; i++) w[i] = ROL(w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16], 1);
        a = h[0]; b = h[1]; c = h[2]; d = h[3]; e = h[4];
        for (i = 0; i < 80; i++) {
            if (i < 20) { f = (b & c) | (~b & d); k = 0x5A827999u; }
            else if (i < 40) { f = b ^ c ^ d; k = 0x6ED9EBA1u; }
            else if (i < 60) { f = (b & c) | (b & d) | (c & d); k = 0x8F1BBCDCu; }
            else { f = b ^ c ^ d; k = 0xCA62C1D6u; }
            t = ROL(a, 5) + f + e + k + w[i];
            e = d; d = c; c = ROL(b, 30); b = a; a = t;
        }
        h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e;
    }
    free(msg);
    for (i = 0; i < 20; i++) out[i] = (unsigned char)(h[i / 4] >> (24 - 8 * (i % 4)));
}

int StrongNameTokenFromPublicKey(const unsigned char *key, int key_size, unsigned char **token, int *token_size)
{
    unsigned char hash[20];
    int i;
    if (!key || key_size <= 0 || !token || !token_size) return 0;
    sha1(key, (size_t)key_size, hash);
    *token = malloc(8);
    if (!*token) return 0;
    for (i = 0; i < 8; i++) (*token)[i] = hash[19 - i];
    *token_size = 8;
    return 1;
}

int StrongNameFreeBuffer(void *buffer)
{
    free(buffer);
    return 1;
}
