/*
 * Calls Module's ATL, MFC and COM helpers on native objects in Module-allocated memory, reading
 * and writing fields at the native byte offsets. The tests cover BSTR and _bstr_t copies and
 * reference counts, and variant copy, clear and type change. They also cover the temp buffer, the
 * safe-alloca list, wide-to-multibyte conversion, the mapping of HRESULTs to exceptions, and small
 * platform and object copies.
 */
using ATL;
using System;
using System.Runtime.InteropServices;
using Xunit;

// Part 002's ATL/MFC helpers as the native side calls them, native objects from Module.Allocate.
public unsafe class HelperTests
{
	/// <summary>
	/// BadType is a tag that no copy routine accepts, and it drives the failure paths.
	/// </summary>
	const int VT_I4 = 3, VT_R8 = 5, VT_DATE = 7, VT_BSTR = 8, VT_ERROR = 10, BadType = 0x7FFF;

	static T* New<T>() where T : unmanaged
	{
		return (T*)Module.Allocate((uint)sizeof(T));
	}

	static ushort* Bstr(string text)
	{
		// The byte length is twice the character count because the text is UTF-16, so héllo takes
		// 10 bytes.
		fixed (char* c = text) return Module.SysAllocStringByteLen((sbyte*)c, (uint)text.Length * 2);
	}

	static string Text(int bstr)
	{
		// Reads the BSTR back by its stored byte length halved, not up to a terminator.
		return new string((char*)bstr, 0, (int)Module.SysStringByteLen((ushort*)bstr) / 2);
	}

	/// <summary>
	/// Writes only the two fields these tests use: the type tag at offset 0 and a 32-bit value at
	/// offset 8.
	/// </summary>
	static void SetVariant(void* v, int vt, int value)
	{
		*(short*)v = (short)vt;
		*(int*)((byte*)v + 8) = value;
	}

	static void AssertComError(int hr, Action call)
	{
		Assert.Equal(hr, Assert.Throws<COMException>(call).ErrorCode);
	}

	[Fact]
	public void BstrCopies()
	{
		CComBSTR* src = New<CComBSTR>(), copy = New<CComBSTR>();
		*(int*)src = (int)Bstr("héllo");
		Module.CopyBstr(copy, src);
		// CopyBstr allocates a new string instead of sharing the pointer, and the non-ASCII text
		// survives the copy.
		Assert.NotEqual(*(int*)src, *(int*)copy);
		Assert.Equal("héllo", Text(*(int*)copy));
		Assert.Equal("héllo", Text((int)Module.BstrCopy(src)));
		Assert.False(Module.BstrIsNull(copy));

		_bstr_t.Data_t* data = (_bstr_t.Data_t*)Module.Allocate(12);
		*(int*)((byte*)data + 8) = 1;
		_bstr_t* a = New<_bstr_t>(), b = New<_bstr_t>();
		*(int*)a = (int)data;
		Module.CopyBstrT(b, a);
		Assert.Equal((int)data, *(int*)b);
		Module.AddRefBstrT(b);
		// The count starts at 1 at offset 8, and CopyBstrT shares the pointer. The copy and
		// AddRefBstrT together raise the count to 3, so this call returns 4.
		Assert.Equal(4u, Module.DataAddRef(data));
	}

	[Fact]
	public void NullBstrsStayNull()
	{
		CComBSTR* src = New<CComBSTR>(), copy = New<CComBSTR>();
		*(int*)src = 0;
		*(int*)copy = 1;
		Module.CopyBstr(copy, src);
		Assert.Equal(0, *(int*)copy);
		Assert.True(Module.BstrIsNull(copy));
		Assert.True(Module.BstrCopy(src) == null);
		_bstr_t* a = New<_bstr_t>(), b = New<_bstr_t>();
		*(int*)a = 0;
		Module.CopyBstrT(b, a);
		Module.AddRefBstrT(b);
		Assert.Equal(0, *(int*)b);
	}

	[Fact]
	public void VariantsAndDates()
	{
		CComVariant* src = New<CComVariant>(), copy = New<CComVariant>();
		SetVariant(src, VT_BSTR, (int)Bstr("text"));
		Module.CopyComVariant(copy, src);
		Assert.Equal(VT_BSTR, *(short*)copy);
		// A BSTR variant is deep-copied: the copy has the same tag and the same text behind a
		// different string pointer.
		Assert.NotEqual(*(int*)((byte*)src + 8), *(int*)((byte*)copy + 8));
		Assert.Equal("text", Text(*(int*)((byte*)copy + 8)));
		SetVariant(src, VT_I4, 42);
		Assert.Equal(0, Module.ComVariantCopyFrom(copy, (tagVARIANT*)src));
		Module.ComVariantInternalCopy(copy, (tagVARIANT*)src);
		Assert.Equal(42, *(int*)((byte*)copy + 8));
		// After clearing, the tag is 0, which marks an empty variant.
		Module.ClearOleVariant((COleVariant*)copy);
		Assert.Equal(0, *(short*)copy);

		COleDateTime* date = New<COleDateTime>();
		*(double*)date = 46380.5;
		COleVariant* ole = New<COleVariant>();
		Module.OleVariantFromDateTime(ole, date);
		Assert.Equal(VT_DATE, *(short*)ole);
		Assert.Equal(46380.5, *(double*)((byte*)ole + 8));
		Assert.Equal(46380.5, Module.OleDateTimeToDouble(date));

		_variant_t* v = Module.InitVariantT(New<_variant_t>()), w = New<_variant_t>();
		Assert.Equal(0, *(short*)v);
		Module.CopyVariantT(w, (_variant_t*)ole);
		// Given a source, the converted value lands in v, so the date 46380.5 becomes 46380. Given
		// null, v converts in place, here from VT_I4 46380 to VT_R8 46380.0.
		Module.ChangeVariantType(v, VT_I4, w);
		Assert.Equal(46380, *(int*)((byte*)v + 8));
		Module.ChangeVariantType(v, VT_R8, null);
		Assert.Equal(VT_R8, *(short*)v);
		Assert.Equal(46380.0, *(double*)((byte*)v + 8));
		Module.ClearVariantT(v);
		Assert.Equal(0, *(short*)v);
	}

	[Fact]
	public void VariantFailures()
	{
		CComVariant* bad = New<CComVariant>(), copy = New<CComVariant>();
		SetVariant(bad, BadType, 0);
		// A CComVariant copy reports a bad type inside the target, as VT_ERROR holding the
		// HRESULT. The _variant_t copy and clear throw that same HRESULT instead.
		Module.CopyComVariant(copy, bad);
		Assert.Equal(VT_ERROR, *(short*)copy);
		Assert.Equal(unchecked((int)0x80020008), *(int*)((byte*)copy + 8));
		_variant_t* v = New<_variant_t>();
		AssertComError(unchecked((int)0x80020008), () => Module.CopyVariantT(v, (_variant_t*)bad));
		AssertComError(unchecked((int)0x80020008), () => Module.ClearVariantT((_variant_t*)bad));

		// In place to the type already held does nothing; a BSTR to a number does not convert.
		SetVariant(v, VT_BSTR, (int)Bstr("7"));
		Module.ChangeVariantType(v, VT_BSTR, null);
		Assert.Equal("7", Text(*(int*)((byte*)v + 8)));
		AssertComError(unchecked((int)0x80020005), () => Module.ChangeVariantType(v, VT_I4, null));
	}

	[Fact]
	public void ScratchMemoryAndConversion()
	{
		CTempBuffer* buffer = Module.InitTempBuffer(New<CTempBuffer>());
		// Requests of up to 128 bytes are served from the inline area at offset 4.
		Assert.True(Module.TempBufferAllocate(buffer, 128) == (byte*)buffer + 4);
		Assert.True(Module.TempBufferAllocateBytes(buffer, 128) == (byte*)buffer + 4);
		Module.ReleaseTempBuffer(buffer);
		// 129 bytes exceed the inline area, so the block comes from the heap. Writing index 128
		// shows that all 129 bytes are usable.
		sbyte* heap = Module.TempBufferAllocateBytes(buffer, 129);
		Assert.True(heap != (byte*)buffer + 4 && heap == Module.TempBufferPointer(buffer));
		heap[128] = 1;
		Module.ReleaseTempBuffer(buffer);
		Assert.True(Module.TempBufferAllocate(buffer, 129) != (byte*)buffer + 4);
		Module.FreeTempBufferHeap(buffer);

		_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* list = Module.InitSafeAllocaList(New<_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager>());
		// Each allocation puts a new node at the head, so the head holds the second block and
		// links to the first.
		byte* first = (byte*)Module.SafeAllocaAllocate(list, 100);
		byte* second = (byte*)Module.SafeAllocaAllocate(list, 10);
		var head = (_ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode*)*(int*)list;
		Assert.True(Module.SafeAllocaNodeData(head) == second);
		// The node header is 8 bytes, so the first block's node sits at first minus 8.
		Assert.Equal((int)(first - 8), *(int*)head);

		CW2AEX* conversion = New<CW2AEX>();
		*(int*)conversion = (int)((byte*)conversion + 4);
		fixed (char* text = "héllo") Module.ConvertWideToMultiByte(conversion, (ushort*)text, 65001);
		Assert.True(Module.ConversionBufferPointer(conversion) == (byte*)conversion + 4);
		Assert.Equal("héllo", Marshal.PtrToStringAnsi((IntPtr)Module.ConversionBufferPointer(conversion)));
		fixed (char* text = new string('x', 64)) Module.ConvertWideToMultiByte(conversion, (ushort*)text, 0);
		Assert.True(Module.ConversionBufferPointer(conversion) != (byte*)conversion + 4);
		Assert.Equal(new string('x', 64), Marshal.PtrToStringAnsi((IntPtr)Module.ConversionBufferPointer(conversion)));
		Module.ReleaseConversionBuffer(conversion);
		// A null input leaves the data pointer null.
		Module.ConvertWideToMultiByte(conversion, null, 65001);
		Assert.True(Module.ConversionBufferPointer(conversion) == null);
		Module.FreeMemory(conversion);
	}

	[Fact]
	public void RaisingErrors()
	{
		// This HRESULT maps to OutOfMemoryException, while the others surface as COMException with
		// the code kept.
		Assert.Throws<OutOfMemoryException>(() => Module.ThrowHResult(unchecked((int)0x8007000E)));
		AssertComError(unchecked((int)0x80004005), () => Module.ThrowHResult(unchecked((int)0x80004005)));
		// 1 has the failure bit clear, so nothing is thrown.
		Module.CheckComError(1);
		AssertComError(unchecked((int)0x80070057), () => Module.CheckComError(unchecked((int)0x80070057)));
		// "€€" needs 7 UTF-8 bytes, past the 6 that ConvertWideToMultiByte allows.
		CW2AEX* conversion = New<CW2AEX>();
		*(int*)conversion = (int)((byte*)conversion + 4);
		AssertComError(unchecked((int)0x8007007A), () =>
		{
			fixed (char* text = "€€") Module.ConvertWideToMultiByte(conversion, (ushort*)text, 65001);
		});
	}

	[Fact]
	public void PlatformAndObjectHelpers()
	{
		void** slot = (void**)Module.Allocate(4);
		*(int*)slot = 1;
		Assert.True(Module.InterlockedExchangePointer(slot, (void*)2) == (void*)1);
		// The platform test does not find Windows 9x here, so the second routine is stored and bit
		// 0 of PlatformTestFlags marks the answer as cached.
		Module.SelectPlatformThunk(slot, (void*)0x9, (void*)0x17);
		Assert.Equal(0x17, *(int*)slot);
		Assert.Equal(1u, Module.PlatformTestFlags & 1u);
		Assert.Equal(3u, Module.GetVersionFlags());

		CFileTimeSpan* span = New<CFileTimeSpan>(), spanCopy = New<CFileTimeSpan>();
		*(long*)span = 0x123456789AL;
		Assert.Equal(0x123456789AL, *(long*)Module.CopyFileTimeSpan(spanCopy, span));
		CArchive* archive = New<CArchive>();
		// After a self-copy, the CString at offset 20 points to empty text whose header, 16 bytes
		// before the characters, holds the string manager.
		Module.CopyArchive(archive, archive);
		int text = *(int*)((byte*)archive + 20);
		Assert.Equal(0, *(ushort*)text);
		Assert.Equal((int)Module.GetStringManager(), *(int*)(text - 16));
		CDumpContext* context = New<CDumpContext>();
		Assert.True(Module.CopyDumpContext(context, null) == context);
	}
}
