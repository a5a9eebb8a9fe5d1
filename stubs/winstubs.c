/*
 * Stand-in for the Windows, CRT and MFC functions that part 002's Module calls, which don't exist
 * off Windows. Part 002's .dll.config maps those libraries and entry names here. It keeps the
 * 32-bit layout Module reads: every block it hands out lies below 2 GB, so that Module's 4-byte
 * slots hold the pointers.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <sys/mman.h>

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
