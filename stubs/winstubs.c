/*
 * Stand-in for the Windows, CRT and MFC functions that part 002's Module calls, which don't exist
 * off Windows. Part 002's .dll.config maps those libraries and entry names here. It keeps the
 * 32-bit layout Module reads: every block it hands out lies below 2 GB, so that Module's 4-byte
 * slots hold the pointers.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <math.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/mman.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define CP_UTF8 65001
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define DISP_E_TYPEMISMATCH ((int32_t)0x80020005)
#define DISP_E_BADVARTYPE ((int32_t)0x80020008)
#define DISP_E_OVERFLOW ((int32_t)0x8002000A)
enum { VT_EMPTY = 0, VT_I2 = 2, VT_I4 = 3, VT_R4 = 4, VT_R8 = 5, VT_DATE = 7, VT_BSTR = 8,
	VT_ERROR = 10, VT_BOOL = 11, VT_I1 = 16, VT_UI1 = 17, VT_UI2 = 18, VT_UI4 = 19, VT_INT = 22,
	VT_UINT = 23 };

/* The 16-byte VARIANT of the 32-bit layout: the type tag, then the value at offset 8. */
typedef struct {
	uint16_t vt, reserved[3];
	union { int8_t i1; uint8_t ui1; int16_t i2; uint16_t ui2; int32_t i4; uint32_t ui4;
		float r4; double r8; uint32_t bstr; } v;
} VARIANT;

/* Mono's embedding API, exported by the mono executable that runs the managed caller. */
extern void *mono_get_corlib(void);
extern void *mono_exception_from_name_msg(void *image, const char *name_space, const char *name, const char *msg);
extern void *mono_get_exception_class(void);
extern void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
extern void *mono_runtime_invoke(void *method, void *obj, void **params, void **exc);
extern void *mono_get_exception_out_of_memory(void);
extern void mono_raise_exception(void *exception);

static __thread uint32_t last_error;

/* Each block is a mapping of its own; its first 16 bytes keep the mapping's length. */
#define HEADER 16

static void *low_map(size_t length)
{
#ifdef MAP_32BIT
	void *p = mmap(NULL, length, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
	return p == MAP_FAILED ? NULL : p;
#else
	/* No MAP_32BIT (arm64): try low addresses in turn until one is free. */
	static uintptr_t next = 0x10000000u;
	size_t step = (length + 0xffffu) & ~(size_t)0xffffu;
	for (size_t tried = 0; tried < 0x70000000u; tried += step) {
		uintptr_t at = __atomic_fetch_add(&next, step, __ATOMIC_RELAXED);
		if (at + step > 0x80000000u) {
			__atomic_store_n(&next, 0x10000000u, __ATOMIC_RELAXED);
			continue;
		}
		void *p = mmap((void *)at, length, PROT_READ | PROT_WRITE,
			MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
		if (p != MAP_FAILED)
			return p;
		if (errno != EEXIST)
			return NULL;
	}
	return NULL;
#endif
}

/* malloc and operator new. */
void *stub_malloc(uint32_t size)
{
	size_t length = (size_t)size + HEADER;
	char *p = low_map(length);
	if (p == NULL)
		return NULL;
	*(size_t *)p = length;
	return p + HEADER;
}

/* free and operator delete; a null pointer does nothing. */
void stub_free(void *block)
{
	if (block == NULL)
		return;
	char *p = (char *)block - HEADER;
	munmap(p, *(size_t *)p);
}

int32_t InterlockedExchange(int32_t *target, int32_t value)
{
	return __atomic_exchange_n(target, value, __ATOMIC_SEQ_CST);
}

int32_t InterlockedIncrement(int32_t *addend)
{
	return __atomic_add_fetch(addend, 1, __ATOMIC_SEQ_CST);
}

/* An NT-style version, 6.2 build 9200: the top bit, set on Windows 9x, is clear. */
uint32_t GetVersion(void)
{
	return (9200u << 16) | (2u << 8) | 6u;
}

/* The last error that this stand-in's own functions set on this thread. */
uint32_t GetLastError(void)
{
	return last_error;
}

int32_t lstrlenW(const uint16_t *text)
{
	int32_t n = 0;
	while (text != NULL && text[n] != 0)
		n++;
	return n;
}

static int utf8(uint32_t c, char *out)
{
	if (c < 0x80) {
		out[0] = (char)c;
		return 1;
	}
	if (c < 0x800) {
		out[0] = (char)(0xC0 | c >> 6);
		out[1] = (char)(0x80 | (c & 0x3F));
		return 2;
	}
	if (c < 0x10000) {
		out[0] = (char)(0xE0 | c >> 12);
		out[1] = (char)(0x80 | (c >> 6 & 0x3F));
		out[2] = (char)(0x80 | (c & 0x3F));
		return 3;
	}
	out[0] = (char)(0xF0 | c >> 18);
	out[1] = (char)(0x80 | (c >> 12 & 0x3F));
	out[2] = (char)(0x80 | (c >> 6 & 0x3F));
	out[3] = (char)(0x80 | (c & 0x3F));
	return 4;
}

/*
 * UTF-16 to UTF-8 for CP_UTF8, else one byte a character ('?' above 0xFF). A size of 0 asks for
 * the length; output that does not fit returns 0 with ERROR_INSUFFICIENT_BUFFER.
 */
int32_t WideCharToMultiByte(uint32_t codePage, uint32_t flags, const uint16_t *wide, int32_t wideLength,
	char *out, int32_t outSize, const char *defaultChar, int32_t *usedDefault)
{
	if (wideLength < 0)
		wideLength = lstrlenW(wide) + 1;
	int32_t written = 0;
	for (int32_t i = 0; i < wideLength; i++) {
		uint32_t c = wide[i];
		char bytes[4];
		int n = 1;
		if (codePage != CP_UTF8) {
			bytes[0] = c < 0x100 ? (char)c : '?';
		} else {
			if (c >= 0xD800 && c < 0xDC00 && i + 1 < wideLength && wide[i + 1] >= 0xDC00 && wide[i + 1] < 0xE000)
				c = 0x10000 + ((c - 0xD800) << 10) + (wide[++i] - 0xDC00u);
			else if (c >= 0xD800 && c < 0xE000)
				c = 0xFFFD;
			n = utf8(c, bytes);
		}
		if (outSize != 0) {
			if (written + n > outSize) {
				last_error = ERROR_INSUFFICIENT_BUFFER;
				return 0;
			}
			memcpy(out + written, bytes, n);
		}
		written += n;
	}
	return written;
}

/* A BSTR: its byte length in the 4 bytes before the data, and a wide null after it. */
uint16_t *SysAllocStringByteLen(const char *text, uint32_t length)
{
	char *p = stub_malloc(length + 6);
	if (p == NULL)
		return NULL;
	*(uint32_t *)p = length;
	if (text != NULL)
		memcpy(p + 4, text, length);
	p[length + 4] = p[length + 5] = 0;
	return (uint16_t *)(p + 4);
}

uint32_t SysStringByteLen(const uint16_t *bstr)
{
	return bstr == NULL ? 0 : ((const uint32_t *)bstr)[-1];
}

static void SysFreeString(uint32_t bstr)
{
	if (bstr != 0)
		stub_free((char *)(uintptr_t)bstr - 4);
}

/* Types whose value is held in the VARIANT itself, copied as they are. */
static int plain(uint16_t vt)
{
	return vt <= VT_DATE || vt == VT_ERROR || vt == VT_BOOL || (vt >= VT_I1 && vt <= VT_UINT);
}

void VariantInit(VARIANT *v)
{
	v->vt = VT_EMPTY;
}

int32_t VariantClear(VARIANT *v)
{
	if (v->vt == VT_BSTR)
		SysFreeString(v->v.bstr);
	else if (!plain(v->vt))
		return DISP_E_BADVARTYPE;
	v->vt = VT_EMPTY;
	return 0;
}

/* Clears the destination, then copies the source; a BSTR is copied deeply. */
int32_t VariantCopy(VARIANT *dest, const VARIANT *src)
{
	if (src->vt != VT_BSTR && !plain(src->vt))
		return DISP_E_BADVARTYPE;
	int32_t hr = VariantClear(dest);
	if (hr < 0)
		return hr;
	*dest = *src;
	if (src->vt == VT_BSTR && src->v.bstr != 0) {
		const uint16_t *bstr = (const uint16_t *)(uintptr_t)src->v.bstr;
		uint16_t *copy = SysAllocStringByteLen((const char *)bstr, SysStringByteLen(bstr));
		if (copy == NULL) {
			dest->vt = VT_EMPTY;
			return E_OUTOFMEMORY;
		}
		dest->v.bstr = (uint32_t)(uintptr_t)copy;
	}
	return 0;
}

static int read_number(const VARIANT *v, double *value)
{
	switch (v->vt) {
	case VT_I1: *value = v->v.i1; return 1;
	case VT_UI1: *value = v->v.ui1; return 1;
	case VT_I2: *value = v->v.i2; return 1;
	case VT_UI2: *value = v->v.ui2; return 1;
	case VT_I4: case VT_INT: *value = v->v.i4; return 1;
	case VT_UI4: case VT_UINT: *value = v->v.ui4; return 1;
	case VT_R4: *value = v->v.r4; return 1;
	case VT_R8: case VT_DATE: *value = v->v.r8; return 1;
	}
	return 0;
}

static int32_t write_number(VARIANT *v, uint16_t vt, double value)
{
	double whole = nearbyint(value);
	VARIANT result = { vt };
	switch (vt) {
	case VT_I1: if (whole < -128 || whole > 127) return DISP_E_OVERFLOW; result.v.i1 = (int8_t)whole; break;
	case VT_UI1: if (whole < 0 || whole > 255) return DISP_E_OVERFLOW; result.v.ui1 = (uint8_t)whole; break;
	case VT_I2: if (whole < -32768 || whole > 32767) return DISP_E_OVERFLOW; result.v.i2 = (int16_t)whole; break;
	case VT_UI2: if (whole < 0 || whole > 65535) return DISP_E_OVERFLOW; result.v.ui2 = (uint16_t)whole; break;
	case VT_I4: case VT_INT:
		if (whole < -2147483648.0 || whole > 2147483647.0) return DISP_E_OVERFLOW;
		result.v.i4 = (int32_t)whole;
		break;
	case VT_UI4: case VT_UINT:
		if (whole < 0 || whole > 4294967295.0) return DISP_E_OVERFLOW;
		result.v.ui4 = (uint32_t)whole;
		break;
	case VT_R4: result.v.r4 = (float)value; break;
	case VT_R8: case VT_DATE: result.v.r8 = value; break;
	default: return DISP_E_TYPEMISMATCH;
	}
	*v = result;
	return 0;
}

/* Converts between the numeric types and VT_DATE; anything else is a type mismatch. */
int32_t VariantChangeType(VARIANT *dest, const VARIANT *src, uint16_t flags, uint16_t vt)
{
	double value;
	if (src->vt == vt && dest != src)
		return VariantCopy(dest, src);
	if (!read_number(src, &value))
		return DISP_E_TYPEMISMATCH;
	if (dest != src) {
		int32_t hr = VariantClear(dest);
		if (hr < 0)
			return hr;
	}
	return write_number(dest, vt, value);
}

/*
 * The one string manager and its empty string: a CStringData header (manager, length, allocated
 * length, references) and a wide null, below 2 GB. Module never calls the manager's methods, so
 * its vtable slot stays empty.
 */
static uint32_t *nil_string(void)
{
	static uint32_t *nil;
	uint32_t *p = __atomic_load_n(&nil, __ATOMIC_ACQUIRE);
	if (p == NULL) {
		uint32_t *manager = stub_malloc(4), *data = stub_malloc(20);
		manager[0] = 0;
		data[0] = (uint32_t)(uintptr_t)manager;
		data[1] = data[2] = data[4] = 0;
		data[3] = 2;
		if (__atomic_compare_exchange_n(&nil, &p, data, 0, __ATOMIC_ACQ_REL, __ATOMIC_ACQUIRE))
			p = data;
		else {
			stub_free(manager);
			stub_free(data);
		}
	}
	return p;
}

void *AfxGetStringManager(void)
{
	return (void *)(uintptr_t)nil_string()[0];
}

/* Constructs an empty CString: its pointer is the empty string's data. */
uint32_t *StringConstruct(uint32_t *string)
{
	*string = (uint32_t)(uintptr_t)(nil_string() + 4);
	return string;
}

void AfxThrowMemoryException(void)
{
	mono_raise_exception(mono_get_exception_out_of_memory());
}

/* Raises a COMException carrying the HRESULT to the managed caller. */
void AfxThrowOleException(int32_t hr)
{
	char message[64];
	snprintf(message, sizeof message, "Exception from HRESULT: 0x%08X", (uint32_t)hr);
	void *exception = mono_exception_from_name_msg(mono_get_corlib(), "System.Runtime.InteropServices",
		"COMException", message);
	void *set = mono_class_get_method_from_name(mono_get_exception_class(), "set_HResult", 1);
	void *args[] = { &hr };
	mono_runtime_invoke(set, exception, args, NULL);
	mono_raise_exception(exception);
}

void _com_issue_error(int32_t hr)
{
	AfxThrowOleException(hr);
}
