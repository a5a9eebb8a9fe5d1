/*
 * Declares the late-bound COM contract for reading one culture's number separators, signs and
 * symbols, plus number patterns derived from it. Callers set Culture or LocaleID first; every
 * other property then reports values for that culture.
 */
using System;
using System.Runtime.InteropServices;

namespace TORDEREL.BSKN.Format
{
    [Guid("3B026098-985D-475a-A07D-5700A43FE659"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface INumberFormatInfo
	{
		[DispId(5)]
		string Culture {get;set;}

		[DispId(6)]
		int LocaleID {get;set;}
        
		[DispId(7)]
		string NumberDecimalSeparator {get;}

		[DispId(8)]
		string NumberGroupSeparator {get;}

		[DispId(9)]
		string PositiveSign {get;}

		[DispId(10)]
		string NegativeSign {get;}

		[DispId(11)]
		string CurrencySymbol {get;}

		[DispId(12)]
		string PercentSymbol {get;}

		[DispId(13)]
		string PerMilleSymbol {get;}

		[DispId(14)]
		string NanSymbol {get;}

		[DispId(15)]
		string NumberFormatString {get;}

		[DispId(16)]
		string DecimalFormatString {get;}
		
		[DispId(17)]
		string DefaultDecimalFormatString {get;}
	}
}
