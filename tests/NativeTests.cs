/*
 * Builds _NumberFormat objects that get their culture through the thread, then checks
 * StringToNumber per target type and culture. It also checks that each teardown path frees the
 * culture's GCHandle and, when bit 0 is given, its memory.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

// Part 002 as the native side calls it: native objects allocated through Module.
public unsafe class NativeTests
{
	[DllImport("libc")]
	static extern int mincore(IntPtr addr, UIntPtr length, byte[] vec);

	static bool Mapped(void* p)
	{
		// Rounds down to the 4096-byte page start, because mincore needs a page-aligned address
		// and returns 0 only for a mapped page.
		long page = (long)p & ~4095L;
		return mincore(new IntPtr(page), new UIntPtr(4096u), new byte[1]) == 0;
	}

	static byte[] Ansi(string text)
	{
		// The text is nul-terminated because StringToNumber reads a C string.
		return Encoding.ASCII.GetBytes(text + "\0");
	}

	static _NumberFormat* NewNumberFormat(string culture)
	{
		_NumberFormat* p = (_NumberFormat*)Module.@new((uint)sizeof(_NumberFormat));
		// InitOutputFormat takes the thread culture, so it runs inside WithThreadCulture.
		FormatTests.WithThreadCulture(new CultureInfo(culture), () => Module.InitOutputFormat((_OutputFormat*)p));
		return p;
	}

	[Fact]
	public void StringToNumberUnderTheObjectsCulture()
	{
		_NumberFormat* de = NewNumberFormat("de-DE"), us = NewNumberFormat("en-US");
		long l; int i; double d; float f;
		// 1 means success. 9000000000 fits only a long, and the trailing minus is moved to the
		// front before parsing.
		fixed (byte* t = Ansi("9000000000-")) Assert.Equal(1, Module.StringToNumber(de, (sbyte*)t, &l));
		fixed (byte* t = Ansi("250-")) Assert.Equal(1, Module.StringToNumber(us, (sbyte*)t, &i));
		fixed (byte* t = Ansi("1234,5-")) Assert.Equal(1, Module.StringToNumber(de, (sbyte*)t, &d));
		fixed (byte* t = Ansi("1,234.5")) Assert.Equal(1, Module.StringToNumber(us, (sbyte*)t, &f));
		Assert.Equal(-9000000000L, l);
		Assert.Equal(-250, i);
		Assert.Equal(-1234.5, d);
		Assert.Equal(1234.5f, f);
		Module.DestroyNumberFormat(de);
		Module.DestroyNumberFormat(us);
	}

	[Fact]
	public void StringToNumberFailuresLeaveTheTarget()
	{
		_NumberFormat* us = NewNumberFormat("en-US");
		int i = 7; double d = 7;
		// Each failure returns 0 and leaves the preset 7 untouched: overflow, a group separator, a
		// doubled minus and letters.
		fixed (byte* t = Ansi("2147483648")) Assert.Equal(0, Module.StringToNumber(us, (sbyte*)t, &i));
		fixed (byte* t = Ansi("1,000")) Assert.Equal(0, Module.StringToNumber(us, (sbyte*)t, &i));
		fixed (byte* t = Ansi("-5-")) Assert.Equal(0, Module.StringToNumber(us, (sbyte*)t, &i));
		fixed (byte* t = Ansi("abc")) Assert.Equal(0, Module.StringToNumber(us, (sbyte*)t, &d));
		Assert.Equal(7, i);
		Assert.Equal(7, d);
		Module.DestroyNumberFormat(us);
	}

	[Fact]
	public void DestroyFreesTheCultureHandleAndMemory()
	{
		Action<IntPtr>[] destroy =
		{
			p => Module.DestroyNumberFormat((_NumberFormat*)p),
			p => Module.DestroyDateTimeFormat((_DateTimeFormat*)p),
			p => Module.DestroyNumberFormatInfo((_NumberFormatInfo*)p),
			p => Module.DestroyDateTimeFormatInfo((_DateTimeFormatInfo*)p),
		};
		foreach (Action<IntPtr> routine in destroy)
		{
			_NumberFormat* p = NewNumberFormat("de-DE");
			FormatCultureInfo* culture = Module.GetFormatCulture((_OutputFormat*)p);
			Assert.Equal("de-DE", Module.GetCulture(culture).Name);
			GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)culture));
			// A routine passes only if the handle's target is gone and the FormatCultureInfo page
			// is no longer mapped.
			routine(new IntPtr(p));
			Assert.Null(handle.Target);
			Assert.False(Mapped(culture));
			// Destroy frees only the culture, so the object itself is deleted separately.
			Module.delete(p);
		}
	}

	[Fact]
	public void CultureTeardownRules()
	{
		// Without bit 0 the handle is freed and the memory kept; a zero handle is swallowed.
		_NumberFormat* p = NewNumberFormat("en-US");
		FormatCultureInfo* culture = Module.GetFormatCulture((_OutputFormat*)p);
		// With flag 0 the same pointer comes back and its memory stays mapped.
		Assert.Equal(new IntPtr(culture), new IntPtr(Module.DeleteFormatCultureInfo(culture, 0u)));
		Assert.True(Mapped(culture));
		*(int*)culture = 0;
		Module.DestroyFormatCultureInfo(culture);
		Module.DeleteFormatCultureInfo(culture, 1u);
		Assert.False(Mapped(culture));
		Module.delete(p);
	}
}
