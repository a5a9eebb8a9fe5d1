/*
 * Declares the late-bound COM contract for a culture's date and time separators, AM/PM designators
 * and short patterns, with Culture or LocaleID choosing which culture the getters report.
 */
using System;
using System.Runtime.InteropServices;

namespace TORDEREL.BSKN.Format
{
	[Guid("4CB94E88-C5E0-40c3-AB7A-9BF7793058D2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IDateTimeFormatInfo
	{
		[DispId(5)]
		string Culture {get;set;}

		[DispId(6)]
		int LocaleID {get;set;}

		[DispId(7)]
		string DateSeparator {get;}

		[DispId(8)]
		string TimeSeparator {get;}

		[DispId(9)]
		string AMDesignator {get;}

		[DispId(10)]
		string PMDesignator {get;}

		[DispId(11)]
		string ShortDatePattern {get;}

		[DispId(12)]
		string ShortTimePattern {get;}
	}
}
