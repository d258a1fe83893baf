/* Stand-in for SAP's NetWeaver RFC library (sapnwrfc): not SAP's library and not SAP's code.
   Descriptions, functions, structures and tables live in memory; connections and calls go over
   the SOAP RFC interface of the SAP stand-in (stubs/SapStandIn) with plain HTTP. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <locale.h>
#include <math.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>
#include <libxml/parser.h>
#include <libxml/tree.h>

#define API __attribute__((visibility("default")))
#define TIMEOUT_MS 60000

typedef uint16_t SAP_UC;
typedef int RFC_RC;

enum { RFC_OK = 0, RFC_COMMUNICATION_FAILURE = 1, RFC_LOGON_FAILURE = 2, RFC_ABAP_EXCEPTION = 5,
	RFC_INVALID_HANDLE = 13, RFC_NOT_FOUND = 17, RFC_INVALID_PARAMETER = 20,
	RFC_CONVERSION_FAILURE = 22, RFC_BUFFER_TOO_SMALL = 23, RFC_TABLE_MOVE_EOF = 25 };

enum { T_CHAR = 0, T_DATE = 1, T_BCD = 2, T_TIME = 3, T_BYTE = 4, T_TABLE = 5, T_NUM = 6, T_FLOAT = 7,
	T_INT = 8, T_INT2 = 9, T_INT1 = 10, T_STRUCTURE = 17, T_DECF16 = 23, T_DECF34 = 24,
	T_STRING = 29, T_XSTRING = 30 };

typedef struct {
	int code, group;
	SAP_UC key[128], message[512], abapMsgClass[21], abapMsgType[2], abapMsgNumber[4];
	SAP_UC abapMsgV1[51], abapMsgV2[51], abapMsgV3[51], abapMsgV4[51];
} RFC_ERROR_INFO;
typedef struct {
	SAP_UC name[31];
	int type;
	unsigned nucLength, nucOffset, ucLength, ucOffset, decimals;
	void *typeDescHandle, *extendedDescription;
} RFC_FIELD_DESC;
typedef struct {
	SAP_UC name[31];
	int type, direction;
	unsigned nucLength, ucLength, decimals;
	void *typeDescHandle;
	SAP_UC defaultValue[31], parameterText[80];
	unsigned char optional;
	void *extendedDescription;
} RFC_PARAMETER_DESC;
typedef struct { const SAP_UC *name, *value; } RFC_CONNECTION_PARAMETER;
typedef struct { int64_t low, high; } RFC_DECF34;

/* Every handle starts with a header: a magic number and its kind. */
#define MAGIC 0x4e575346u
enum { K_CONN = 1, K_TYPE, K_FDESC, K_FUNC, K_STRUCT, K_TABLE };
typedef struct { unsigned magic; int kind; } Head;

typedef struct TypeDesc TypeDesc;
typedef struct {
	char *name;
	int type;
	unsigned nucLength, nucOffset, ucLength, ucOffset, decimals;
	TypeDesc *sub;	/* row type of a table, type of a structure */
} Field;
struct TypeDesc { Head h; char *name; unsigned count; Field *fields; unsigned nucLength, ucLength; };
typedef struct { Field f; int direction, optional; } Param;
typedef struct { Head h; char *name; unsigned count; Param *params; } FuncDesc;

/* A value: UTF-8 text, raw bytes (X, y, DECF) or a nested table or structure (sub). */
typedef struct { char *data; unsigned len; int set; Head *sub; } Value;
typedef struct { Head h; TypeDesc *type; Value *values; } Struct;
typedef struct { Head h; TypeDesc *type; Struct **rows; unsigned count, current; } Table;
typedef struct { Head h; FuncDesc *desc; Value *values; } Function;
/* A connection: host, port, URL and the query and Authorization header it sends. */
typedef struct { Head h; char *host, *port, *url, *query, *authorization; } Conn;

/* The type of nested fields that a structure definition leaves unnamed. */
static TypeDesc unknown_type = { { MAGIC, K_TYPE }, "", 0, NULL, 0, 0 };

/* --- memory and text */

static void *out_of_memory(void)
{
	fputs("sapnwrfc stand-in: out of memory\n", stderr);
	abort();
}

static void *xalloc(size_t n)
{
	void *p = calloc(1, n ? n : 1);
	return p ? p : out_of_memory();
}

static char *xstrdup(const char *s) { return memcpy(xalloc(strlen(s) + 1), s, strlen(s) + 1); }

/* A growing text buffer, always terminated. */
typedef struct { char *p; size_t n, cap; } Buf;

static void add(Buf *b, const char *s, size_t n)
{
	if (b->n + n + 1 > b->cap) {
		while (b->n + n + 1 > b->cap) b->cap = b->cap ? 2 * b->cap : 256;
		if (!(b->p = realloc(b->p, b->cap))) out_of_memory();
	}
	memcpy(b->p + b->n, s, n);
	b->p[b->n += n] = 0;
}

static void adds(Buf *b, const char *s) { add(b, s, strlen(s)); }

static void addf(Buf *b, const char *fmt, ...)
{
	char *text;
	va_list ap;
	va_start(ap, fmt);
	int n = vasprintf(&text, fmt, ap);
	va_end(ap);
	if (n < 0) out_of_memory();
	add(b, text, n);
	free(text);
}

/* XML text: escape &, <, > and carriage returns. */
static void addesc(Buf *b, const char *s)
{
	for (; *s; s++)
		switch (*s) {
		case '&': adds(b, "&amp;"); break;
		case '<': adds(b, "&lt;"); break;
		case '>': adds(b, "&gt;"); break;
		case '\r': adds(b, "&#13;"); break;
		default: add(b, s, 1);
		}
}

/* UTF-16 (n units, or terminated when n < 0) to new UTF-8. */
static char *to8(const SAP_UC *s, long n)
{
	if (n < 0)
		for (n = 0; s && s[n]; n++)
			;
	char *out = xalloc(3 * n + 1), *p = out;
	for (long i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		else if (c >= 0xD800 && c < 0xE000) c = 0xFFFD;
		int more = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
		*p++ = more ? (0xF80 >> more & 0xFF) | c >> 6 * more : c;
		while (more--) *p++ = 0x80 | (c >> 6 * more & 63);
	}
	return out;
}

/* UTF-8 to at most cap UTF-16 units (no terminator); the full length. */
static unsigned to16(const char *str, SAP_UC *out, unsigned cap)
{
	const unsigned char *s = (const unsigned char *)str;
	unsigned n = 0;
	while (*s) {
		uint32_t c = *s++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : c >= 0x80 ? -1 : 0;
		if (more > 0)
			for (c &= 0x3F >> more; more && (*s & 0xC0) == 0x80; more--) c = c << 6 | (*s++ & 63);
		if (more) c = 0xFFFD;
		if (c >= 0x10000) {
			if (n + 1 < cap) out[n] = 0xD800 + ((c - 0x10000) >> 10), out[n + 1] = 0xDC00 + (c & 0x3FF);
			n += 2;
		} else if (++n <= cap) out[n - 1] = c;
	}
	return n;
}

/* UTF-8 into a UTF-16 array of cap units, truncated and terminated. */
static void put16(SAP_UC *dst, unsigned cap, const char *s)
{
	unsigned n = to16(s, dst, cap - 1);
	dst[n < cap - 1 ? n : cap - 1] = 0;
}

static char *trim_right(char *s)
{
	size_t n = strlen(s);
	while (n && s[n - 1] == ' ') s[--n] = 0;
	return s;
}

static char *to_hex(const char *data, unsigned len)
{
	char *out = xalloc(2 * len + 1);
	for (unsigned i = 0; i < len; i++) sprintf(out + 2 * i, "%02X", (unsigned char)data[i]);
	return out;
}

/* Hex text to new bytes; 0 when it is not hex. */
static int from_hex(const char *s, char **out, unsigned *len)
{
	s += strspn(s, " \t\r\n");
	size_t n = strspn(s, "0123456789abcdefABCDEF");
	if (n % 2 || s[n + strspn(s + n, " \t\r\n")]) return 0;
	*out = xalloc(n / 2 + 1);
	for (size_t i = 0; i < n; i += 2) {
		unsigned byte;
		sscanf(s + i, "%2x", &byte);
		(*out)[i / 2] = (char)byte;
	}
	*len = n / 2;
	return 1;
}

/* --- numbers (in the C locale) */

static locale_t the_c_locale;
static void make_c_locale(void) { the_c_locale = newlocale(LC_ALL_MASK, "C", (locale_t)0); }

static locale_t c_locale(void)
{
	static pthread_once_t once = PTHREAD_ONCE_INIT;
	pthread_once(&once, make_c_locale);
	return the_c_locale;
}

/* A whole number with blanks around it; blank text is 0. */
static int parse_int(const char *s, long long *v)
{
	char *end;
	s += strspn(s, " ");
	errno = 0;
	*v = *s ? strtoll(s, &end, 10) : 0;
	return !*s || (end != s && !errno && !end[strspn(end, " ")]);
}

static int parse_double(const char *s, double *d)
{
	char *end;
	s += strspn(s, " ");
	*d = *s ? strtod_l(s, &end, c_locale()) : 0;
	return !*s || (end != s && !end[strspn(end, " ")]);
}

/* The shortest text that reads back as the same double. */
static void format_double(double d, char *out, size_t cap)
{
	locale_t old = uselocale(c_locale());
	for (int precision = 1; precision <= 17; precision++) {
		snprintf(out, cap, "%.*g", precision, d);
		if (strtod(out, NULL) == d) break;
	}
	uselocale(old);
}

/* --- errors and handles */

#define NAME_OF(rc) case rc: return #rc;
static const char *rc_name(RFC_RC rc)
{
	switch (rc) {
	NAME_OF(RFC_COMMUNICATION_FAILURE) NAME_OF(RFC_LOGON_FAILURE) NAME_OF(RFC_INVALID_HANDLE)
	NAME_OF(RFC_NOT_FOUND) NAME_OF(RFC_INVALID_PARAMETER) NAME_OF(RFC_CONVERSION_FAILURE)
	NAME_OF(RFC_BUFFER_TOO_SMALL) NAME_OF(RFC_TABLE_MOVE_EOF)
	default: return "RFC_ABAP_EXCEPTION";
	}
}

/* Fill the error info; the key is the return code's name. */
static RFC_RC fail(RFC_ERROR_INFO *e, RFC_RC rc, const char *fmt, ...)
{
	char message[1024];
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(message, sizeof message, fmt, ap);
	va_end(ap);
	memset(e, 0, sizeof *e);
	e->code = rc;
	e->group = rc == RFC_ABAP_EXCEPTION ? 1 : rc == RFC_LOGON_FAILURE ? 3 : rc == RFC_COMMUNICATION_FAILURE ? 4 : 5;
	put16(e->key, 128, rc_name(rc));
	put16(e->message, 512, message);
	return rc;
}

/* A conversion failure of a field's value. */
static RFC_RC bad_value(RFC_ERROR_INFO *e, Field *f, const char *fmt, ...)
{
	char text[512];
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(text, sizeof text, fmt, ap);
	va_end(ap);
	return fail(e, RFC_CONVERSION_FAILURE, "field %s: %s", f->name, text);
}

static RFC_RC bad_handle(RFC_ERROR_INFO *e, const char *what)
{
	return fail(e, RFC_INVALID_HANDLE, "Invalid %s handle.", what);
}

/* Every call starts with a cleared error info (a local one if none given). */
#define BEGIN(e) RFC_ERROR_INFO local_error_; if (!(e)) (e) = &local_error_; memset((e), 0, sizeof *(e))

static void *handle(void *h, int kind)
{
	Head *p = h;
	return p && p->magic == MAGIC && (kind == 0 || p->kind == kind) ? p : NULL;
}

/* A handle of a kind into a variable, or return RFC_INVALID_HANDLE. */
#define HANDLE(type, var, h, kind, what) type *var = handle(h, kind); if (!var) return bad_handle(e, what)

/* --- types */

static int is_charlike(int t) { return t == T_CHAR || t == T_NUM || t == T_DATE || t == T_TIME || t == T_STRING; }
static int is_bytes(int t) { return t == T_BYTE || t == T_XSTRING; }
static int is_raw(int t) { return is_bytes(t) || t == T_DECF16 || t == T_DECF34; }
static int is_int(int t) { return t == T_INT || t == T_INT1 || t == T_INT2; }
static int is_nested(int t) { return t == T_TABLE || t == T_STRUCTURE; }

/* The type of an SAP type letter (EXID). */
static int exid_type(char exid)
{
	static const char letters[] = "DPTXhNFIsbuvgy";
	static const int types[] = { T_DATE, T_BCD, T_TIME, T_BYTE, T_TABLE, T_NUM, T_FLOAT, T_INT, T_INT2, T_INT1,
		T_STRUCTURE, T_STRUCTURE, T_STRING, T_XSTRING };
	const char *at = exid ? strchr(letters, exid) : NULL;
	return at ? types[at - letters] : T_CHAR;
}

/* --- containers */

static Struct *new_struct(TypeDesc *type)
{
	Struct *s = xalloc(sizeof *s);
	*s = (Struct){ { MAGIC, K_STRUCT }, type, xalloc(type->count * sizeof(Value)) };
	return s;
}

static Table *new_table(TypeDesc *type)
{
	Table *t = xalloc(sizeof *t);
	*t = (Table){ { MAGIC, K_TABLE }, type, NULL, 0, 0 };
	return t;
}

static void free_handle(Head *h);

static void free_values(Value *values, unsigned count)
{
	for (unsigned i = 0; i < count; i++) {
		free(values[i].data);
		if (values[i].sub) free_handle(values[i].sub);
	}
	free(values);
}

static void delete_rows(Table *t)
{
	for (unsigned i = 0; i < t->count; i++) free_handle(&t->rows[i]->h);
	t->count = t->current = 0;
}

static void free_handle(Head *h)
{
	if (h->kind == K_STRUCT) free_values(((Struct *)h)->values, ((Struct *)h)->type->count);
	else if (h->kind == K_FUNC) free_values(((Function *)h)->values, ((Function *)h)->desc->count);
	else if (h->kind == K_TABLE) {
		delete_rows((Table *)h);
		free(((Table *)h)->rows);
	} else if (h->kind == K_CONN) {
		Conn *c = (Conn *)h;
		free(c->host), free(c->port), free(c->url), free(c->query), free(c->authorization);
	}
	h->magic = 0;
	free(h);
}

static Struct *append_row(Table *t)
{
	if (!(t->rows = realloc(t->rows, (t->count + 1) * sizeof *t->rows))) out_of_memory();
	t->current = t->count;
	return t->rows[t->count++] = new_struct(t->type);
}

/* Empty a value; nested tables and structures are emptied, their handles stay valid. */
static void clear_value(Value *v)
{
	free(v->data);
	v->data = NULL;
	v->len = v->set = 0;
	if (v->sub && v->sub->kind == K_TABLE) delete_rows((Table *)v->sub);
	else if (v->sub)
		for (unsigned i = 0; i < ((Struct *)v->sub)->type->count; i++) clear_value(&((Struct *)v->sub)->values[i]);
}

static void store(Value *v, const char *data, unsigned len)
{
	char *copy = xalloc(len + 1);
	free(v->data);
	*v = (Value){ memcpy(copy, data, len), len, 1, v->sub };
}

/* A data container's field (or parameter) by name; a table stands for its current row. */
static RFC_RC slot(void *h, const SAP_UC *name, Field **fp, Value **vp, RFC_ERROR_INFO *e)
{
	Head *p = handle(h, 0);
	Struct *s = p && p->kind == K_STRUCT ? (Struct *)p : NULL;
	Function *f = p && p->kind == K_FUNC ? (Function *)p : NULL;
	if (p && p->kind == K_TABLE) {
		Table *t = (Table *)p;
		if (t->current >= t->count) return fail(e, RFC_TABLE_MOVE_EOF, "The table has no current row.");
		s = t->rows[t->current];
	} else if (!s && !f) return bad_handle(e, "data container");
	char *n = to8(name, -1);
	unsigned count = s ? s->type->count : f->desc->count;
	for (unsigned i = 0; i < count; i++) {
		*fp = s ? &s->type->fields[i] : &f->desc->params[i].f;
		*vp = s ? &s->values[i] : &f->values[i];
		if (strcasecmp((*fp)->name, n) == 0) {
			free(n);
			return RFC_OK;
		}
	}
	fail(e, RFC_NOT_FOUND, "field %s not found", n);
	free(n);
	return RFC_NOT_FOUND;
}

#define SLOT(h, name) Field *f; Value *v; RFC_RC rc = slot(h, name, &f, &v, e); if (rc) return rc

/* The nested table or structure of a field, created on first use. */
static RFC_RC nested(Field *f, Value *v, int type, Head **out, RFC_ERROR_INFO *e)
{
	if (f->type != type)
		return fail(e, RFC_INVALID_PARAMETER, "field %s is not a %s", f->name, type == T_TABLE ? "table" : "structure");
	if (!v->sub) v->sub = type == T_TABLE ? &new_table(f->sub)->h : &new_struct(f->sub)->h;
	*out = v->sub;
	return RFC_OK;
}

/* The text of an elementary value: hex for bytes, "0" for an empty number. */
static char *text_of(Field *f, Value *v)
{
	if (is_raw(f->type)) return to_hex(v->data, v->len);
	return xstrdup(v->data && v->data[0] ? v->data : is_int(f->type) || f->type == T_FLOAT || f->type == T_BCD ? "0" : "");
}

/* Set an elementary field from text, converted to the field's type. */
static RFC_RC set_text(Field *f, Value *v, char *s, RFC_ERROR_INFO *e)
{
	char number[64] = "", *bytes;
	long long n, lo, hi;
	double d;
	unsigned len;
	switch (f->type) {
	case T_CHAR: case T_DATE: case T_TIME: case T_NUM:
		/* Blanks past the field's end are dropped. */
		len = to16(s, NULL, 0);
		for (size_t end = strlen(s); len > f->nucLength && end && s[end - 1] == ' '; len--) s[--end] = 0;
		if (len > f->nucLength) return bad_value(e, f, "value of %u characters too long (%u)", len, f->nucLength);
		if (f->type == T_NUM && strspn(s, "0123456789 ") < strlen(s)) return bad_value(e, f, "'%s' is not digits", s);
		/* fall through */
	case T_STRING:
		store(v, s, strlen(s));
		return RFC_OK;
	case T_INT: case T_INT1: case T_INT2:
		lo = f->type == T_INT1 ? 0 : f->type == T_INT2 ? -32768 : INT32_MIN;
		hi = f->type == T_INT1 ? 255 : f->type == T_INT2 ? 32767 : INT32_MAX;
		if (!parse_int(s, &n) || n < lo || n > hi) return bad_value(e, f, "'%s' is not a whole number in range", s);
		snprintf(number, sizeof number, "%lld", n);
		break;
	case T_FLOAT: case T_BCD:
		if (!parse_double(s, &d)) return bad_value(e, f, "'%s' is not a number", s);
		/* A packed number keeps its digits as given. */
		if (f->type == T_FLOAT || !s[strspn(s, " ")]) format_double(d, number, sizeof number);
		else trim_right(strncpy(number, s + strspn(s, " "), sizeof number - 1));
		break;
	case T_BYTE: case T_XSTRING:
		if (!from_hex(s, &bytes, &len)) return bad_value(e, f, "value is not hex");
		if (f->type == T_BYTE && len > f->nucLength) {
			free(bytes);
			return bad_value(e, f, "value of %u bytes too long (%u)", len, f->nucLength);
		}
		store(v, bytes, len);
		free(bytes);
		return RFC_OK;
	default:
		return bad_value(e, f, "wrong type %d", f->type);
	}
	store(v, number, strlen(number));
	return RFC_OK;
}

/* Set an elementary field from a number, as text. */
static RFC_RC set_number(void *h, const SAP_UC *name, double d, int integral, RFC_ERROR_INFO *e)
{
	char text[64];
	SLOT(h, name);
	int whole = integral || is_int(f->type) || f->type == T_NUM;
	if (is_raw(f->type) || is_nested(f->type) || (whole && !(fabs(d) < 9e18)) || (f->type == T_NUM && (d < 0 || d != floor(d))))
		return bad_value(e, f, "no place for the number %g", d);
	if (whole)
		snprintf(text, sizeof text, "%0*lld", f->type == T_NUM ? (int)(f->nucLength < 40 ? f->nucLength : 40) : 0, llround(d));
	else format_double(d, text, sizeof text);
	return set_text(f, v, text, e);
}

/* An elementary field as a whole number in [lo, hi]; floats and packed numbers are rounded. */
static RFC_RC get_int(void *h, const SAP_UC *name, long long lo, long long hi, long long *out, RFC_ERROR_INFO *e)
{
	double d;
	SLOT(h, name);
	const char *s = v->data ? v->data : "";
	int ok = !is_raw(f->type) && !is_nested(f->type) && parse_int(s, out);
	if (!ok && (f->type == T_FLOAT || f->type == T_BCD) && parse_double(s, &d) && fabs(d) < 9e18) *out = llround(d), ok = 1;
	if (!ok) return bad_value(e, f, "'%s' is not a whole number", s);
	if (*out < lo || *out > hi) return bad_value(e, f, "%lld out of range", *out);
	return RFC_OK;
}

/* --- SOAP writing and reading */

static void write_struct(Buf *b, Struct *s);

static void write_elem(Buf *b, Field *f, Value *v)
{
	addf(b, "<%s>", f->name);
	if (f->type == T_TABLE)
		for (unsigned i = 0; v->sub && i < ((Table *)v->sub)->count; i++) {
			adds(b, "<item>");
			write_struct(b, ((Table *)v->sub)->rows[i]);
			adds(b, "</item>");
		}
	else if (f->type == T_STRUCTURE && v->sub) write_struct(b, (Struct *)v->sub);
	else if (f->type != T_STRUCTURE) {
		char *text = text_of(f, v);
		addesc(b, text);
		free(text);
	}
	addf(b, "</%s>", f->name);
}

static void write_struct(Buf *b, Struct *s)
{
	for (unsigned i = 0; i < s->type->count; i++) write_elem(b, &s->type->fields[i], &s->values[i]);
}

static xmlNodePtr first_element(xmlNodePtr n)
{
	while (n && n->type != XML_ELEMENT_NODE) n = n->next;
	return n;
}

#define EACH_ELEMENT(n, parent) for (xmlNodePtr n = (parent) ? first_element((parent)->children) : NULL; n; n = first_element(n->next))

static int is_named(xmlNodePtr n, const char *name) { return strcasecmp((const char *)n->name, name) == 0; }

/* The first child element with a name (case-insensitive). */
static xmlNodePtr child(xmlNodePtr parent, const char *name)
{
	EACH_ELEMENT(n, parent)
		if (is_named(n, name)) return n;
	return NULL;
}

/* The text of a child element (new, "" when absent), trailing blanks cut. */
static char *cell(xmlNodePtr parent, const char *name)
{
	xmlNodePtr n = child(parent, name);
	xmlChar *t = n ? xmlNodeGetContent(n) : NULL;
	char *s = xstrdup(t ? (const char *)t : "");
	xmlFree(t);
	return trim_right(s);
}

static unsigned cell_number(xmlNodePtr parent, const char *name)
{
	char *text = cell(parent, name);
	unsigned n = strtoul(text, NULL, 10);
	free(text);
	return n;
}

static char cell_letter(xmlNodePtr parent, const char *name)
{
	char *text = cell(parent, name), letter = text[0];
	free(text);
	return letter;
}

static void read_struct(Struct *s, xmlNodePtr n);

/* Set a value from its element in an answer. */
static void read_elem(Field *f, Value *v, xmlNodePtr n)
{
	Head *sub;
	RFC_ERROR_INFO ignored;
	char *bytes;
	unsigned len;
	if (is_nested(f->type) && nested(f, v, f->type, &sub, &ignored) == RFC_OK) {
		if (sub->kind == K_STRUCT) read_struct((Struct *)sub, n);
		else {
			delete_rows((Table *)sub);
			EACH_ELEMENT(item, n)
				read_struct(append_row((Table *)sub), item);
			((Table *)sub)->current = 0;
		}
		v->set = 1;
		return;
	}
	xmlChar *text = xmlNodeGetContent(n);
	const char *s = text ? (const char *)text : "";
	if (!is_raw(f->type)) store(v, s, strlen(s));
	else if (from_hex(s, &bytes, &len)) {
		store(v, bytes, len);
		free(bytes);
	} else
		clear_value(v);
	xmlFree(text);
}

/* A structure from an element's children; missing fields are empty. */
static void read_struct(Struct *s, xmlNodePtr n)
{
	for (unsigned i = 0; i < s->type->count; i++) clear_value(&s->values[i]);
	EACH_ELEMENT(c, n)
		for (unsigned i = 0; i < s->type->count; i++)
			if (is_named(c, s->type->fields[i].name)) {
				read_elem(&s->type->fields[i], &s->values[i], c);
				break;
			}
}

/* --- HTTP */

static void base64(Buf *b, const char *s)
{
	static const char digits[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	for (size_t i = 0, n = strlen(s); i < n; i += 3) {
		unsigned char in[3] = { 0 };
		memcpy(in, s + i, n - i < 3 ? n - i : 3);
		for (int k = 0; k < 4; k++)
			add(b, k <= (int)(n - i) ? &digits[(in[0] << 16 | in[1] << 8 | in[2]) >> (18 - 6 * k) & 63] : "=", 1);
	}
}

/* Wait until the socket is ready; 0 on timeout or error. */
static int wait_for(int fd, short events)
{
	struct pollfd p = { fd, events, 0 };
	int r;
	while ((r = poll(&p, 1, TIMEOUT_MS)) < 0 && errno == EINTR)
		;
	return r > 0;
}

/* Connect with a timeout: the socket, or -1 with errno set. */
static int connect_to(struct addrinfo *ai)
{
	int fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol), err = 0;
	socklen_t len = sizeof err;
	if (fd < 0) return -1;
	int flags = fcntl(fd, F_GETFL);
	fcntl(fd, F_SETFL, flags | O_NONBLOCK);
	if (connect(fd, ai->ai_addr, ai->ai_addrlen) < 0) {
		if (errno != EINPROGRESS && errno != EINTR) err = errno;
		else if (!wait_for(fd, POLLOUT)) err = ETIMEDOUT;
		else if (getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) < 0) err = errno;
	}
	if (err) return close(fd), errno = err, -1;
	fcntl(fd, F_SETFL, flags);
	setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &(struct timeval){ TIMEOUT_MS / 1000, 0 }, sizeof(struct timeval));
	return fd;
}

/* A header's value (the text after the colon), or NULL. */
static const char *header(const char *headers, const char *name)
{
	size_t len = strlen(name);
	for (const char *line = headers; line; line = strchr(line, '\n'), line = line ? line + 1 : NULL)
		if (strncasecmp(line, name, len) == 0 && line[len] == ':') return line + len + 1 + strspn(line + len + 1, " ");
	return NULL;
}

/* Decode a chunked body in place; the new length. */
static size_t dechunk(char *p, size_t n)
{
	size_t in = 0, out = 0, size;
	char *line;
	while (in < n && (size = strtoul(p + in, NULL, 16)) && (line = memmem(p + in, n - in, "\r\n", 2))
			&& (size_t)(line + 2 - p) + size <= n) {
		in = line + 2 - p;
		memmove(p + out, p + in, size);
		out += size;
		in += size + 2;
	}
	return out;
}

/* POST a body to the service: the status, reason and body of the answer. */
static RFC_RC http_post(Conn *c, const Buf *body, int *status, char reason[128], Buf *answer, RFC_ERROR_INFO *e)
{
	struct addrinfo hints = { .ai_family = AF_UNSPEC, .ai_socktype = SOCK_STREAM }, *list = NULL;
	int fd = -1, err = getaddrinfo(c->host, c->port, &hints, &list);
	const char *problem = err ? gai_strerror(err) : NULL;
	for (struct addrinfo *ai = list; ai && fd < 0; ai = ai->ai_next)
		if ((fd = connect_to(ai)) < 0) problem = errno == ECONNREFUSED ? "refused" : strerror(errno);
	if (list) freeaddrinfo(list);
	size_t head = 0, length = (size_t)-1;
	if (fd >= 0) {
		Buf request = { 0 };
		addf(&request, "POST /sap/bc/soap/rfc%s HTTP/1.0\r\nHost: %s:%s\r\nContent-Type: text/xml; charset=utf-8\r\n"
			"SOAPAction: urn:sap-com:document:sap:rfc:functions\r\n%sContent-Length: %zu\r\nConnection: close\r\n\r\n",
			c->query, c->host, c->port, c->authorization, body->n);
		add(&request, body->p, body->n);
		for (size_t sent = 0; sent < request.n && !problem;) {
			ssize_t n = send(fd, request.p + sent, request.n - sent, MSG_NOSIGNAL);
			if (n > 0) sent += n;
			else if (errno != EINTR) problem = errno == EAGAIN ? "timed out" : strerror(errno);
		}
		free(request.p);
		/* Read until the server closes or Content-Length bytes of body arrived. */
		char chunk[16384], *end;
		while (!problem && answer->n - head < length) {
			ssize_t n = wait_for(fd, POLLIN) ? recv(fd, chunk, sizeof chunk, 0) : -2;
			if (n == -2 || (n < 0 && errno != EINTR && errno != EAGAIN)) problem = n == -2 ? "timed out" : strerror(errno);
			if (n <= 0) {
				if (n == 0) break;
				continue;
			}
			add(answer, chunk, n);
			if (!head && (end = strstr(answer->p, "\r\n\r\n"))) {
				head = end + 4 - answer->p;
				const char *value = header(answer->p, "Content-Length");
				length = value && value < end ? strtoul(value, NULL, 10) : (size_t)-1;
			}
		}
		close(fd);
		if (!problem && (!head || sscanf(answer->p, "HTTP/%*s %d %127[^\r\n]", status, reason) < 1)) problem = "invalid HTTP answer";
	}
	if (problem)
		return fail(e, RFC_COMMUNICATION_FAILURE, strcmp(problem, "refused") ? "Connection to %s:%s failed: %s" : "Connection to %s:%s %s",
			c->host, c->port, problem);
	/* Only the body stays in the buffer. */
	const char *encoding = header(answer->p, "Transfer-Encoding");
	int chunked = encoding && encoding < answer->p + head && strncasecmp(encoding, "chunked", 7) == 0;
	size_t size = answer->n - head < length ? answer->n - head : length;
	memmove(answer->p, answer->p + head, size);
	answer->n = chunked ? dechunk(answer->p, size) : size;
	answer->p[answer->n] = 0;
	return RFC_OK;
}

/* --- SOAP calls */

/* Call a function module: the parsed answer (to free) and its FUNC.Response element. */
static RFC_RC soap_call(Conn *c, const char *function, const char *inner, xmlDocPtr *docp, xmlNodePtr *responsep, RFC_ERROR_INFO *e)
{
	Buf request = { 0 }, answer = { 0 };
	addf(&request, "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap-env:Envelope xmlns:soap-env=\"http://schemas.xmlsoap.org/soap/envelope/\">"
		"<soap-env:Body><rfc:%s xmlns:rfc=\"urn:sap-com:document:sap:rfc:functions\">%s</rfc:%s></soap-env:Body></soap-env:Envelope>",
		function, inner, function);
	int status = 0;
	char reason[128] = "";
	RFC_RC rc = http_post(c, &request, &status, reason, &answer, e);
	int options = XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING;
	xmlDocPtr doc = !rc && answer.n ? xmlReadMemory(answer.p, answer.n, "answer.xml", NULL, options) : NULL;
	free(request.p);
	free(answer.p);
	if (rc) return rc;
	xmlNodePtr root = doc ? xmlDocGetRootElement(doc) : NULL, body = NULL, top = NULL;
	if (root && is_named(root, "Envelope") && (body = child(root, "Body"))) top = first_element(body->children);
	if (top && is_named(top, "Fault")) {
		char *text = cell(top, "faultstring");
		rc = fail(e, RFC_ABAP_EXCEPTION, "%s", text);
		put16(e->key, 128, text);
		free(text);
	} else if (status != 200)
		rc = fail(e, status == 401 ? RFC_LOGON_FAILURE : RFC_COMMUNICATION_FAILURE, "HTTP %d %s", status, reason);
	else if (!top) rc = fail(e, RFC_COMMUNICATION_FAILURE, "Invalid SOAP answer to %s", function);
	if (rc) xmlFreeDoc(doc);
	*docp = rc ? NULL : doc;
	*responsep = top;
	return rc;
}

/* Descriptions are cached per URL and name for the library's lifetime. */
typedef struct Cached { struct Cached *next; char *key; Head *desc; } Cached;
static Cached *cache;
static pthread_mutex_t cache_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

/* The cached description of a kind and name, or desc added. */
static Head *cached(Conn *c, char kind, const char *name, Head *desc)
{
	Buf key = { 0 };
	addf(&key, "%c %s %s", kind, c->url, name);
	Cached *p = cache;
	while (p && strcmp(p->key, key.p)) p = p->next;
	if (p || !desc) {
		free(key.p);
		return p ? p->desc : NULL;
	}
	p = xalloc(sizeof *p);
	*p = (Cached){ cache, key.p, desc };
	return (cache = p)->desc;
}

/* Call a description function module: the table of its answer. */
static xmlNodePtr describe(Conn *c, const char *function, const char *import, const char *name, const char *table,
	xmlDocPtr *doc, RFC_ERROR_INFO *e)
{
	Buf in = { 0 };
	xmlNodePtr response;
	addf(&in, "<%s>", import);
	addesc(&in, name);
	addf(&in, "</%s><%s/>", import, table);
	RFC_RC rc = soap_call(c, function, in.p, doc, &response, e);
	free(in.p);
	return rc ? NULL : child(response, table);
}

/* A structure's description from RFC_GET_STRUCTURE_DEFINITION (cache locked). */
static TypeDesc *get_type(Conn *c, const char *name, RFC_ERROR_INFO *e)
{
	TypeDesc *t = (TypeDesc *)cached(c, 'T', name, NULL);
	xmlDocPtr doc = NULL;
	if (t) return t;
	xmlNodePtr fields = describe(c, "RFC_GET_STRUCTURE_DEFINITION", "TABNAME", name, "FIELDS", &doc, e);
	char *key = to8(e->key, -1);
	if (e->code == RFC_ABAP_EXCEPTION && strcmp(key, "NOT_FOUND") == 0)
		fail(e, RFC_NOT_FOUND, "type %s not found (NOT_FOUND)", name);
	free(key);
	if (e->code) return NULL;
	t = xalloc(sizeof *t);
	*t = (TypeDesc){ { MAGIC, K_TYPE }, xstrdup(name), 0, NULL, 0, 0 };
	EACH_ELEMENT(item, fields)
		t->count++;
	Field *f = t->fields = xalloc(t->count * sizeof(Field));
	EACH_ELEMENT(item, fields) {
		f->name = cell(item, "FIELDNAME");
		f->type = exid_type(cell_letter(item, "EXID"));
		f->sub = is_nested(f->type) ? &unknown_type : NULL;
		f->nucLength = cell_number(item, "INTLENGTH");
		f->ucLength = is_charlike(f->type) ? 2 * f->nucLength : f->nucLength;
		f->decimals = cell_number(item, "DECIMALS");
		f->nucOffset = t->nucLength;
		f->ucOffset = t->ucLength;
		t->nucLength += f->nucLength;
		t->ucLength += f++->ucLength;
	}
	xmlFreeDoc(doc);
	return (TypeDesc *)cached(c, 'T', name, &t->h);
}

/* A function's description from RFC_GET_FUNCTION_INTERFACE (cache locked). */
static FuncDesc *get_function(Conn *c, const char *name, RFC_ERROR_INFO *e)
{
	FuncDesc *d = (FuncDesc *)cached(c, 'F', name, NULL);
	xmlDocPtr doc = NULL;
	if (d) return d;
	xmlNodePtr params = describe(c, "RFC_GET_FUNCTION_INTERFACE", "FUNCNAME", name, "PARAMS", &doc, e);
	if (e->code) return NULL;
	d = xalloc(sizeof *d);
	*d = (FuncDesc){ { MAGIC, K_FDESC }, xstrdup(name), 0, NULL };
	EACH_ELEMENT(item, params)
		d->count++;
	d->params = xalloc(d->count * sizeof(Param));
	d->count = 0;
	EACH_ELEMENT(item, params) {
		const char *classes = "IECT", *at = strchr(classes, cell_letter(item, "PARAMCLASS"));
		if (!at || !*at || e->code) continue;
		Param *p = &d->params[d->count++];
		Field *f = &p->f;
		p->direction = (int[]){ 1, 2, 3, 7 }[at - classes];
		p->optional = cell_letter(item, "OPTIONAL") == 'X';
		f->name = cell(item, "PARAMETER");
		f->type = p->direction == 7 ? T_TABLE : exid_type(cell_letter(item, "EXID"));
		f->decimals = cell_number(item, "DECIMALS");
		f->nucLength = cell_number(item, "INTLENGTH");
		f->ucLength = is_charlike(f->type) ? 2 * f->nucLength : f->nucLength;
		char *tabname = cell(item, "TABNAME");
		if (is_nested(f->type) && (f->sub = get_type(c, tabname, e)))
			f->nucLength = f->sub->nucLength, f->ucLength = f->sub->ucLength;
		free(tabname);
	}
	xmlFreeDoc(doc);
	if (!e->code) return (FuncDesc *)cached(c, 'F', name, &d->h);
	for (unsigned i = 0; i < d->count; i++) free(d->params[i].f.name);
	free(d->params), free(d->name), free(d);
	return NULL;
}

/* === the library's calls */

API void *RfcOpenConnection(const RFC_CONNECTION_PARAMETER *params, unsigned count, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	enum { ASHOST, SYSNR, MSHOST, GWHOST, GWSERV, CLIENT, USER, PASSWD };
	static const char *names[] = { "ASHOST", "SYSNR", "MSHOST", "GWHOST", "GWSERV", "CLIENT", "USER", "PASSWD" };
	char *v[8] = { 0 };
	for (unsigned i = 0; params && i < count; i++) {
		char *name = params[i].name && params[i].value ? to8(params[i].name, -1) : xstrdup("");
		for (int k = 0; k < 8; k++)
			if (strcasecmp(name, names[k]) == 0) free(v[k]), v[k] = to8(params[i].value, -1);
		free(name);
	}
	for (int k = 0; k < 8; k++)
		if (!v[k]) v[k] = xstrdup("");
	const char *host = *v[GWHOST] ? v[GWHOST] : *v[ASHOST] ? v[ASHOST] : *v[MSHOST] ? v[MSHOST] : NULL;
	Conn *c = NULL;
	if (!host) fail(e, RFC_INVALID_PARAMETER, "No host given: set ASHOST, MSHOST or GWHOST.");
	else {
		Buf port = { 0 }, url = { 0 }, query = { 0 }, authorization = { 0 }, credentials = { 0 };
		xmlInitParser();
		if (*v[GWSERV] && !v[GWSERV][strspn(v[GWSERV], "0123456789")]) adds(&port, v[GWSERV]);
		else addf(&port, "%d", 3300 + atoi(v[SYSNR]));
		addf(&url, "http://%s:%s/sap/bc/soap/rfc", host, port.p);
		adds(&query, *v[CLIENT] ? "?sap-client=" : "");
		for (const char *p = v[CLIENT]; *p; p++) addf(&query, isalnum((unsigned char)*p) ? "%c" : "%%%02X", (unsigned char)*p);
		adds(&authorization, "");
		if (*v[USER]) {
			addf(&credentials, "%s:%s", v[USER], v[PASSWD]);
			adds(&authorization, "Authorization: Basic ");
			base64(&authorization, credentials.p);
			adds(&authorization, "\r\n");
			free(credentials.p);
		}
		c = xalloc(sizeof *c);
		*c = (Conn){ { MAGIC, K_CONN }, xstrdup(host), port.p, url.p, query.p, authorization.p };
		/* Check the system, as a logon would. */
		xmlDocPtr doc;
		xmlNodePtr response;
		if (soap_call(c, "RFC_PING", "", &doc, &response, e) == RFC_OK) xmlFreeDoc(doc);
		else free_handle(&c->h), c = NULL;
	}
	for (int k = 0; k < 8; k++) free(v[k]);
	return c;
}

API RFC_RC RfcCloseConnection(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(Head, c, h, K_CONN, "connection");
	free_handle(c);
	return RFC_OK;
}

/* A function's (or a type's) description by name, in upper case. */
static void *description(void *h, const SAP_UC *name, int function, RFC_ERROR_INFO *e)
{
	Conn *c = handle(h, K_CONN);
	if (!c) return bad_handle(e, "connection"), NULL;
	char *n = trim_right(to8(name, -1));
	for (char *p = n; *p; p++) *p = toupper((unsigned char)*p);
	pthread_mutex_lock(&cache_lock);
	void *d = function ? (void *)get_function(c, n, e) : (void *)get_type(c, n, e);
	pthread_mutex_unlock(&cache_lock);
	free(n);
	return d;
}

API void *RfcGetFunctionDesc(void *h, const SAP_UC *name, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	return description(h, name, 1, e);
}

API void *RfcGetTypeDesc(void *h, const SAP_UC *name, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	return description(h, name, 0, e);
}

#define COUNT_CALL(function, type, kind, what) \
	API RFC_RC function(void *h, unsigned *count, RFC_ERROR_INFO *e) \
	{ BEGIN(e); HANDLE(type, x, h, kind, what); if (count) *count = x->count; return RFC_OK; }
COUNT_CALL(RfcGetParameterCount, FuncDesc, K_FDESC, "function description")
COUNT_CALL(RfcGetFieldCount, TypeDesc, K_TYPE, "type description")
COUNT_CALL(RfcGetRowCount, Table, K_TABLE, "table")

API RFC_RC RfcGetParameterDescByIndex(void *h, unsigned index, RFC_PARAMETER_DESC *out, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(FuncDesc, d, h, K_FDESC, "function description");
	if (!out || index >= d->count) return fail(e, RFC_INVALID_PARAMETER, "Index %u out of range.", index);
	Param *p = &d->params[index];
	*out = (RFC_PARAMETER_DESC){ .type = p->f.type, .direction = p->direction, .nucLength = p->f.nucLength,
		.ucLength = p->f.ucLength, .decimals = p->f.decimals, .typeDescHandle = p->f.sub, .optional = p->optional };
	put16(out->name, 31, p->f.name);
	return RFC_OK;
}

API void *RfcCreateFunction(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	FuncDesc *d = handle(h, K_FDESC);
	if (!d) return bad_handle(e, "function description"), NULL;
	Function *f = xalloc(sizeof *f);
	*f = (Function){ { MAGIC, K_FUNC }, d, xalloc(d->count * sizeof(Value)) };
	/* Tables and structures are there from the start, empty. */
	for (unsigned i = 0; i < d->count; i++) {
		Head *sub;
		if (is_nested(d->params[i].f.type)) nested(&d->params[i].f, &f->values[i], d->params[i].f.type, &sub, e);
	}
	return f;
}

API RFC_RC RfcDestroyFunction(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(Head, f, h, K_FUNC, "function");
	free_handle(f);
	return RFC_OK;
}

API RFC_RC RfcInvoke(void *hc, void *hf, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(Conn, c, hc, K_CONN, "connection");
	HANDLE(Function, f, hf, K_FUNC, "function");
	/* Imports and changing parameters that were set, then all tables. */
	Buf in = { 0 };
	for (int k = 0; k < 3; k++)
		for (unsigned i = 0; i < f->desc->count; i++) {
			Param *p = &f->desc->params[i];
			if (p->direction == (int[]){ 1, 3, 7 }[k] && (p->direction == 7 || f->values[i].set || f->values[i].sub))
				write_elem(&in, &p->f, &f->values[i]);
		}
	xmlDocPtr doc;
	xmlNodePtr response;
	RFC_RC rc = soap_call(c, f->desc->name, in.p ? in.p : "", &doc, &response, e);
	free(in.p);
	if (rc) return rc;
	/* Exports, changing parameters and tables; absent tables stay as they are. */
	EACH_ELEMENT(n, response)
		for (unsigned i = 0; i < f->desc->count; i++)
			if (f->desc->params[i].direction != 1 && is_named(n, f->desc->params[i].f.name)) {
				read_elem(&f->desc->params[i].f, &f->values[i], n);
				break;
			}
	xmlFreeDoc(doc);
	return RFC_OK;
}

/* --- types, tables, structures */

API RFC_RC RfcGetFieldDescByIndex(void *h, unsigned index, RFC_FIELD_DESC *out, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(TypeDesc, t, h, K_TYPE, "type description");
	if (!out || index >= t->count) return fail(e, RFC_INVALID_PARAMETER, "Index %u out of range.", index);
	Field *f = &t->fields[index];
	*out = (RFC_FIELD_DESC){ .type = f->type, .nucLength = f->nucLength, .nucOffset = f->nucOffset,
		.ucLength = f->ucLength, .ucOffset = f->ucOffset, .decimals = f->decimals, .typeDescHandle = f->sub };
	put16(out->name, 31, f->name);
	return RFC_OK;
}

API RFC_RC RfcGetTypeLength(void *h, unsigned *nucLength, unsigned *ucLength, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(TypeDesc, t, h, K_TYPE, "type description");
	if (nucLength) *nucLength = t->nucLength;
	if (ucLength) *ucLength = t->ucLength;
	return RFC_OK;
}

API void *RfcDescribeType(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	Head *p = handle(h, 0);
	if (p && (p->kind == K_STRUCT || p->kind == K_TABLE)) return p->kind == K_STRUCT ? ((Struct *)p)->type : ((Table *)p)->type;
	if (p && p->kind == K_FUNC) fail(e, RFC_INVALID_PARAMETER, "A function has no type description.");
	else bad_handle(e, "data container");
	return NULL;
}

API void *RfcCreateTable(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	return handle(h, K_TYPE) ? (void *)new_table(h) : (bad_handle(e, "type description"), NULL);
}

API void *RfcCreateStructure(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	return handle(h, K_TYPE) ? (void *)new_struct(h) : (bad_handle(e, "type description"), NULL);
}

/* The nested table or structure of a container's field. */
static RFC_RC get_nested(void *h, const SAP_UC *name, int type, void **out, RFC_ERROR_INFO *e)
{
	Head *sub;
	if (out) *out = NULL;
	SLOT(h, name);
	if (!(rc = nested(f, v, type, &sub, e)) && out) *out = sub;
	return rc;
}

/* Replace a nested table or structure; the container owns it then. */
static RFC_RC set_nested(void *h, const SAP_UC *name, int type, void *value, RFC_ERROR_INFO *e)
{
	Head *sub = handle(value, type == T_TABLE ? K_TABLE : K_STRUCT);
	SLOT(h, name);
	if (f->type != type || sub == h)
		return fail(e, RFC_INVALID_PARAMETER, "field %s is not a %s", f->name, type == T_TABLE ? "table" : "structure");
	if (!sub) return bad_handle(e, type == T_TABLE ? "table" : "structure");
	if (v->sub && v->sub != sub) free_handle(v->sub);
	v->sub = sub;
	v->set = 1;
	return RFC_OK;
}

#define NESTED_CALL(function, helper, vtype, type) \
	API RFC_RC function(void *h, const SAP_UC *name, vtype value, RFC_ERROR_INFO *e) \
	{ BEGIN(e); return helper(h, name, type, value, e); }
NESTED_CALL(RfcGetTable, get_nested, void **, T_TABLE)
NESTED_CALL(RfcGetStructure, get_nested, void **, T_STRUCTURE)
NESTED_CALL(RfcSetTable, set_nested, void *, T_TABLE)
NESTED_CALL(RfcSetStructure, set_nested, void *, T_STRUCTURE)

API RFC_RC RfcDeleteAllRows(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(Table, t, h, K_TABLE, "table");
	delete_rows(t);
	return RFC_OK;
}

API void *RfcAppendNewRow(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	Table *t = handle(h, K_TABLE);
	return t ? append_row(t) : (bad_handle(e, "table"), NULL);
}

API RFC_RC RfcMoveToFirstRow(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(Table, t, h, K_TABLE, "table");
	t->current = 0;
	return t->count ? RFC_OK : fail(e, RFC_TABLE_MOVE_EOF, "The table is empty.");
}

API RFC_RC RfcMoveToNextRow(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	HANDLE(Table, t, h, K_TABLE, "table");
	if (t->current + 1 < t->count) {
		t->current++;
		return RFC_OK;
	}
	t->current = t->count;
	return fail(e, RFC_TABLE_MOVE_EOF, "No row after the last one.");
}

API void *RfcGetCurrentRow(void *h, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	Table *t = handle(h, K_TABLE);
	if (t && t->current < t->count) return t->rows[t->current];
	if (t) fail(e, RFC_TABLE_MOVE_EOF, "No current row.");
	else bad_handle(e, "table");
	return NULL;
}

/* --- field setters */

API RFC_RC RfcSetChars(void *h, const SAP_UC *name, const SAP_UC *value, unsigned length, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	SLOT(h, name);
	char *text = to8(value, value ? (long)length : 0);
	rc = set_text(f, v, text, e);
	free(text);
	return rc;
}

#define NUMBER_SETTER(function, ctype, integral) \
	API RFC_RC function(void *h, const SAP_UC *name, ctype value, RFC_ERROR_INFO *e) \
	{ BEGIN(e); return set_number(h, name, value, integral, e); }
NUMBER_SETTER(RfcSetInt, int, 1)
NUMBER_SETTER(RfcSetInt1, uint8_t, 1)
NUMBER_SETTER(RfcSetInt2, int16_t, 1)
NUMBER_SETTER(RfcSetFloat, double, 0)

/* Decimal floats are kept as raw bytes, only to come back out. */
static RFC_RC decf(void *h, const SAP_UC *name, int type, void *bytes, unsigned size, int set, RFC_ERROR_INFO *e)
{
	SLOT(h, name);
	if (f->type != type) return bad_value(e, f, "wrong type %d", f->type);
	if (set) store(v, bytes, size);
	else if (bytes) {
		memset(bytes, 0, size);
		memcpy(bytes, v->data ? v->data : "", v->len < size ? v->len : size);
	}
	return RFC_OK;
}

#define DECF_CALL(function, vtype, type, pointer, set) \
	API RFC_RC function(void *h, const SAP_UC *name, vtype value, RFC_ERROR_INFO *e) \
	{ BEGIN(e); return decf(h, name, type, pointer, type == T_DECF16 ? 8 : 16, set, e); }
DECF_CALL(RfcSetDecF16, int64_t, T_DECF16, &value, 1)
DECF_CALL(RfcSetDecF34, RFC_DECF34, T_DECF34, &value, 1)
DECF_CALL(RfcGetDecF16, int64_t *, T_DECF16, value, 0)
DECF_CALL(RfcGetDecF34, RFC_DECF34 *, T_DECF34, value, 0)

API RFC_RC RfcSetBytes(void *h, const SAP_UC *name, const uint8_t *value, unsigned length, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	SLOT(h, name);
	if (!is_bytes(f->type)) return bad_value(e, f, "wrong type %d", f->type);
	if (f->type == T_BYTE && length > f->nucLength)
		return bad_value(e, f, "value of %u bytes too long (%u)", length, f->nucLength);
	store(v, value ? (const char *)value : "", value ? length : 0);
	return RFC_OK;
}

/* --- field getters */

#define INT_GETTER(function, ctype, lo, hi) \
	API RFC_RC function(void *h, const SAP_UC *name, ctype *value, RFC_ERROR_INFO *e) \
	{ BEGIN(e); long long n; RFC_RC rc = get_int(h, name, lo, hi, &n, e); if (!rc && value) *value = (ctype)n; return rc; }
INT_GETTER(RfcGetInt, int, INT32_MIN, INT32_MAX)
INT_GETTER(RfcGetInt1, uint8_t, 0, 255)
INT_GETTER(RfcGetInt2, int16_t, -32768, 32767)

API RFC_RC RfcGetFloat(void *h, const SAP_UC *name, double *value, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	double d;
	SLOT(h, name);
	if (is_raw(f->type) || is_nested(f->type) || !parse_double(v->data ? v->data : "", &d))
		return bad_value(e, f, "value is not a number");
	if (value) *value = d;
	return RFC_OK;
}

/* A field's text: at most length - 1 characters and a terminator. */
API RFC_RC RfcGetString(void *h, const SAP_UC *name, SAP_UC *buffer, unsigned length, unsigned *stringLength, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	SLOT(h, name);
	if (f->type == T_DECF16 || f->type == T_DECF34 || is_nested(f->type)) return bad_value(e, f, "wrong type %d", f->type);
	char *text = text_of(f, v);
	unsigned cap = buffer && length ? length - 1 : 0, n = to16(text, buffer, cap);
	free(text);
	if (buffer && length) buffer[n < cap ? n : cap] = 0;
	if (stringLength) *stringLength = n;
	if (!buffer || n >= length) return fail(e, RFC_BUFFER_TOO_SMALL, "field %s: %u characters, buffer of %u", f->name, n, length);
	return RFC_OK;
}

/* The bytes of an X or y field. */
API RFC_RC RfcGetXString(void *h, const SAP_UC *name, uint8_t *buffer, unsigned length, unsigned *xstringLength, RFC_ERROR_INFO *e)
{
	BEGIN(e);
	SLOT(h, name);
	if (!is_bytes(f->type)) return bad_value(e, f, "wrong type %d", f->type);
	if (buffer && v->len) memcpy(buffer, v->data, v->len < length ? v->len : length);
	if (xstringLength) *xstringLength = v->len;
	if (v->len > length || (!buffer && v->len))
		return fail(e, RFC_BUFFER_TOO_SMALL, "field %s: %u bytes, buffer of %u", f->name, v->len, length);
	return RFC_OK;
}
