/*
 * Stand-in for the Windows DLLs crypt32.dll, kernel32.dll, shell32.dll, user32.dll and urlmon.dll, for CyvoDor under
 * Mono: only the functions the program calls, with the struct layouts its DllImports marshal (natural C
 * layouts, so 64-bit and 32-bit alike). Mapped by <dllmap> in CyvoDor.exe.config; built with OpenSSL's
 * libcrypto (see CyvoDor.csproj).
 *
 * Certificates come from Mono as X509Certificate.Handle, a BTLS X509 pointer; their DER is read through
 * libmono-btls-shared.so. CERT_CONTEXTs exist only as made by CertCreateCertificateContext.
 * CRLs: the store handle (X509Store.StoreHandle, 0 under Mono) is taken as the current user's CA store, and
 * CRLs are kept there as DER files named as Mono names its own: $XDG_CONFIG_HOME (default ~/.config)
 * /.mono/certs/CA/tbp-<hash of the CRL's tbs, hex>.crl.
 * Keys: the private keys CertGetCertificateContextProperty reports and CryptSignMessage signs with are kept in
 * ~/.config/win32stub/keys/<SHA1 thumbprint, upper-case hex>.pem (put there by stubs/win32/install.sh, which
 * also stores each in the Mono key container that the reported CRYPT_KEY_PROV_INFO names).
 */
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/cms.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/x509v3.h>

typedef uint32_t DWORD;
typedef int32_t BOOL;
typedef struct { DWORD cbData; unsigned char *pbData; } BLOB;
typedef struct { DWORD dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct { char *pszObjId; BLOB Parameters; } ALGORITHM_IDENTIFIER;
typedef struct { char *pszObjId; BOOL fCritical; BLOB Value; } CERT_EXTENSION;
typedef struct { BLOB SerialNumber; FILETIME RevocationDate; DWORD cExtension; CERT_EXTENSION *rgExtension; } CRL_ENTRY;
typedef struct {
	DWORD dwVersion; ALGORITHM_IDENTIFIER SignatureAlgorithm; BLOB Issuer; FILETIME ThisUpdate, NextUpdate;
	DWORD cCRLEntry; CRL_ENTRY *rgCRLEntry; DWORD cExtension; CERT_EXTENSION *rgExtension;
} CRL_INFO;
typedef struct { DWORD dwCertEncodingType; unsigned char *pbCrlEncoded; DWORD cbCrlEncoded; CRL_INFO *pCrlInfo; void *hCertStore; } CRL_CONTEXT;
typedef struct { DWORD cbData; unsigned char *pbData; DWORD cUnusedBits; } BIT_BLOB;
typedef struct {
	DWORD dwVersion; BLOB SerialNumber; ALGORITHM_IDENTIFIER SignatureAlgorithm; BLOB Issuer; FILETIME NotBefore, NotAfter;
	BLOB Subject; struct { ALGORITHM_IDENTIFIER Algorithm; BIT_BLOB PublicKey; } SubjectPublicKeyInfo;
	BIT_BLOB IssuerUniqueId, SubjectUniqueId; DWORD cExtension; CERT_EXTENSION *rgExtension;
} CERT_INFO;
typedef struct { DWORD dwCertEncodingType; unsigned char *pbCertEncoded; DWORD cbCertEncoded; CERT_INFO *pCertInfo; void *hCertStore; } CERT_CONTEXT;
typedef struct { uint16_t *pwszContainerName, *pwszProvName; DWORD dwProvType, dwFlags, cProvParam; void *rgProvParam; DWORD dwKeySpec; } CRYPT_KEY_PROV_INFO;
typedef struct {
	DWORD cbSize, dwMsgEncodingType; void *pSigningCert; ALGORITHM_IDENTIFIER HashAlgorithm; void *pvHashAuxInfo;
	DWORD cMsgCert; void **rgpMsgCert; DWORD cMsgCrl; void **rgpMsgCrl; DWORD cAuthAttr; void *rgAuthAttr;
	DWORD cUnauthAttr; void *rgUnauthAttr; DWORD dwFlags, dwInnerContentType; ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
	void *pvHashEncryptionAuxInfo;
} CRYPT_SIGN_MESSAGE_PARA;
typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;
typedef struct {
	int32_t Bias; uint16_t StandardName[32]; SYSTEMTIME StandardDate; int32_t StandardBias;
	uint16_t DaylightName[32]; SYSTEMTIME DaylightDate; int32_t DaylightBias;
} TIME_ZONE_INFORMATION;
typedef struct { void *hIcon; intptr_t iIcon; DWORD dwAttributes; } SHFILEINFO; /* the names that follow are not filled */

#define X509_ASN_ENCODING 1
#define PKCS_7_ASN_ENCODING 0x10000
#define CERT_KEY_PROV_INFO_PROP_ID 2
#define CRL_FIND_ISSUED_BY 1
#define CRL_FIND_ISSUED_FOR 3
#define CRL_FIND_ISSUED_BY_AKI_FLAG 1
#define PROVIDER "Microsoft Enhanced Cryptographic Provider v1.0"

/* ---- memory of one context: every piece is freed with it ---- */
typedef struct { void **p; size_t n; } arena;
static void *al(arena *a, size_t n)
{
	a->p = realloc(a->p, (a->n + 1) * sizeof *a->p);
	return a->p[a->n++] = calloc(1, n ? n : 1);
}
static void afree(arena *a)
{
	while (a->n)
		free(a->p[--a->n]);
	free(a->p);
}
static void blob(arena *a, BLOB *b, const void *d, size_t n)
{
	b->cbData = n;
	memcpy(b->pbData = al(a, n), d, n);
}
static char *oid(arena *a, const ASN1_OBJECT *o)
{
	char *s = al(a, 128);
	OBJ_obj2txt(s, 128, o, 1);
	return s;
}
static void name_blob(arena *a, BLOB *b, const X509_NAME *n)
{
	unsigned char *d = NULL;
	int len = i2d_X509_NAME(n, &d);
	blob(a, b, d, len > 0 ? len : 0);
	OPENSSL_free(d);
}
/* CryptoAPI keeps an INTEGER's content octets least significant first */
static void serial_blob(arena *a, BLOB *b, const ASN1_INTEGER *s)
{
	unsigned char *d = NULL;
	const unsigned char *p;
	long len = 0;
	int tag, cls, n = i2d_ASN1_INTEGER(s, &d);
	p = d;
	ASN1_get_object(&p, &len, &tag, &cls, n);
	b->cbData = len;
	b->pbData = al(a, len);
	for (long i = 0; i < len; i++)
		b->pbData[i] = p[len - 1 - i];
	OPENSSL_free(d);
}
static DWORD extensions(arena *a, const STACK_OF(X509_EXTENSION) *sk, CERT_EXTENSION **out)
{
	int n = sk_X509_EXTENSION_num(sk);
	CERT_EXTENSION *e = *out = n > 0 ? al(a, n * sizeof *e) : NULL;
	for (int i = 0; i < n; i++) {
		X509_EXTENSION *x = sk_X509_EXTENSION_value(sk, i);
		ASN1_OCTET_STRING *v = X509_EXTENSION_get_data(x);
		e[i].pszObjId = oid(a, X509_EXTENSION_get_object(x));
		e[i].fCritical = X509_EXTENSION_get_critical(x);
		blob(a, &e[i].Value, ASN1_STRING_get0_data(v), ASN1_STRING_length(v));
	}
	return n > 0 ? n : 0;
}

/* ---- time: FILETIME counts 100 ns from 1601-01-01 ---- */
#define TICKS_PER_MINUTE 600000000LL
static int leap(int y) { return (y % 4 == 0 && y % 100 != 0) || y % 400 == 0; }
static int mdays(int y, int m) { static const unsigned char d[] = {31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31}; return m == 2 ? 28 + leap(y) : d[m - 1]; }
static int64_t days(int y, int m, int d) /* since 1601-01-01 */
{
	y -= m <= 2;
	int64_t era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
	int64_t doe = yoe * 365 + yoe / 4 - yoe / 100 + (153 * (m > 2 ? m - 3 : m + 9) + 2) / 5 + d - 1;
	return era * 146097 + doe - 719468 + 134774;
}
static int64_t st2ft(const SYSTEMTIME *s)
{
	if (s->wYear < 1601 || s->wYear > 30827 || s->wMonth < 1 || s->wMonth > 12 || s->wDay < 1 ||
	    s->wDay > mdays(s->wYear, s->wMonth) || s->wHour > 23 || s->wMinute > 59 || s->wSecond > 59 || s->wMilliseconds > 999)
		return -1;
	return ((days(s->wYear, s->wMonth, s->wDay) * 24 + s->wHour) * 60 + s->wMinute) * TICKS_PER_MINUTE +
	       s->wSecond * 10000000LL + s->wMilliseconds * 10000LL;
}
static BOOL ft2st(int64_t t, SYSTEMTIME *s)
{
	if (t < 0)
		return 0;
	int64_t z = t / 864000000000LL + 719468 - 134774, era = z / 146097, doe = z - era * 146097;
	int64_t yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365, doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
	int64_t mp = (5 * doy + 2) / 153, m = mp < 10 ? mp + 3 : mp - 9, ms = t % 864000000000LL / 10000;
	s->wYear = yoe + era * 400 + (m <= 2);
	s->wMonth = m;
	s->wDay = doy - (153 * mp + 2) / 5 + 1;
	s->wDayOfWeek = (t / 864000000000LL + 1) % 7; /* 1601-01-01 was a Monday */
	s->wHour = ms / 3600000;
	s->wMinute = ms / 60000 % 60;
	s->wSecond = ms / 1000 % 60;
	s->wMilliseconds = ms % 1000;
	return 1;
}
static void asn1_ft(const ASN1_TIME *t, FILETIME *f)
{
	struct tm tm;
	int64_t v;
	if (!t || !ASN1_TIME_to_tm(t, &tm))
		return;
	v = ((days(tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday) * 24 + tm.tm_hour) * 60 + tm.tm_min) * TICKS_PER_MINUTE + tm.tm_sec * 10000000LL;
	f->dwLowDateTime = (DWORD)v;
	f->dwHighDateTime = (DWORD)(v >> 32);
}

/* ---- certificates handed over by Mono (BTLS X509 pointers) ---- */
static X509 *btls(const void *handle)
{
	static void *(*bio_new)(void);
	static int (*raw)(const void *, void *, int), (*get)(void *, void **), (*bio_free)(void *);
	void *bio, *data;
	const unsigned char *p;
	X509 *x = NULL;
	if (!bio_new) {
		void *l = dlopen("libmono-btls-shared.so", RTLD_NOW);
		if (!l)
			return NULL;
		raw = dlsym(l, "mono_btls_x509_get_raw_data");
		get = dlsym(l, "mono_btls_bio_mem_get_data");
		bio_free = dlsym(l, "mono_btls_bio_free");
		bio_new = dlsym(l, "mono_btls_bio_mem_new");
	}
	if (!handle || !(bio = bio_new()))
		return NULL;
	if (raw(handle, bio, 1 /* DER */) > 0) {
		int n = get(bio, &data);
		p = data;
		x = d2i_X509(NULL, &p, n);
	}
	bio_free(bio);
	return x;
}
static char *config(char *path, const char *sub)
{
	const char *x = getenv("XDG_CONFIG_HOME"), *h = getenv("HOME");
	if (x && *x)
		snprintf(path, PATH_MAX, "%s/%s", x, sub);
	else
		snprintf(path, PATH_MAX, "%s/.config/%s", h ? h : "", sub);
	return path;
}
static char *key_path(X509 *x, char *path)
{
	unsigned char md[20];
	unsigned n;
	char *e = config(path, "win32stub/keys/");
	X509_digest(x, EVP_sha1(), md, &n);
	e += strlen(e);
	for (unsigned i = 0; i < n; i++)
		e += sprintf(e, "%02X", md[i]);
	strcpy(e, ".pem");
	return path;
}
static void widen(uint16_t *w, const char *s)
{
	while ((*w++ = (unsigned char)*s++))
		;
}

/* ---- crypt32: CRLs ---- */
typedef struct { CRL_CONTEXT c; CRL_INFO info; X509_CRL *x; int refs; char name[NAME_MAX + 1]; arena a; } crl;

static crl *crl_new(const unsigned char *d, long n)
{
	const unsigned char *p = d;
	const X509_ALGOR *alg;
	const ASN1_OBJECT *o;
	X509_CRL *x = d2i_X509_CRL(NULL, &p, n);
	if (!x)
		return NULL;
	crl *r = calloc(1, sizeof *r);
	CRL_INFO *i = &r->info;
	r->x = x;
	r->refs = 1;
	r->c.dwCertEncodingType = X509_ASN_ENCODING;
	r->c.cbCrlEncoded = n;
	memcpy(r->c.pbCrlEncoded = al(&r->a, n), d, n);
	r->c.pCrlInfo = i;
	i->dwVersion = X509_CRL_get_version(x);
	X509_CRL_get0_signature(x, NULL, &alg);
	X509_ALGOR_get0(&o, NULL, NULL, alg);
	i->SignatureAlgorithm.pszObjId = oid(&r->a, o);
	name_blob(&r->a, &i->Issuer, X509_CRL_get_issuer(x));
	asn1_ft(X509_CRL_get0_lastUpdate(x), &i->ThisUpdate);
	asn1_ft(X509_CRL_get0_nextUpdate(x), &i->NextUpdate);
	STACK_OF(X509_REVOKED) *rv = X509_CRL_get_REVOKED(x);
	int m = sk_X509_REVOKED_num(rv);
	if (m > 0) {
		i->cCRLEntry = m;
		i->rgCRLEntry = al(&r->a, m * sizeof(CRL_ENTRY));
	}
	for (int k = 0; k < m; k++) {
		X509_REVOKED *e = sk_X509_REVOKED_value(rv, k);
		CRL_ENTRY *E = &i->rgCRLEntry[k];
		serial_blob(&r->a, &E->SerialNumber, X509_REVOKED_get0_serialNumber(e));
		asn1_ft(X509_REVOKED_get0_revocationDate(e), &E->RevocationDate);
		E->cExtension = extensions(&r->a, X509_REVOKED_get0_extensions(e), &E->rgExtension);
	}
	i->cExtension = extensions(&r->a, X509_CRL_get0_extensions(x), &i->rgExtension);
	return r;
}
static void crl_free(crl *r)
{
	if (r && --r->refs == 0) {
		X509_CRL_free(r->x);
		afree(&r->a);
		free(r);
	}
}
static crl *crl_load(const char *dir, const char *name)
{
	char path[PATH_MAX];
	unsigned char *d = NULL;
	long n = 0;
	crl *r = NULL;
	FILE *f = fopen((snprintf(path, sizeof path, "%s/%s", dir, name), path), "rb");
	if (f && !fseek(f, 0, SEEK_END) && (n = ftell(f)) > 0 && (d = malloc(n)) && !fseek(f, 0, SEEK_SET) && fread(d, 1, n, f) == (size_t)n)
		r = crl_new(d, n);
	if (f)
		fclose(f);
	free(d);
	if (r)
		snprintf(r->name, sizeof r->name, "%s", name);
	return r;
}
static int is_crl(const struct dirent *e)
{
	size_t n = strlen(e->d_name);
	return n > 4 && !strcmp(e->d_name + n - 4, ".crl");
}
/* the key identifier of the CRL's authority key identifier, or NULL */
static ASN1_OCTET_STRING *crl_kid(X509_CRL *c)
{
	AUTHORITY_KEYID *k = X509_CRL_get_ext_d2i(c, NID_authority_key_identifier, NULL, NULL);
	ASN1_OCTET_STRING *r = NULL;
	if (k) {
		r = k->keyid;
		k->keyid = NULL;
		AUTHORITY_KEYID_free(k);
	}
	return r;
}
static int kid_match(X509_CRL *c, const ASN1_OCTET_STRING *kid)
{
	ASN1_OCTET_STRING *k = crl_kid(c);
	int r = !k || !kid || !ASN1_OCTET_STRING_cmp(k, kid);
	ASN1_OCTET_STRING_free(k);
	return r;
}

BOOL CryptQueryObject(DWORD dwObjectType, const void *pvObject, DWORD dwExpectedContentTypeFlags, DWORD dwExpectedFormatTypeFlags,
		      DWORD dwFlags, DWORD *pdwMsgAndCertEncodingType, DWORD *pdwContentType, DWORD *pdwFormatType,
		      void **phCertStore, void **phMsg, const void **ppvContext)
{
	const BLOB *b = pvObject;
	crl *r;
	/* only a DER CRL in a blob: CERT_QUERY_OBJECT_BLOB, CERT_QUERY_CONTENT_FLAG_CRL */
	if (dwObjectType != 2 || !(dwExpectedContentTypeFlags & 8) || !b || !(r = crl_new(b->pbData, b->cbData)))
		return 0;
	if (pdwMsgAndCertEncodingType)
		*pdwMsgAndCertEncodingType = X509_ASN_ENCODING | PKCS_7_ASN_ENCODING;
	if (pdwContentType)
		*pdwContentType = 3; /* CERT_QUERY_CONTENT_CRL */
	if (pdwFormatType)
		*pdwFormatType = 1; /* CERT_QUERY_FORMAT_BINARY */
	if (ppvContext)
		*ppvContext = r;
	else
		crl_free(r);
	return 1;
}

crl *CertDuplicateCRLContext(crl *pCrlContext)
{
	if (pCrlContext)
		pCrlContext->refs++;
	return pCrlContext;
}

/* Writes the CRL into the CA store, replacing the CRLs of the same issuer (CERT_STORE_ADD_REPLACE_EXISTING). */
BOOL CertAddCRLContextToStore(void *hCertStore, crl *pCrlContext, DWORD dwAddDisposition, crl **ppStoreContext)
{
	char dir[PATH_MAX], path[PATH_MAX + NAME_MAX + 2], *e;
	const unsigned char *p = pCrlContext->c.pbCrlEncoded, *tbs;
	unsigned char md[EVP_MAX_MD_SIZE];
	unsigned n = 0;
	long len;
	int tag, cls, mdnid;
	struct dirent **list;
	ASN1_OCTET_STRING *kid = crl_kid(pCrlContext->x);
	const EVP_MD *h = OBJ_find_sigid_algs(X509_CRL_get_signature_nid(pCrlContext->x), &mdnid, NULL) ? EVP_get_digestbynid(mdnid) : NULL;
	FILE *f;

	config(dir, ".mono/certs/CA");
	for (e = dir + 1; (e = strchr(e, '/')); *e++ = '/')
		*e = 0, mkdir(dir, 0700);
	mkdir(dir, 0700);
	int m = scandir(dir, &list, is_crl, alphasort);
	for (int i = 0; i < m; i++) {
		crl *o = crl_load(dir, list[i]->d_name);
		if (o && !X509_NAME_cmp(X509_CRL_get_issuer(o->x), X509_CRL_get_issuer(pCrlContext->x)) && kid_match(o->x, kid))
			unlink((snprintf(path, sizeof path, "%s/%s", dir, list[i]->d_name), path));
		crl_free(o);
		free(list[i]);
	}
	if (m >= 0)
		free(list);
	ASN1_OCTET_STRING_free(kid);

	/* Mono's name: "tbp-" and the hash of the tbsCertList by the CRL's signature hash */
	ASN1_get_object(&p, &len, &tag, &cls, pCrlContext->c.cbCrlEncoded);
	tbs = p;
	ASN1_get_object(&p, &len, &tag, &cls, pCrlContext->c.cbCrlEncoded - (p - pCrlContext->c.pbCrlEncoded));
	EVP_Digest(tbs, p - tbs + len, md, &n, h ? h : EVP_sha1(), NULL);
	e = path + snprintf(path, sizeof path, "%s/tbp-", dir);
	for (unsigned i = 0; i < n; i++)
		e += sprintf(e, "%02X", md[i]);
	strcpy(e, ".crl");
	if (!(f = fopen(path, "wb")))
		return 0;
	n = fwrite(pCrlContext->c.pbCrlEncoded, 1, pCrlContext->c.cbCrlEncoded, f) == pCrlContext->c.cbCrlEncoded;
	if (fclose(f) || !n)
		return 0;
	if (ppStoreContext)
		*ppStoreContext = CertDuplicateCRLContext(pCrlContext);
	return 1;
}

/* The next CRL of the CA store after pPrevCrlContext (which it frees) issued by pvFindPara's certificate
 * (CRL_FIND_ISSUED_BY) or for CRL_FIND_ISSUED_FOR_PARA's subject certificate by its issuer certificate; any
 * CRL for CRL_FIND_ANY. */
crl *CertFindCRLInStore(void *hCertStore, DWORD dwCertEncodingType, DWORD dwFindFlags, DWORD dwFindType, const void *pvFindPara, crl *pPrevCrlContext)
{
	char dir[PATH_MAX];
	struct dirent **list;
	X509 *subject = NULL, *issuer = NULL;
	crl *r = NULL;
	if (dwFindType == CRL_FIND_ISSUED_BY)
		issuer = btls(pvFindPara);
	else if (dwFindType == CRL_FIND_ISSUED_FOR && pvFindPara) {
		subject = btls(((void *const *)pvFindPara)[0]);
		issuer = btls(((void *const *)pvFindPara)[1]);
	}
	const X509_NAME *name = subject ? X509_get_issuer_name(subject) : issuer ? X509_get_subject_name(issuer) : NULL;
	const ASN1_OCTET_STRING *kid = issuer && dwFindFlags & CRL_FIND_ISSUED_BY_AKI_FLAG ? X509_get0_subject_key_id(issuer) : NULL;
	int m = scandir(config(dir, ".mono/certs/CA"), &list, is_crl, alphasort);
	for (int i = 0; i < m; i++) {
		if (!r && (!pPrevCrlContext || strcmp(list[i]->d_name, pPrevCrlContext->name) > 0) && (r = crl_load(dir, list[i]->d_name)) &&
		    !((!name || !X509_NAME_cmp(X509_CRL_get_issuer(r->x), name)) && kid_match(r->x, kid)))
			crl_free(r), r = NULL;
		free(list[i]);
	}
	if (m >= 0)
		free(list);
	X509_free(subject);
	X509_free(issuer);
	crl_free(pPrevCrlContext);
	return r;
}

/* Sets *ppCrlEntry to the CRL's entry for the certificate's serial number, or NULL. */
BOOL CertFindCertificateInCRL(const void *pCert, crl *pCrlContext, DWORD dwFlags, void *pvReserved, CRL_ENTRY **ppCrlEntry)
{
	X509 *x = btls(pCert);
	arena a = {0};
	BLOB s;
	if (!x || !pCrlContext)
		return 0;
	serial_blob(&a, &s, X509_get0_serialNumber(x));
	*ppCrlEntry = NULL;
	for (DWORD i = 0; i < pCrlContext->info.cCRLEntry; i++) {
		CRL_ENTRY *e = &pCrlContext->info.rgCRLEntry[i];
		if (e->SerialNumber.cbData == s.cbData && !memcmp(e->SerialNumber.pbData, s.pbData, s.cbData))
			*ppCrlEntry = e;
	}
	afree(&a);
	X509_free(x);
	return 1;
}

/* ---- crypt32: certificates ---- */
typedef struct { CERT_CONTEXT c; CERT_INFO info; arena a; } cert;

cert *CertCreateCertificateContext(DWORD dwCertEncodingType, const unsigned char *pbCertEncoded, DWORD cbCertEncoded)
{
	const unsigned char *p = pbCertEncoded;
	X509 *x = d2i_X509(NULL, &p, cbCertEncoded);
	if (!x)
		return NULL;
	cert *r = calloc(1, sizeof *r);
	CERT_INFO *i = &r->info;
	r->c.dwCertEncodingType = dwCertEncodingType;
	r->c.cbCertEncoded = cbCertEncoded;
	memcpy(r->c.pbCertEncoded = al(&r->a, cbCertEncoded), pbCertEncoded, cbCertEncoded);
	r->c.pCertInfo = i; /* of CERT_INFO the program reads the extensions only */
	i->cExtension = extensions(&r->a, X509_get0_extensions(x), &i->rgExtension);
	X509_free(x);
	return r;
}

BOOL CertFreeCertificateContext(cert *pCertContext)
{
	if (pCertContext) {
		afree(&pCertContext->a);
		free(pCertContext);
	}
	return 1;
}

CERT_EXTENSION *CertFindExtension(const char *pszObjId, DWORD cExtensions, CERT_EXTENSION *rgExtensions)
{
	for (DWORD i = 0; i < cExtensions; i++)
		if (!strcmp(rgExtensions[i].pszObjId, pszObjId))
			return &rgExtensions[i];
	return NULL;
}

/* No chain engine is made here (the program builds the chain with Mono's X509Chain then), so nothing to free. */
void CertFreeCertificateChainEngine(void *hChainEngine) {}
void CertFreeCertificateChain(const void *pChainContext) {}

/* ---- crypt32: keys and signing ---- */
BOOL CertGetCertificateContextProperty(const void *pCertContext, DWORD dwPropId, void *pvData, DWORD *pcbData)
{
	char path[PATH_MAX], *t;
	X509 *x = btls(pCertContext);
	int has = x && dwPropId == CERT_KEY_PROV_INFO_PROP_ID && !access(key_path(x, path), R_OK);
	X509_free(x);
	if (!has)
		return 0;
	t = strrchr(path, '/') + 1;
	t[40] = 0; /* the thumbprint: the key container's name */
	size_t lt = strlen(t) + 1, n = sizeof(CRYPT_KEY_PROV_INFO) + 2 * (lt + sizeof PROVIDER);
	if (pvData && *pcbData < n) {
		*pcbData = n;
		return 0;
	}
	*pcbData = n;
	if (pvData) {
		CRYPT_KEY_PROV_INFO *k = memset(pvData, 0, sizeof *k);
		k->pwszContainerName = (uint16_t *)(k + 1);
		k->pwszProvName = k->pwszContainerName + lt;
		widen(k->pwszContainerName, t);
		widen(k->pwszProvName, PROVIDER);
		k->dwProvType = 1;  /* PROV_RSA_FULL */
		k->dwKeySpec = 2;   /* AT_SIGNATURE */
	}
	return 1;
}

/* A CMS SignedData of the concatenated blobs, signed by pSigningCert's key, with rgpMsgCert's certificates and,
 * as CryptoAPI does when no authenticated attributes are given, no signed attributes. */
BOOL CryptSignMessage(const CRYPT_SIGN_MESSAGE_PARA *pSignPara, BOOL fDetachedSignature, DWORD cToBeSigned, const unsigned char *const *rgpbToBeSigned,
		      const DWORD *rgcbToBeSigned, unsigned char *pbSignedBlob, DWORD *pcbSignedBlob)
{
	char path[PATH_MAX];
	unsigned char *d = NULL;
	int len = 0, flags = CMS_BINARY | CMS_PARTIAL | CMS_NOCERTS | CMS_NOATTR | (fDetachedSignature ? CMS_DETACHED : 0);
	X509 *x = btls(pSignPara->pSigningCert);
	FILE *f = x ? fopen(key_path(x, path), "r") : NULL;
	EVP_PKEY *k = f ? PEM_read_PrivateKey(f, NULL, NULL, NULL) : NULL;
	ASN1_OBJECT *o = OBJ_txt2obj(pSignPara->HashAlgorithm.pszObjId, 1);
	const EVP_MD *md = o ? EVP_get_digestbyobj(o) : NULL;
	BIO *in = BIO_new(BIO_s_mem());
	CMS_ContentInfo *cms = k && md ? CMS_sign(NULL, NULL, NULL, NULL, flags) : NULL;
	for (DWORD i = 0; i < cToBeSigned; i++)
		BIO_write(in, rgpbToBeSigned[i], rgcbToBeSigned[i]);
	if (cms && CMS_add1_signer(cms, x, k, md, flags)) {
		for (DWORD i = 0; i < pSignPara->cMsgCert; i++) {
			X509 *c = btls(pSignPara->rgpMsgCert[i]);
			if (c)
				CMS_add1_cert(cms, c);
			X509_free(c);
		}
		if (CMS_final(cms, in, NULL, flags))
			len = i2d_CMS_ContentInfo(cms, &d);
	}
	BOOL ok = len > 0 && (!pbSignedBlob || *pcbSignedBlob >= (DWORD)len);
	if (ok && pbSignedBlob)
		memcpy(pbSignedBlob, d, len);
	if (len > 0)
		*pcbSignedBlob = len;
	OPENSSL_free(d);
	CMS_ContentInfo_free(cms);
	BIO_free(in);
	ASN1_OBJECT_free(o);
	EVP_PKEY_free(k);
	if (f)
		fclose(f);
	X509_free(x);
	return ok;
}

/* ---- kernel32: times ---- */
BOOL SystemTimeToFileTime(const SYSTEMTIME *lpSystemTime, FILETIME *lpFileTime)
{
	int64_t t = st2ft(lpSystemTime);
	if (t < 0)
		return 0;
	lpFileTime->dwLowDateTime = (DWORD)t;
	lpFileTime->dwHighDateTime = (DWORD)(t >> 32);
	return 1;
}

BOOL FileTimeToSystemTime(const FILETIME *lpFileTime, SYSTEMTIME *lpSystemTime)
{
	return ft2st((int64_t)((uint64_t)lpFileTime->dwHighDateTime << 32 | lpFileTime->dwLowDateTime), lpSystemTime);
}

/* The moment a zone's rule takes effect in a year: a date, or (wYear 0) the wDay-th wDayOfWeek of wMonth, 5 = last. */
static int64_t transition(const SYSTEMTIME *rule, int year)
{
	SYSTEMTIME s = *rule;
	if (!rule->wYear) {
		int first = (days(year, rule->wMonth, 1) + 1) % 7;
		s.wYear = year;
		s.wDay = 1 + (rule->wDayOfWeek - first + 7) % 7 + 7 * (rule->wDay - 1);
		while (s.wDay > mdays(year, rule->wMonth))
			s.wDay -= 7;
	}
	return st2ft(&s);
}

/* Whether t (local if local, else UTC) falls in daylight time: before StandardDate in local daylight time and
 * from DaylightDate on in local standard time (either one, south of the equator). */
static int in_daylight(const TIME_ZONE_INFORMATION *z, int64_t t, int local)
{
	SYSTEMTIME s;
	if (!z->StandardDate.wMonth || !z->DaylightDate.wMonth)
		return 0;
	int64_t d = local ? t : t - (int64_t)(z->Bias + z->DaylightBias) * TICKS_PER_MINUTE;
	int64_t n = local ? t : t - (int64_t)(z->Bias + z->StandardBias) * TICKS_PER_MINUTE;
	ft2st(d, &s);
	int before = d < transition(&z->StandardDate, s.wYear);
	ft2st(n, &s);
	int after = n >= transition(&z->DaylightDate, s.wYear);
	return z->DaylightDate.wMonth < z->StandardDate.wMonth ? before && after : before || after;
}

BOOL SystemTimeToTzSpecificLocalTime(const TIME_ZONE_INFORMATION *lpTimeZone, const SYSTEMTIME *lpUniversalTime, SYSTEMTIME *lpLocalTime)
{
	int64_t t = st2ft(lpUniversalTime);
	if (!lpTimeZone || t < 0)
		return 0;
	int32_t bias = lpTimeZone->Bias + (in_daylight(lpTimeZone, t, 0) ? lpTimeZone->DaylightBias : lpTimeZone->StandardBias);
	return ft2st(t - (int64_t)bias * TICKS_PER_MINUTE, lpLocalTime);
}

BOOL TzSpecificLocalTimeToSystemTime(const TIME_ZONE_INFORMATION *lpTimeZone, const SYSTEMTIME *lpLocalTime, SYSTEMTIME *lpUniversalTime)
{
	int64_t t = st2ft(lpLocalTime);
	if (!lpTimeZone || t < 0)
		return 0;
	int32_t bias = lpTimeZone->Bias + (in_daylight(lpTimeZone, t, 1) ? lpTimeZone->DaylightBias : lpTimeZone->StandardBias);
	return ft2st(t + (int64_t)bias * TICKS_PER_MINUTE, lpUniversalTime);
}

/* ---- shell32 ---- */
/* SHGFI_ICON: a blank icon. Under Mono an HICON is a libgdiplus bitmap, which Icon.FromHandle takes. */
void *SHGetFileInfo(const char *pszPath, DWORD dwFileAttributes, SHFILEINFO *psfi, DWORD cbFileInfo, DWORD uFlags)
{
	static int (*create)(int, int, int, int, void *, void **), (*startup)(uintptr_t *, const void *, void *);
	struct { uint32_t version; void *callback; BOOL noThread, noCodecs; } input = {1, NULL, 0, 0};
	uintptr_t token;
	void *bitmap = NULL;
	int size = uFlags & 1 /* SHGFI_SMALLICON */ ? 16 : 32;
	if (!(uFlags & 0x100 /* SHGFI_ICON */) || !psfi)
		return NULL;
	if (!create) {
		void *l = dlopen("libgdiplus.so.0", RTLD_NOW);
		if (!l)
			return NULL;
		startup = dlsym(l, "GdiplusStartup");
		create = dlsym(l, "GdipCreateBitmapFromScan0");
	}
	if (create(size, size, 4 * size, 0x26200A /* PixelFormat32bppARGB */, NULL, &bitmap) == 18 /* GdiplusNotInitialized */ &&
	    !startup(&token, &input, NULL))
		create(size, size, 4 * size, 0x26200A, NULL, &bitmap);
	psfi->hIcon = bitmap;
	psfi->iIcon = 0;
	return bitmap ? (void *)1 : NULL;
}

/* ---- user32 ---- */
/* Frees an HICON of SHGetFileInfo's (a libgdiplus bitmap). */
BOOL DestroyIcon(void *hIcon)
{
	static int (*dispose)(void *);
	if (!dispose) {
		void *l = dlopen("libgdiplus.so.0", RTLD_NOW);
		if (!l || !(dispose = dlsym(l, "GdipDisposeImage")))
			return 0;
	}
	return hIcon && !dispose(hIcon);
}

/* ---- urlmon ---- */
/* The MIME type from the name's extension; returned as CoTaskMemAlloc'd UTF-16, which is malloc under Mono. */
int32_t FindMimeFromData(void *pBC, const uint16_t *pwzUrl, const void *pBuffer, DWORD cbSize, const uint16_t *pwzMimeProposed,
			 DWORD dwMimeFlags, uint16_t **ppwzMimeOut, DWORD dwReserved)
{
	static const char *const types[][2] = {
		{"txt", "text/plain"}, {"htm", "text/html"}, {"html", "text/html"}, {"xml", "text/xml"}, {"rtf", "application/rtf"},
		{"pdf", "application/pdf"}, {"doc", "application/msword"}, {"xls", "application/vnd.ms-excel"},
		{"ppt", "application/vnd.ms-powerpoint"}, {"zip", "application/x-zip-compressed"}, {"gif", "image/gif"},
		{"jpg", "image/jpeg"}, {"jpeg", "image/jpeg"}, {"png", "image/png"}, {"bmp", "image/bmp"}, {"tif", "image/tiff"},
		{"tiff", "image/tiff"},
	};
	const char *type = "application/octet-stream";
	const uint16_t *dot = NULL;
	char ext[8] = "";
	if (!ppwzMimeOut || !pwzUrl)
		return (int32_t)0x80070057; /* E_INVALIDARG */
	for (const uint16_t *p = pwzUrl; *p; p++)
		dot = *p == '.' ? p : *p == '/' || *p == '\\' ? NULL : dot;
	for (int i = 0; dot && dot[i + 1] && i < 7; i++)
		ext[i] = dot[i + 1] < 128 ? tolower(dot[i + 1]) : '?';
	for (size_t i = 0; i < sizeof types / sizeof *types; i++)
		if (!strcmp(ext, types[i][0]))
			type = types[i][1];
	*ppwzMimeOut = malloc(2 * (strlen(type) + 1));
	widen(*ppwzMimeOut, type);
	return 0;
}

/* S_OK for a URL: a scheme and something after its colon; S_FALSE otherwise. */
int32_t IsValidURL(void *pBC, const char *szURL, DWORD dwReserved)
{
	const char *p = szURL;
	if (!p)
		return (int32_t)0x80070057;
	if (!isalpha((unsigned char)*p))
		return 1;
	while (isalnum((unsigned char)*p) || *p == '+' || *p == '-' || *p == '.')
		p++;
	return *p == ':' && p[1] ? 0 : 1;
}
