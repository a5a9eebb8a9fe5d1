/*
 * The native types that Module takes by pointer. Module reads and writes their fields at fixed
 * byte offsets, so each is an opaque value type with the size of its 32-bit layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATL
{
	/// <summary>One pointer to its string data.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
	internal struct CStringT { }

	/// <summary>One pointer to its string data.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
	internal struct CSimpleStringT { }

	/// <summary>The data pointer, then a 128-byte inline area at offset 4.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 132), NativeCppClass]
	internal struct CTempBuffer { }

	/// <summary>The converted text's pointer, then a 128-byte inline area at offset 4.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 132), NativeCppClass]
	internal struct CW2AEX { }

	/// <summary>The BSTR pointer.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
	internal struct CComBSTR { }

	[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
	internal struct CComVariant { }

	/// <summary>The interface's vtable pointer.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
	internal struct IAtlStringMgr { }

	[StructLayout(LayoutKind.Sequential, Size = 1), NativeCppClass]
	internal struct _ATL_SAFE_ALLOCA_IMPL
	{
		/// <summary>The safe-alloca list: the head node's pointer.</summary>
		[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
		internal struct CAtlSafeAllocBufferManager
		{
			/// <summary>The next node's pointer, padded to 8 bytes; the data follows.</summary>
			[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
			internal struct CAtlSafeAllocBufferNode { }
		}
	}
}

/// <summary>The type tag at offset 0 and the value at offset 8.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct tagVARIANT { }

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct COleVariant { }

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct _variant_t { }

/// <summary>The date as a double at offset 0, then its status.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct COleDateTime { }

/// <summary>One pointer to the shared Data_t.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct _bstr_t
{
	/// <summary>The wide and narrow string pointers, then the reference count at offset 8.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12), NativeCppClass]
	internal struct Data_t { }
}

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct CFileTimeSpan { }

/// <summary>Holds a CString at offset 20.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24), NativeCppClass]
internal struct CArchive { }

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct CDumpContext { }

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct CException { }

[StructLayout(LayoutKind.Sequential, Size = 148), NativeCppClass]
internal struct _OSVERSIONINFOA { }

[StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
internal struct _s__ThrowInfo { }

/// <summary>A CException with the four texts and five codes and flag its constructor takes.</summary>
[StructLayout(LayoutKind.Sequential, Size = 48), NativeCppClass]
internal struct DBsFormatException { }

/// <summary>A GCHandle of the culture, as a 4-byte value.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
internal struct FormatCultureInfo { }

/// <summary>Every format object holds its FormatCultureInfo pointer at offset 4.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct _OutputFormat { }

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct _NumberFormat { }

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct _DateTimeFormat { }

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct _NumberFormatInfo { }

[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct _DateTimeFormatInfo { }
