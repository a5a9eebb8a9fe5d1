/*
 * The members of Module that give a format object its culture, read that culture back, tear it
 * down, and prepare native number text, plus the cached platform test of SelectPlatformThunk.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module
{
	/// <summary>
	/// Bit 0 is set once IsWin9x holds the platform test's answer.
	/// </summary>
	public static uint PlatformTestFlags;

	/// <summary>
	/// True on Windows 9x, where SelectPlatformThunk picks the Win9x routine.
	/// </summary>
	public static bool IsWin9x;

	/// <summary>
	/// Gives the format object the calling thread's current culture, as the 001 classes start
	/// with: a new FormatCultureInfo holding a GCHandle of it, stored at offset 4 of p. The
	/// Destroy* routines free both.
	/// </summary>
	[SpecialName]
	public unsafe static _OutputFormat* InitOutputFormat(_OutputFormat* p)
	{
		FormatCultureInfo* culture = (FormatCultureInfo*)Module.@new(4u);
		*(int*)culture = (int)GCHandle.ToIntPtr(GCHandle.Alloc(CultureInfo.CurrentCulture));
		*(int*)((byte*)p + 4) = (int)culture;
		return p;
	}

	/// <summary>
	/// The culture held by the GCHandle in the first 4 bytes.
	/// </summary>
	public unsafe static CultureInfo GetCulture(FormatCultureInfo* p)
	{
		return (CultureInfo)GCHandle.FromIntPtr(new IntPtr(*(int*)p)).Target;
	}

	/// <summary>
	/// The base teardown of every format object: releases its FormatCultureInfo and the memory.
	/// </summary>
	public unsafe static void DestroyOutputFormat(_OutputFormat* p)
	{
		Module.DeleteFormatCultureInfo(Module.GetFormatCulture(p), 1u);
	}

	/// <summary>
	/// Reads the ANSI text and moves a single trailing "-" to the front, so "250-" reads as
	/// "-250" and "-5-" becomes "--5", which then fails to convert.
	/// </summary>
	public unsafe static string PrepareNumber(sbyte* number)
	{
		string text = new string(number);
		int numSize = text.Length;
		if (numSize > 0 && text[numSize - 1] == '-')
		{
			return "-" + text.Substring(0, numSize - 1);
		}
		return text;
	}
}
