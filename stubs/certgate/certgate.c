/*
 * Stand-in for certgate.dll, the native middleware of the Certgate microSD smart card (wrapped by
 * TALVORIX.Certgate, 002_Certgatenet). Built by gcc into libcertgate.so, the name Mono loads for "certgate.dll".
 *
 * A plain card (card ID 0) kept in a file: the path comes from the environment variable CERTGATE_CARD_FILE,
 * else $HOME/.certgate-card, else /tmp/certgate-card. A missing file is a new card: random 4-byte serial,
 * user PIN "123456", admin PIN "12345678", 3 tries each.
 * Objects are keyed by their 32-bit tag (class in the high nibble, slot in the low byte):
 *   CHV (class 0): tag 0x01 user PIN, 0xFF admin PIN; Verify counts tries down, Write sets a new PIN
 *     (user PIN: user or admin verified, which also unblocks it; admin PIN: admin verified).
 *   card (class 2): 0x20000002 the serial, read only.
 *   application, certificate, slot name (classes 3, 4, 5): data up to 4096 bytes; writing and deleting need the admin PIN.
 *   private key (class 7): Create generates an RSA key pair (key length in bytes) and needs the admin PIN; the private
 *     key never leaves the card; Decrypt is the raw private-key operation, Sign the PKCS#1 v1.5 signature of the input,
 *     both need the user PIN.
 *   public key (class 6, same slot): Read gives the modulus followed by the public exponent; Encrypt is the raw
 *     public-key operation.
 * Verified PINs last until Close. Return codes are those of CertgateResult (Certgate.cs).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>
#include <openssl/rsa.h>
#include <openssl/bn.h>
#include <openssl/rand.h>

#define CG_OK 0
#define CG_CARD_LOCKED 16
#define CG_PERMANENTLY_LOCKED 19
#define CG_NOT_AVAILABLE 20
#define CG_NULLPOINTER 21
#define CG_INVALID_PARAMETER 22
#define CG_INVALID_STATE 23
#define CG_CARD_ACCESS_ERROR 24
#define CG_CHV_REQUIRED 50
#define CG_INVALID_ID 51
#define CG_BUFFERSIZE 52
#define CG_CHV_INVALID 53
#define CG_MEMORY_ERROR 56
#define CG_TIMEOUT 57
#define CG_CARD_INTERNAL_ERROR 60
#define CG_FILTER_CRITERIA 61

#define TAG_CHV_USER 0x00000001u
#define TAG_CHV_ADMIN 0x000000FFu
#define TAG_SERIAL 0x20000002u
#define CLASS(t) ((t) & 0xF0000000u)
#define CLASS_PUBLIC 0x60000000u
#define CLASS_PRIVATE 0x70000000u
#define MAXOBJ 64
#define MAXDATA 4096
#define MAXTRIES 3

typedef struct { uint32_t dwVersion; char *szRelease; char *szText; void *reserved; } CGVER;
typedef struct { uint32_t tag; uint32_t len; unsigned char data[MAXDATA]; } CGOBJ;

static struct {
	unsigned char serial[4];
	char pin[2][9];			/* 0 user, 1 admin */
	unsigned char tries[2];
	uint32_t count;
	CGOBJ obj[MAXOBJ];
} g_card;
static int g_open;
static int g_verified[2];

static const char *card_path(void)
{
	static char s[4096];
	const char *p = getenv("CERTGATE_CARD_FILE");
	if (p && *p) return p;
	p = getenv("HOME");
	snprintf(s, sizeof s, "%s/%s", p ? p : "/tmp", p ? ".certgate-card" : "certgate-card");
	return s;
}

static int card_save(void)
{
	FILE *f = fopen(card_path(), "wb");
	uint32_t i;
	int ok;
	if (!f) return CG_CARD_ACCESS_ERROR;
	ok = fwrite(&g_card, sizeof g_card - sizeof g_card.obj, 1, f) == 1;
	for (i = 0; ok && i < g_card.count; i++)
		ok = fwrite(&g_card.obj[i], 8 + g_card.obj[i].len, 1, f) == 1;
	return (fclose(f) == 0 && ok) ? CG_OK : CG_CARD_ACCESS_ERROR;
}

static int card_load(void)
{
	FILE *f = fopen(card_path(), "rb");
	uint32_t i;
	int ok;
	memset(&g_card, 0, sizeof g_card);
	if (!f) {
		RAND_bytes(g_card.serial, sizeof g_card.serial);
		strcpy(g_card.pin[0], "123456");
		strcpy(g_card.pin[1], "12345678");
		g_card.tries[0] = g_card.tries[1] = MAXTRIES;
		return card_save();
	}
	ok = fread(&g_card, sizeof g_card - sizeof g_card.obj, 1, f) == 1 && g_card.count <= MAXOBJ;
	for (i = 0; ok && i < g_card.count; i++)
		ok = fread(&g_card.obj[i], 8, 1, f) == 1 && g_card.obj[i].len <= MAXDATA
			&& fread(g_card.obj[i].data, 1, g_card.obj[i].len, f) == g_card.obj[i].len;
	fclose(f);
	return ok ? CG_OK : CG_CARD_ACCESS_ERROR;
}

static CGOBJ *find_obj(uint32_t tag)
{
	uint32_t i;
	for (i = 0; i < g_card.count; i++)
		if (g_card.obj[i].tag == tag) return &g_card.obj[i];
	return NULL;
}

static int put_obj(uint32_t tag, const unsigned char *data, uint32_t len)
{
	CGOBJ *o = find_obj(tag);
	if (len > MAXDATA) return CG_BUFFERSIZE;
	if (!o) {
		if (g_card.count == MAXOBJ) return CG_MEMORY_ERROR;
		o = &g_card.obj[g_card.count++];
		o->tag = tag;
	}
	memcpy(o->data, data, len);
	o->len = len;
	return CG_OK;
}

static void drop_obj(uint32_t tag)
{
	CGOBJ *o = find_obj(tag);
	if (o) *o = g_card.obj[--g_card.count];
}

static int is_data(uint32_t tag)
{
	return CLASS(tag) >= 0x30000000u && CLASS(tag) <= 0x50000000u;
}

int certgate_GetLibraryVersion(CGVER *v)
{
	if (!v) return CG_NULLPOINTER;
	v->dwVersion = 0x00010000;
	v->szRelease = strdup("1.0.0 stand-in");	/* Mono frees the strings it gets back */
	v->szText = strdup("Certgate stand-in card kept in a file");
	v->reserved = NULL;
	return CG_OK;
}

int certgate_GetReturncodeText(int rc, unsigned char *buf, uint32_t *len)
{
	static const struct { int rc; const char *text; } texts[] = {
		{ 0, "OK" }, { 16, "Card locked" }, { 17, "Not a Certgate card" }, { 18, "Card version not supported" },
		{ 19, "Card permanently locked" }, { 20, "Object not available" }, { 21, "Null pointer" },
		{ 22, "Invalid parameter" }, { 23, "Invalid state" }, { 24, "Card access error" },
		{ 25, "No readers found" }, { 28, "No Certgate cards" }, { 48, "Card not personalized" },
		{ 49, "Card removed" }, { 50, "PIN verification required" }, { 51, "Invalid ID" },
		{ 52, "Buffer too small" }, { 53, "Invalid PIN" }, { 55, "General smart card error" },
		{ 56, "Memory error" }, { 57, "Timeout" }, { 60, "Card internal error" }, { 61, "Invalid filter criteria" },
		{ 100, "Card exclusively locked" } };
	const char *s = (rc >= 1 && rc <= 15) ? "Wrong PIN, attempts left" : "Unknown return code";
	size_t i;
	if (!buf || !len) return CG_NULLPOINTER;
	for (i = 0; i < sizeof texts / sizeof texts[0]; i++)
		if (texts[i].rc == rc) s = texts[i].text;
	if (strlen(s) > *len) return CG_BUFFERSIZE;
	*len = (uint32_t)strlen(s);
	memcpy(buf, s, *len);
	return CG_OK;
}

int certgate_EnumerateCards(uint32_t *ids, uint32_t *n)
{
	if (!ids || !n) return CG_NULLPOINTER;
	if (*n < 1) return CG_BUFFERSIZE;
	ids[0] = 0;
	*n = 1;
	return CG_OK;
}

int certgate_Open(uint32_t id)
{
	int rc;
	if (id != 0) return CG_INVALID_ID;
	if (g_open) return CG_OK;	/* one session per process, ended by Close */
	rc = card_load();
	g_open = rc == CG_OK;
	g_verified[0] = g_verified[1] = 0;
	return rc;
}

int certgate_Close(void)
{
	if (!g_open) return CG_INVALID_STATE;
	g_open = g_verified[0] = g_verified[1] = 0;
	return CG_OK;
}

int certgate_Find(uint32_t tag, uint32_t filter, uint32_t *buf, uint32_t *n)
{
	uint32_t i, k = 0;
	if (!buf || !n) return CG_NULLPOINTER;
	if (!g_open) return CG_INVALID_STATE;
	if (filter != 0) return CG_FILTER_CRITERIA;
	for (i = 0; i < g_card.count; i++) {
		if (CLASS(g_card.obj[i].tag) != CLASS(tag)) continue;
		if (k == *n) return CG_BUFFERSIZE;
		buf[k++] = g_card.obj[i].tag;
	}
	*n = k;
	return k ? CG_OK : CG_NOT_AVAILABLE;
}

int certgate_Create(uint32_t *obj, uint32_t keyLen)
{
	RSA *rsa;
	BIGNUM *e;
	const BIGNUM *n, *pe;
	unsigned char der[MAXDATA], pub[MAXDATA], *p = der;
	int len, rc;
	if (!obj) return CG_NULLPOINTER;
	if (!g_open) return CG_INVALID_STATE;
	if (CLASS(*obj) != CLASS_PRIVATE) return CG_INVALID_ID;
	if (keyLen < 64 || keyLen > 256) return CG_INVALID_PARAMETER;
	if (!g_verified[1]) return CG_CHV_REQUIRED;
	rsa = RSA_new();
	e = BN_new();
	BN_set_word(e, RSA_F4);
	rc = RSA_generate_key_ex(rsa, (int)keyLen * 8, e, NULL) == 1 ? CG_OK : CG_CARD_INTERNAL_ERROR;
	if (rc == CG_OK) {
		RSA_get0_key(rsa, &n, &pe, NULL);
		BN_bn2binpad(n, pub, (int)keyLen);
		len = BN_bn2bin(pe, pub + keyLen);
		rc = put_obj((*obj & 0x0FFFFFFFu) | CLASS_PUBLIC, pub, keyLen + (uint32_t)len);
	}
	if (rc == CG_OK && i2d_RSAPrivateKey(rsa, NULL) <= MAXDATA)
		rc = put_obj(*obj, der, (uint32_t)i2d_RSAPrivateKey(rsa, &p));
	BN_free(e);
	RSA_free(rsa);
	return rc == CG_OK ? card_save() : rc;
}

int certgate_Write(uint32_t tag, const unsigned char *data, uint32_t *n)
{
	int who = tag == TAG_CHV_USER ? 0 : 1, rc;
	if (!data || !n) return CG_NULLPOINTER;
	if (!g_open) return CG_INVALID_STATE;
	if (tag == TAG_CHV_USER || tag == TAG_CHV_ADMIN) {
		if (!g_verified[1] && !(who == 0 && g_verified[0])) return CG_CHV_REQUIRED;
		if (*n < 4 || *n > 8) return CG_CHV_INVALID;
		memcpy(g_card.pin[who], data, *n);
		g_card.pin[who][*n] = 0;
		g_card.tries[who] = MAXTRIES;
		return card_save();
	}
	if (!is_data(tag)) return CG_INVALID_ID;
	if (!g_verified[1]) return CG_CHV_REQUIRED;
	rc = put_obj(tag, data, *n);
	return rc == CG_OK ? card_save() : rc;
}

int certgate_Read(uint32_t tag, unsigned char *buf, uint32_t *n)
{
	const CGOBJ *o;
	if (!buf || !n) return CG_NULLPOINTER;
	if (!g_open) return CG_INVALID_STATE;
	if (tag == TAG_SERIAL) {
		if (*n < sizeof g_card.serial) return CG_BUFFERSIZE;
		memcpy(buf, g_card.serial, sizeof g_card.serial);
		*n = sizeof g_card.serial;
		return CG_OK;
	}
	if (!is_data(tag) && CLASS(tag) != CLASS_PUBLIC) return CG_INVALID_ID;
	o = find_obj(tag);
	if (!o) return CG_NOT_AVAILABLE;
	if (o->len > *n) {
		*n = o->len;
		return CG_BUFFERSIZE;
	}
	memcpy(buf, o->data, o->len);
	*n = o->len;
	return CG_OK;
}

int certgate_Delete(uint32_t tag, unsigned char *extra)
{
	if (!g_open) return CG_INVALID_STATE;
	if (!is_data(tag) && CLASS(tag) != CLASS_PRIVATE && CLASS(tag) != CLASS_PUBLIC) return CG_INVALID_ID;
	if (!g_verified[1]) return CG_CHV_REQUIRED;
	if (!find_obj(tag)) return CG_NOT_AVAILABLE;
	drop_obj(tag);
	if (CLASS(tag) == CLASS_PRIVATE) drop_obj((tag & 0x0FFFFFFFu) | CLASS_PUBLIC);
	return card_save();
}

/* one RSA operation: op 0 raw public (Encrypt), 1 raw private (Decrypt), 2 PKCS#1 v1.5 signature (Sign) */
static int rsa_op(int op, uint32_t tag, const unsigned char *in, uint32_t inLen, unsigned char *out, uint32_t *outLen)
{
	const CGOBJ *o;
	const unsigned char *p;
	unsigned char block[MAXDATA];
	RSA *rsa;
	BIGNUM *n, *e;
	uint32_t size;
	int len;
	if (!in || !out || !outLen) return CG_NULLPOINTER;
	if (!g_open) return CG_INVALID_STATE;
	if (CLASS(tag) != (op ? CLASS_PRIVATE : CLASS_PUBLIC)) return CG_INVALID_ID;
	o = find_obj(tag);
	if (!o) return CG_NOT_AVAILABLE;
	if (op && !g_verified[0]) return CG_CHV_REQUIRED;
	p = o->data;
	if (op) {
		rsa = d2i_RSAPrivateKey(NULL, &p, (long)o->len);
	} else {
		size = o->len - 3;	/* modulus, then the exponent 65537 */
		rsa = RSA_new();
		n = BN_bin2bn(o->data, (int)size, NULL);
		e = BN_bin2bn(o->data + size, 3, NULL);
		RSA_set0_key(rsa, n, e, NULL);
	}
	if (!rsa) return CG_CARD_INTERNAL_ERROR;
	size = (uint32_t)RSA_size(rsa);
	if (*outLen < size) {
		RSA_free(rsa);
		*outLen = size;
		return CG_BUFFERSIZE;
	}
	if (inLen > size || (op == 2 && inLen > size - 11)) {
		RSA_free(rsa);
		return CG_INVALID_PARAMETER;
	}
	memset(block, 0, size - inLen);	/* the raw operations take the input as a number of the modulus' length */
	memcpy(block + size - inLen, in, inLen);
	if (op == 0) len = RSA_public_encrypt((int)size, block, out, rsa, RSA_NO_PADDING);
	else if (op == 1) len = RSA_private_decrypt((int)size, block, out, rsa, RSA_NO_PADDING);
	else len = RSA_private_encrypt((int)inLen, in, out, rsa, RSA_PKCS1_PADDING);
	RSA_free(rsa);
	if (len < 0) return CG_INVALID_PARAMETER;
	*outLen = (uint32_t)len;
	return CG_OK;
}

int certgate_Encrypt(uint32_t tag, const unsigned char *in, uint32_t inLen, unsigned char *out, uint32_t *outLen)
{
	return rsa_op(0, tag, in, inLen, out, outLen);
}

int certgate_Decrypt(uint32_t tag, const unsigned char *in, uint32_t inLen, unsigned char *out, uint32_t *outLen)
{
	return rsa_op(1, tag, in, inLen, out, outLen);
}

int certgate_Sign(uint32_t tag, const unsigned char *in, uint32_t inLen, unsigned char *out, uint32_t *outLen)
{
	return rsa_op(2, tag, in, inLen, out, outLen);
}

int certgate_Verify(uint32_t tag, const unsigned char *pin, uint32_t len)
{
	int who = tag == TAG_CHV_USER ? 0 : 1, rc;
	if (!pin) return CG_NULLPOINTER;
	if (!g_open) return CG_INVALID_STATE;
	if (tag != TAG_CHV_USER && tag != TAG_CHV_ADMIN) return CG_INVALID_ID;
	if (len < 4 || len > 8) return CG_CHV_INVALID;
	if (g_card.tries[who] == 0) return who ? CG_PERMANENTLY_LOCKED : CG_CARD_LOCKED;
	g_verified[who] = strlen(g_card.pin[who]) == len && memcmp(g_card.pin[who], pin, len) == 0;
	g_card.tries[who] = g_verified[who] ? MAXTRIES : g_card.tries[who] - 1;
	rc = card_save();
	if (rc != CG_OK || g_verified[who]) return rc;
	if (g_card.tries[who] == 0) return who ? CG_PERMANENTLY_LOCKED : CG_CARD_LOCKED;
	return g_card.tries[who];
}

/* the stand-in card is never inserted or removed: no status change comes before the timeout */
int certgate_WaitForStatusChange(uint32_t timeout)
{
	usleep(timeout * 1000u);
	return CG_TIMEOUT;
}
