/*
 * Binds native CRT, Win32, COM Automation and MFC entry points and builds small helpers on them:
 * memory and interlocked wrappers, HRESULT throwing, copy and init routines for BSTR, VARIANT and
 * MFC/ATL structures read at fixed byte offsets, temporary buffers with a 128-byte inline area,
 * and wide-to-multibyte conversion. Number parsing takes a format object and follows the pointer
 * at its offset 4 to a FormatCultureInfo whose first field is a GCHandle. It then parses with that
 * culture's NumberFormat and turns any exception into a 0 result. Teardown frees that GCHandle and
 * swallows errors. Pointers are stored and moved as 32-bit ints throughout, so these layouts rely
 * on 4-byte pointers.
 */
using ATL;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module
{
	/// <summary>
	/// Every import below skips the runtime's unmanaged-code security demand and keeps its native
	/// signature. Parameters are raw pointers, so the caller owns lifetimes and buffer sizes.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void* malloc(uint p0);
	[SuppressUnmanagedCodeSecurity, DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void free(void* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern int _resetstkoflw();
	[SuppressUnmanagedCodeSecurity, DllImport("kernel32")]
	public static extern unsafe int InterlockedExchange(int* p0, int p1);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern uint GetACP();
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int GetLocaleInfoA(uint p0, uint p1, sbyte* p2, int p3);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern uint GetThreadLocale();
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int GetVersionExA(_OSVERSIONINFOA* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, ushort* p4, int p5);
	[SuppressUnmanagedCodeSecurity, DllImport("kernel32")]
	public static extern unsafe int WideCharToMultiByte(uint p0, uint p1, ushort* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);
	[SuppressUnmanagedCodeSecurity, DllImport("mfc140u")]
	public static extern void AfxThrowOleException(int p0);
	[SuppressUnmanagedCodeSecurity, DllImport("mfc140u")]
	public static extern void AfxThrowMemoryException();
	[SuppressUnmanagedCodeSecurity, DllImport("kernel32")]
	public static extern uint GetLastError();
	[SuppressUnmanagedCodeSecurity, DllImport("kernel32")]
	public static extern uint GetVersion();
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int lstrcmpiA(sbyte* p0, sbyte* p1);
	[SuppressUnmanagedCodeSecurity, DllImport("kernel32")]
	public static extern unsafe int lstrlenW(ushort* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe ushort* wcscpy(ushort* p0, ushort* p1);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int lstrlenA(sbyte* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe sbyte* CharLowerA(sbyte* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe sbyte* CharUpperA(sbyte* p0);
	[SpecialName, SuppressUnmanagedCodeSecurity, DllImport("mfc140u", CallingConvention = CallingConvention.ThisCall)]
	public static extern unsafe CStringT* StringConstruct(CStringT* p0);
	[SuppressUnmanagedCodeSecurity, DllImport("oleaut32")]
	public static extern unsafe uint SysStringByteLen(ushort* p0);
	[SuppressUnmanagedCodeSecurity, DllImport("oleaut32")]
	public static extern unsafe ushort* SysAllocStringByteLen(sbyte* p0, uint p1);
	[SuppressUnmanagedCodeSecurity, DllImport("oleaut32")]
	public static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);
	[SuppressUnmanagedCodeSecurity, DllImport("oleaut32")]
	public static extern unsafe int VariantChangeType(tagVARIANT* p0, tagVARIANT* p1, ushort p2, ushort p3);
	[SuppressUnmanagedCodeSecurity, DllImport("oleaut32")]
	public static extern unsafe int VariantClear(tagVARIANT* p0);
	[SuppressUnmanagedCodeSecurity, DllImport("oleaut32")]
	public static extern unsafe void VariantInit(tagVARIANT* p0);
	[SuppressUnmanagedCodeSecurity, DllImport("mfc140u")]
	public static extern unsafe IAtlStringMgr* AfxGetStringManager();
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe CStringT* StringAssign(CStringT* p0, ushort* p1);
	[SpecialName, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe CSimpleStringT* SimpleStringConstruct(CSimpleStringT* p0, IAtlStringMgr* p1);
	[SuppressUnmanagedCodeSecurity, DllImport("mfc140u", CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void delete(void* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe void ReleaseBlock(void* p0);
	[SpecialName, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe CStringT* StringConstruct(CStringT* p0, sbyte* p1);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool SimpleStringIsEmpty(CSimpleStringT* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe void StringDestroy(CStringT* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe CStringT* StringAssign(CStringT* p0, CStringT* p1);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int CompareStringA(uint p0, uint p1, sbyte* p2, int p3, sbyte* p4, int p5);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe uint GetEnvironmentVariableA(sbyte* p0, sbyte* p1, uint p2);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int GetStringTypeExA(uint p0, uint p1, sbyte* p2, int p3, ushort* p4);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe sbyte* SimpleStringGetString(CSimpleStringT* p0);
	[SpecialName, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe DBsFormatException* FormatExceptionConstruct(DBsFormatException* p0, sbyte* p1, sbyte* p2, sbyte* p3, sbyte* p4, uint p5, uint p6, uint p7, uint p8, uint p9, int p10);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe void* AllocateArray(uint p0);
	[SuppressUnmanagedCodeSecurity, DllImport("comsupp")]
	public static extern void _com_issue_error(int p0);
	[SuppressUnmanagedCodeSecurity, DllImport("kernel32")]
	public static extern unsafe int InterlockedIncrement(int* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
	[SuppressUnmanagedCodeSecurity, DllImport("mfc140u", CallingConvention = CallingConvention.Cdecl)]
	public static extern unsafe void* @new(uint p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern int __CxxQueryExceptionSize();
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int __CxxDetectRethrow(void* p0);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern void Terminate();
	[SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public static extern unsafe void ReportException(sbyte* p0, CException* p1, int p2);
	/// <summary>
	/// Returns null when malloc fails and raises nothing, unlike AllocateTempBufferHeap, which
	/// throws.
	/// </summary>
	public static unsafe void* Allocate(uint nBytes)
	{
		return Module.malloc(nBytes);
	}

	public static unsafe void FreeMemory(void* p)
	{
		Module.free(p);
	}

	/// <summary>
	/// The slot and the new value pass through InterlockedExchange as 32-bit ints, and the slot's
	/// previous content is returned as a pointer.
	/// </summary>
	public static unsafe void* InterlockedExchangePointer(void** pp, void* pNew)
	{
		return (void*)Module.InterlockedExchange((int*)pp, (int)pNew);
	}

	/// <summary>
	/// Always reports 3, whatever system it runs on.
	/// </summary>
	public static uint GetVersionFlags()
	{
		return 3u;
	}

	public static void ThrowHResult(int hr)
	{
		// The out-of-memory HRESULT goes to the MFC memory exception. That call throws, so
		// AfxThrowOleException is reached only for other codes.
		if (hr == -2147024882)
		{
			Module.AfxThrowMemoryException();
		}
		Module.AfxThrowOleException(hr);
	}

	public static void ThrowLastWin32Error()
	{
		uint lastError = Module.GetLastError();
		uint hr;
		// Zero, and values whose top bit is already set (HRESULT-shaped), pass through unchanged.
		if ((int)lastError <= 0)
		{
			hr = lastError;
		}
		else
		{
			// Positive Win32 codes keep their low 16 bits and gain the failure and Win32-facility
			// prefix, so error 5 becomes 0x80070005.
			hr = ((lastError & 65535u) | 2147942400u);
		}
		Module.ThrowHResult((int)hr);
	}

	public static unsafe void SelectPlatformThunk(void** ppThunk, void* pfnWin9x, void* pfnNT)
	{
		// The platform test runs only once: bit 0 of PlatformTestFlags records that IsWin9x
		// already holds the answer.
		if ((Module.PlatformTestFlags & 1u) == 0u)
		{
			Module.PlatformTestFlags |= 1u;
			// GetVersion sets its top bit on Windows 9x, so IsWin9x is true there and pfnWin9x is
			// chosen.
			Module.IsWin9x = ((Module.GetVersion() >> 31 & 1u) != 0u);
		}
		void* value;
		if (Module.IsWin9x)
		{
			value = pfnWin9x;
		}
		else
		{
			value = pfnNT;
		}
		// The chosen routine is stored atomically, so a concurrent caller sees either the old
		// pointer or the new one, never a torn value.
		Module.InterlockedExchange((int*)ppThunk, (int)value);
	}

	/// <summary>
	/// Copies the 8-byte span value as a single long.
	/// </summary>
	[SpecialName]
	public unsafe static CFileTimeSpan* CopyFileTimeSpan(CFileTimeSpan* p, CFileTimeSpan* span)
	{
		*(long*)p = *(long*)span;
		return p;
	}

	[SpecialName]
	public unsafe static CArchive* CopyArchive(CArchive* p, CArchive* arSrc)
	{
		// Constructs the string member that sits at byte offset 20 of p.
		Module.StringConstruct((CStringT*)((byte*)p + 20));
		return p;
	}

	[SpecialName]
	public unsafe static CDumpContext* CopyDumpContext(CDumpContext* p, CDumpContext* dcSrc)
	{
		return p;
	}

	[SpecialName]
	public unsafe static CComBSTR* CopyBstr(CComBSTR* p, CComBSTR* src)
	{
		int copy;
		// The BSTR pointer is the first 4 bytes. A null source yields a null copy without
		// allocating.
		uint source = (uint)(*(int*)src);
		if (source == 0u)
		{
			copy = 0;
		}
		else
		{
			// Copying by byte length keeps embedded nulls and odd byte counts that a
			// character-count copy would drop.
			copy = (int)Module.SysAllocStringByteLen((sbyte*)*(int*)src, Module.SysStringByteLen((ushort*)source));
		}
		*(int*)p = copy;
		// The copy has failed only when the source was non-null but the allocation returned null,
		// and that case throws out-of-memory.
		if (*(int*)src != 0 && copy == 0)
		{
			Module.ThrowHResult(-2147024882);
		}
		return p;
	}

	/// <summary>
	/// Returns a new BSTR that the caller must free, or null for a null source. An allocation
	/// failure also returns null instead of throwing.
	/// </summary>
	public unsafe static ushort* BstrCopy(CComBSTR* p)
	{
		uint bstr = (uint)(*(int*)p);
		if (bstr == 0u)
		{
			return null;
		}
		return Module.SysAllocStringByteLen((sbyte*)*(int*)p, Module.SysStringByteLen((ushort*)bstr));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool BstrIsNull(CComBSTR* p)
	{
		return *(int*)p == 0;
	}

	/// <summary>
	/// The type tag is set to VT_EMPTY (0) first because VariantCopy clears its destination before
	/// copying, and clearing uninitialised memory would release garbage.
	/// </summary>
	[SpecialName]
	public unsafe static CComVariant* CopyComVariant(CComVariant* p, CComVariant* varSrc)
	{
		*(short*)p = 0;
		int hr = Module.VariantCopy((tagVARIANT*)p, (tagVARIANT*)varSrc);
		// On failure the variant becomes VT_ERROR (10) with the HRESULT in its payload at offset
		// 8, so the copy holds the error instead of throwing.
		if (hr < 0)
		{
			*(short*)p = 10;
			*(int*)((byte*)p + 8) = hr;
		}
		return p;
	}

	/// <summary>
	/// Returns the HRESULT as is. p must already hold a valid variant, because VariantCopy releases
	/// its old contents.
	/// </summary>
	public unsafe static int ComVariantCopyFrom(CComVariant* p, tagVARIANT* pSrc)
	{
		return Module.VariantCopy((tagVARIANT*)p, pSrc);
	}

	/// <summary>
	/// Uses the same VT_ERROR fallback as CopyComVariant but does not reset p first, so p must
	/// already hold a valid variant.
	/// </summary>
	public unsafe static void ComVariantInternalCopy(CComVariant* p, tagVARIANT* pSrc)
	{
		int hr = Module.VariantCopy((tagVARIANT*)p, pSrc);
		if (hr < 0)
		{
			*(short*)p = 10;
			*(int*)((byte*)p + 8) = hr;
		}
	}

	public unsafe static double OleDateTimeToDouble(COleDateTime* p)
	{
		return *(double*)p;
	}

	public unsafe static void ClearOleVariant(COleVariant* p)
	{
		Module.VariantClear((tagVARIANT*)p);
	}

	/// <summary>
	/// Tags the variant as VT_DATE (7) and stores the date's double at offset 8. Any previous
	/// contents of p are overwritten without being cleared.
	/// </summary>
	[SpecialName]
	public unsafe static COleVariant* OleVariantFromDateTime(COleVariant* p, COleDateTime* timeSrc)
	{
		*(short*)p = 7;
		*(double*)((byte*)p + 8) = *(double*)timeSrc;
		return p;
	}

	/// <summary>
	/// Every Destroy* format routine here casts its object to _OutputFormat and hands it to
	/// DestroyOutputFormat.
	/// </summary>
	public unsafe static void DestroyDateTimeFormat(_DateTimeFormat* p)
	{
		Module.DestroyOutputFormat((_OutputFormat*)p);
	}

	/// <summary>
	/// An empty list is a head pointer of 0.
	/// </summary>
	[SpecialName]
	public unsafe static _ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* InitSafeAllocaList(_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* p)
	{
		*(int*)p = 0;
		return p;
	}

	public unsafe static void* SafeAllocaAllocate(_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* p, uint nRequestedSize)
	{
		// 8 extra bytes hold the node header, so a 100-byte request mallocs 108.
		_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode* node = (_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode*)Module.malloc(nRequestedSize + 8u);
		// Failure returns null rather than throwing, and the list stays unchanged.
		if (node == null)
		{
			return null;
		}
		*(int*)node = *(int*)p;
		*(int*)p = (int)node;
		// The new node is pushed at the head of the list, and the caller gets the address just
		// past its 8-byte header, the same address SafeAllocaNodeData computes.
		return (void*)((byte*)node + 8);
	}

	/// <summary>
	/// Starts with a null data pointer, so TempBufferAllocate or TempBufferAllocateBytes must run
	/// before the pointer is used.
	/// </summary>
	[SpecialName]
	public unsafe static CTempBuffer* InitTempBuffer(CTempBuffer* p)
	{
		*(int*)p = 0;
		return p;
	}

	public unsafe static void ReleaseTempBuffer(CTempBuffer* p)
	{
		// The first field points either at the inline area at offset 4 or at heap memory, and only
		// heap memory is freed. A buffer never allocated still holds 0, which reaches free(null),
		// a no-op.
		if (*(int*)p != (int)((byte*)p + 4))
		{
			Module.FreeTempBufferHeap(p);
		}
	}

	public unsafe static sbyte* TempBufferPointer(CTempBuffer* p)
	{
		return (sbyte*)*(int*)p;
	}

	public unsafe static sbyte* TempBufferAllocate(CTempBuffer* p, uint nElements)
	{
		// Requests above 128 go to the heap, which throws on failure. Smaller ones use the inline
		// area that starts 4 bytes into the object.
		if (nElements > 128u)
		{
			Module.AllocateTempBufferHeap(p, nElements);
		}
		else
		{
			*(int*)p = (int)((byte*)p + 4);
		}
		return (sbyte*)*(int*)p;
	}

	public unsafe static void ReleaseConversionBuffer(CW2AEX* p)
	{
		// Frees only a heap pointer, never the inline area at offset 4. A null pointer reaches
		// free(null), which does nothing.
		uint buffer = (uint)(*(int*)p);
		if (buffer != (uint)((byte*)p + 4))
		{
			Module.free((void*)buffer);
		}
	}

	public unsafe static sbyte* ConversionBufferPointer(CW2AEX* p)
	{
		return (sbyte*)*(int*)p;
	}

	/// <summary>
	/// Follows the same rule as TempBufferAllocate: 128 bytes or fewer stay inline, and 129 or more
	/// are heap-allocated.
	/// </summary>
	public unsafe static sbyte* TempBufferAllocateBytes(CTempBuffer* p, uint nBytes)
	{
		if (nBytes > 128u)
		{
			Module.AllocateTempBufferHeap(p, nBytes);
		}
		else
		{
			*(int*)p = (int)((byte*)p + 4);
		}
		return (sbyte*)*(int*)p;
	}

	public unsafe static void FreeTempBufferHeap(CTempBuffer* p)
	{
		Module.free((void*)*(int*)p);
	}

	public unsafe static void ConvertWideToMultiByte(CW2AEX* p, ushort* psz, uint nCodePage)
	{
		if (psz == null)
		{
			*(int*)p = 0;
		}
		else
		{
			// The length counts the terminator so the output ends null-terminated: "abc" gives 4
			// characters and an 8-byte output budget.
			int nLength = Module.lstrlenW(psz) + 1;
			int nBytes = nLength * 2;
			// Budgets above 128 bytes go to the heap. A 100-character string needs 202 bytes and
			// is malloc'd, and a null result throws out-of-memory.
			if (nBytes > 128)
			{
				void* ptr = Module.malloc((uint)nBytes);
				*(int*)p = (int)ptr;
				if (ptr == null)
				{
					Module.ThrowHResult(-2147024882);
				}
			}
			// For 128 bytes or fewer the destination is whatever p's first field already points
			// at, so that pointer must reference usable storage before the call. A zero return
			// means the conversion failed, and the error is thrown from GetLastError.
			if (Module.WideCharToMultiByte(nCodePage, 0u, psz, nLength, (sbyte*)*(int*)p, nBytes, null, null) == 0)
			{
				Module.ThrowLastWin32Error();
			}
		}
	}

	public unsafe static IAtlStringMgr* GetStringManager()
	{
		return Module.AfxGetStringManager();
	}

	/// <summary>
	/// Data starts 8 bytes after the node header, matching the offset SafeAllocaAllocate hands out.
	/// </summary>
	public unsafe static void* SafeAllocaNodeData(_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode* p)
	{
		return (void*)((byte*)p + 8);
	}

	/// <summary>
	/// Throws instead of returning null, and on failure p is left unchanged.
	/// </summary>
	public unsafe static void AllocateTempBufferHeap(CTempBuffer* p, uint nBytes)
	{
		sbyte* ptr = (sbyte*)Module.malloc(nBytes);
		if (ptr == null)
		{
			Module.ThrowHResult(-2147024882);
		}
		*(int*)p = (int)ptr;
	}

	public unsafe static void DestroyDateTimeFormatInfo(_DateTimeFormatInfo* p)
	{
		Module.DestroyOutputFormat((_OutputFormat*)p);
	}

	/// <summary>
	/// Only negative HRESULTs count as failures, so S_FALSE and other positive codes pass silently.
	/// </summary>
	public static void CheckComError(int hr)
	{
		if (hr < 0)
		{
			Module._com_issue_error(hr);
		}
	}

	[SpecialName]
	public unsafe static _bstr_t* CopyBstrT(_bstr_t* p, _bstr_t* s)
	{
		// A _bstr_t holds one pointer to shared data whose reference count lives at offset 8.
		// Copying shares that data and bumps the count, while a null pointer stays null with no
		// count touched.
		int data = *(int*)s;
		*(int*)p = data;
		if (data != 0)
		{
			Module.InterlockedIncrement((int*)(data + 8));
		}
		return p;
	}

	public unsafe static void AddRefBstrT(_bstr_t* p)
	{
		uint data = (uint)(*(int*)p);
		if (data != 0u)
		{
			Module.InterlockedIncrement((int*)(data + 8u));
		}
	}

	/// <summary>
	/// Returns the count read after the increment, so a count of 1 returns 2.
	/// </summary>
	public unsafe static uint DataAddRef(_bstr_t.Data_t* p)
	{
		int* refCount = (int*)((byte*)p + 8);
		Module.InterlockedIncrement(refCount);
		return (uint)(*refCount);
	}

	[SpecialName]
	public unsafe static _variant_t* InitVariantT(_variant_t* p)
	{
		Module.VariantInit((tagVARIANT*)p);
		return p;
	}

	[SpecialName]
	public unsafe static _variant_t* CopyVariantT(_variant_t* p, _variant_t* varSrc)
	{
		// VariantInit gives VariantCopy an empty destination to clear. A failed copy then throws
		// through _com_issue_error, instead of storing VT_ERROR the way CopyComVariant does.
		Module.VariantInit((tagVARIANT*)p);
		int hr = Module.VariantCopy((tagVARIANT*)p, (tagVARIANT*)varSrc);
		if (hr < 0)
		{
			Module._com_issue_error(hr);
		}
		return p;
	}

	public unsafe static void ChangeVariantType(_variant_t* p, ushort vartype, _variant_t* pSrc)
	{
		// A null source means the conversion happens in place.
		if (pSrc == null)
		{
			pSrc = p;
		}
		// An in-place call whose variant already has the target type (its first ushort) is
		// skipped. Otherwise VariantChangeType runs with no flags, and a failure throws.
		if (p != pSrc || vartype != *(ushort*)p)
		{
			int hr = Module.VariantChangeType((tagVARIANT*)p, (tagVARIANT*)pSrc, 0, vartype);
			if (hr < 0)
			{
				Module._com_issue_error(hr);
			}
		}
	}

	/// <summary>
	/// Unlike ClearOleVariant, a failing clear throws.
	/// </summary>
	public unsafe static void ClearVariantT(_variant_t* p)
	{
		int hr = Module.VariantClear((tagVARIANT*)p);
		if (hr < 0)
		{
			Module._com_issue_error(hr);
		}
	}

	public unsafe static void DestroyNumberFormat(_NumberFormat* p)
	{
		Module.DestroyOutputFormat((_OutputFormat*)p);
	}

	/// <summary>
	/// Resolves the culture through GetFormatCulture and GetCulture, then parses the text from
	/// PrepareNumber as Int64 and returns 1 on success. Any exception, such as malformed text or
	/// overflow, returns 0 and leaves *toLongLong unwritten.
	/// </summary>
	public unsafe static int StringToNumber(_NumberFormat* p, sbyte* fromString, long* toLongLong)
	{
		int result;
		try
		{
			System.Globalization.NumberFormatInfo numberFormat = Module.GetCulture(Module.GetFormatCulture((_OutputFormat*)p)).NumberFormat;
			*toLongLong = Convert.ToInt64(Module.PrepareNumber(fromString), numberFormat);
			result = 1;
		}
		catch (Exception)
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Follows the same path as the Int64 overload but parses 32 bits: "2147483648" overflows and
	/// returns 0. Integer parsing also rejects group separators, so "1,000" fails in a culture that
	/// groups with commas.
	/// </summary>
	public unsafe static int StringToNumber(_NumberFormat* p, sbyte* fromString, int* toLong)
	{
		int result;
		try
		{
			System.Globalization.NumberFormatInfo numberFormat = Module.GetCulture(Module.GetFormatCulture((_OutputFormat*)p)).NumberFormat;
			*toLong = Convert.ToInt32(Module.PrepareNumber(fromString), numberFormat);
			result = 1;
		}
		catch (Exception)
		{
			result = 0;
		}
		return result;
	}

	public unsafe static int StringToNumber(_NumberFormat* p, sbyte* fromString, double* toDouble)
	{
		try
		{
			System.Globalization.NumberFormatInfo numberFormat = Module.GetCulture(Module.GetFormatCulture((_OutputFormat*)p)).NumberFormat;
			*toDouble = Convert.ToDouble(Module.PrepareNumber(fromString), numberFormat);
		}
		catch (Exception)
		{
			return 0;
		}
		return 1;
	}

	/// <summary>
	/// Single parsing follows the same culture rules as the double overload. On .NET Framework,
	/// text outside float range throws and yields 0.
	/// </summary>
	public unsafe static int StringToNumber(_NumberFormat* p, sbyte* fromString, float* toFloat)
	{
		try
		{
			System.Globalization.NumberFormatInfo numberFormat = Module.GetCulture(Module.GetFormatCulture((_OutputFormat*)p)).NumberFormat;
			*toFloat = Convert.ToSingle(Module.PrepareNumber(fromString), numberFormat);
		}
		catch (Exception)
		{
			return 0;
		}
		return 1;
	}

	public unsafe static void DestroyNumberFormatInfo(_NumberFormatInfo* p)
	{
		Module.DestroyOutputFormat((_OutputFormat*)p);
	}

	/// <summary>
	/// Runs teardown, then frees the object's memory only when bit 0 of s is set. p is returned
	/// either way, so it must not be used after a freeing call.
	/// </summary>
	public unsafe static void* DeleteFormatCultureInfo(FormatCultureInfo* p, uint s)
	{
		Module.DestroyFormatCultureInfo(p);
		if ((s & 1u) != 0u)
		{
			Module.delete((void*)p);
		}
		return (void*)p;
	}

	public unsafe static FormatCultureInfo* GetFormatCulture(_OutputFormat* p)
	{
		// The culture pointer is the 4-byte field at offset 4 of any format object.
		return (FormatCultureInfo*)*(int*)((byte*)p + 4);
	}

	public unsafe static void DestroyFormatCultureInfo(FormatCultureInfo* p)
	{
		try
		{
			// The first field is a GCHandle value, and freeing it lets the collector reclaim the
			// culture object. A zero handle throws InvalidOperationException on conversion, and
			// any exception is swallowed so teardown never propagates one.
			GCHandle gchandle = (GCHandle)new IntPtr(*(int*)p);
			gchandle.Free();
		}
		catch (Exception)
		{
		}
	}
}
