/*
 * Declares the dual COM contract shared by the number and date converters: Format turns a value
 * into text under a pattern, and Parse turns text into a typed value, both using the selected
 * culture.
 */
using System;
using System.Runtime.InteropServices;

namespace TORDEREL.BSKN.Format
{
	/// <summary>
	/// The explicit values are the integer type codes COM callers pass.
	/// </summary>
	public enum EnumDataType
	{
		DTInteger =0,
		DTLong    =1,
		DTFloat   =2,
		DTDouble  =3,
		DTDecimal =4,
		DTDateTime=5,
		DTString  =6
	}
	[InterfaceType(ComInterfaceType.InterfaceIsDual),
	 Guid("EC8C6A84-9663-48a3-AF0C-40BC87CC37C8")]
	public interface IOutputFormat
	{
		[DispId(5)]
		string Culture {get;set;}
        
		[DispId(6)]
		int LocaleID {get;set;}
        
		[DispId(7)]
		string Format(object fromValue, string formatPattern, EnumDataType fromType);
        
		[DispId (8)]
		object Parse(string fromExpression, EnumDataType toType);
	}
}
