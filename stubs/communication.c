/*
 * Stand-in for SelmeZa.Communication.dll, the native library whose EncryptData
 * SelmeZa.Infrastructure/src/Services/EncryptionService.cs (and the installer's copy in
 * SelmeZa.Installer) calls to seal the SHA-256 of each telemetry/feedback event. Written from those callers.
 *
 * EncryptData(message, length, output, outputSize, keyXml) encrypts message with RSA,
 * PKCS#1 v1.5 padding, under the public key in keyXml (.NET's RSA XML form:
 * <RSAKeyValue><Modulus>base64</Modulus><Exponent>base64</Exponent>...</RSAKeyValue>), or,
 * when keyXml is NULL or empty, under this stand-in's own key. It returns the bytes written
 * (the modulus length: 256 for the 2048-bit own key) or an error code below zero.
 *
 * The own key is stubs/communication_key.xml: the full key pair in the same XML form, so the
 * server stand-in can decrypt with it (RSA.FromXmlString, RSAEncryptionPadding.Pkcs1).
 * build.sh puts only its Modulus and Exponent into this library (communication_key.h).
 *
 * Linux: OpenSSL. Windows: bcrypt.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "communication_key.h"

#ifdef _WIN32
#include <windows.h>
#include <bcrypt.h>
#define EXPORT __declspec(dllexport)
#else
#include <openssl/bn.h>
#include <openssl/core_names.h>
#include <openssl/evp.h>
#include <openssl/param_build.h>
#include <openssl/rsa.h>
#define EXPORT __attribute__((visibility("default")))
#endif

enum {
    ERR_ARGS = -1,      /* no message, or no output buffer */
    ERR_KEY = -2,       /* the key XML holds no usable Modulus/Exponent */
    ERR_TOO_SMALL = -3, /* output buffer shorter than the modulus, or message too long */
    ERR_ENCRYPT = -4    /* the crypto library failed */
};

static int b64val(char c)
{
    if (c >= 'A' && c <= 'Z') return c - 'A';
    if (c >= 'a' && c <= 'z') return c - 'a' + 26;
    if (c >= '0' && c <= '9') return c - '0' + 52;
    if (c == '+') return 62;
    if (c == '/') return 63;
    return -1;
}

/* Decodes the base64 text between <tag> and </tag>; returns the byte count or -1. */
static int xml_b64(const char *xml, const char *tag, uint8_t *out, int cap)
{
    char open[32], close[32];
    snprintf(open, sizeof open, "<%s>", tag);
    snprintf(close, sizeof close, "</%s>", tag);
    const char *p = strstr(xml, open), *end;
    if (!p)
        return -1;
    p += strlen(open);
    end = strstr(p, close);
    if (!end)
        return -1;
    int n = 0, bits = 0;
    uint32_t acc = 0;
    for (; p < end; p++) {
        int v = b64val(*p);
        if (v < 0)
            continue;
        acc = acc << 6 | (uint32_t)v;
        bits += 6;
        if (bits >= 8) {
            bits -= 8;
            if (n >= cap)
                return -1;
            out[n++] = (uint8_t)(acc >> bits);
        }
    }
    while (n > 1 && out[0] == 0) {
        memmove(out, out + 1, (size_t)--n);
    }
    return n > 0 ? n : -1;
}

static int encrypt(const uint8_t *n, int nlen, const uint8_t *e, int elen,
                   const uint8_t *msg, int msglen, uint8_t *out, int outsize)
{
#ifdef _WIN32
    BCRYPT_ALG_HANDLE alg = NULL;
    BCRYPT_KEY_HANDLE key = NULL;
    ULONG written = 0;
    int result = ERR_ENCRYPT;
    ULONG bloblen = sizeof(BCRYPT_RSAKEY_BLOB) + (ULONG)elen + (ULONG)nlen;
    uint8_t *blob = calloc(1, bloblen);
    if (!blob)
        return ERR_ENCRYPT;
    BCRYPT_RSAKEY_BLOB *h = (BCRYPT_RSAKEY_BLOB *)blob;
    h->Magic = BCRYPT_RSAPUBLIC_MAGIC;
    h->BitLength = (ULONG)nlen * 8;
    h->cbPublicExp = (ULONG)elen;
    h->cbModulus = (ULONG)nlen;
    memcpy(blob + sizeof *h, e, (size_t)elen);
    memcpy(blob + sizeof *h + elen, n, (size_t)nlen);
    if (BCRYPT_SUCCESS(BCryptOpenAlgorithmProvider(&alg, BCRYPT_RSA_ALGORITHM, NULL, 0)) &&
        BCRYPT_SUCCESS(BCryptImportKeyPair(alg, NULL, BCRYPT_RSAPUBLIC_BLOB, &key, blob, bloblen, 0)) &&
        BCRYPT_SUCCESS(BCryptEncrypt(key, (PUCHAR)msg, (ULONG)msglen, NULL, NULL, 0, out, (ULONG)outsize, &written, BCRYPT_PAD_PKCS1)))
        result = (int)written;
    if (key)
        BCryptDestroyKey(key);
    if (alg)
        BCryptCloseAlgorithmProvider(alg, 0);
    free(blob);
    return result;
#else
    int result = ERR_ENCRYPT;
    BIGNUM *bn_n = BN_bin2bn(n, nlen, NULL), *bn_e = BN_bin2bn(e, elen, NULL);
    OSSL_PARAM_BLD *bld = OSSL_PARAM_BLD_new();
    OSSL_PARAM *params = NULL;
    EVP_PKEY_CTX *ctx = NULL, *ectx = NULL;
    EVP_PKEY *pkey = NULL;
    size_t len = (size_t)outsize;
    if (bn_n && bn_e && bld &&
        OSSL_PARAM_BLD_push_BN(bld, OSSL_PKEY_PARAM_RSA_N, bn_n) &&
        OSSL_PARAM_BLD_push_BN(bld, OSSL_PKEY_PARAM_RSA_E, bn_e) &&
        (params = OSSL_PARAM_BLD_to_param(bld)) &&
        (ctx = EVP_PKEY_CTX_new_from_name(NULL, "RSA", NULL)) &&
        EVP_PKEY_fromdata_init(ctx) > 0 &&
        EVP_PKEY_fromdata(ctx, &pkey, EVP_PKEY_PUBLIC_KEY, params) > 0 &&
        (ectx = EVP_PKEY_CTX_new_from_pkey(NULL, pkey, NULL)) &&
        EVP_PKEY_encrypt_init(ectx) > 0 &&
        EVP_PKEY_CTX_set_rsa_padding(ectx, RSA_PKCS1_PADDING) > 0 &&
        EVP_PKEY_encrypt(ectx, out, &len, msg, (size_t)msglen) > 0)
        result = (int)len;
    EVP_PKEY_CTX_free(ectx);
    EVP_PKEY_free(pkey);
    EVP_PKEY_CTX_free(ctx);
    OSSL_PARAM_free(params);
    OSSL_PARAM_BLD_free(bld);
    BN_free(bn_n);
    BN_free(bn_e);
    return result;
#endif
}

EXPORT int EncryptData(const uint8_t *message, int messageLength, uint8_t *output, int outputSize, const char *customKeyXml)
{
    uint8_t n[1024], e[16];
    if (!message || messageLength <= 0 || !output || outputSize <= 0)
        return ERR_ARGS;
    const char *xml = customKeyXml && *customKeyXml ? customKeyXml : STUB_OWN_KEY_XML;
    int nlen = xml_b64(xml, "Modulus", n, (int)sizeof n);
    int elen = xml_b64(xml, "Exponent", e, (int)sizeof e);
    if (nlen < 64 || elen <= 0)
        return ERR_KEY;
    if (outputSize < nlen || messageLength > nlen - 11)
        return ERR_TOO_SMALL;
    return encrypt(n, nlen, e, elen, message, messageLength, output, outputSize);
}
