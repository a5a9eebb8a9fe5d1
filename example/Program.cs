/*
 * Uses the format classes as a COM client does: each class is created from its ProgId and called
 * late-bound, as through IDispatch, with the type codes passed as plain integers. Then it does the
 * native caller's part of part 002: it gives a _NumberFormat the culture and parses the number
 * text with the four StringToNumber.
 * Usage: Example.exe culture number date, for example: Example.exe de-DE 1234,5- 24.12.2026
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualBasic;

class Program
{
	static object Call(object o, string name, params object[] args)
	{
		return Interaction.CallByName(o, name, args.Length == 0 ? CallType.Get : CallType.Method, args);
	}

	static void Show(string what, object value)
	{
		Console.WriteLine("{0} = {1}", what, value == null ? "null" : value + " (" + value.GetType().Name + ")");
	}

	static object Create(string progId, string culture)
	{
		object o = Interaction.CreateObject(progId);
		Interaction.CallByName(o, "Culture", CallType.Let, culture);
		return o;
	}

	static void Main(string[] args)
	{
		string culture = args[0], number = args[1], date = args[2];
		object numberInfo = Create("TORDEREL.BSKN.Format.DBsNumberFormatInfo", culture);
		foreach (string name in new[] { "Culture", "LocaleID", "NumberDecimalSeparator", "NumberGroupSeparator", "PositiveSign", "NegativeSign",
			"CurrencySymbol", "PercentSymbol", "PerMilleSymbol", "NanSymbol", "NumberFormatString", "DecimalFormatString", "DefaultDecimalFormatString" })
			Show("DBsNumberFormatInfo." + name, Call(numberInfo, name));
		object dateInfo = Create("TORDEREL.BSKN.Format.DBsDateTimeFormatInfo", culture);
		foreach (string name in new[] { "Culture", "LocaleID", "DateSeparator", "TimeSeparator", "AMDesignator", "PMDesignator", "ShortDatePattern", "ShortTimePattern" })
			Show("DBsDateTimeFormatInfo." + name, Call(dateInfo, name));

		object numberFormat = Create("TORDEREL.BSKN.Format.DBsNumberFormat", culture);
		string pattern = (string)Call(numberInfo, "DecimalFormatString");
		for (int type = 0; type <= 6; type++)
		{
			object parsed = Call(numberFormat, "Parse", number, type);
			Show("DBsNumberFormat.Parse(\"" + number + "\", " + type + ")", parsed);
			Show("DBsNumberFormat.Format(" + (parsed ?? "null") + ", \"" + pattern + "\", " + type + ")", Call(numberFormat, "Format", parsed, pattern, type));
		}
		object dateFormat = Create("TORDEREL.BSKN.Format.DBsDateTimeFormat", culture);
		for (int type = 5; type <= 6; type++)
		{
			object parsed = Call(dateFormat, "Parse", date, type);
			Show("DBsDateTimeFormat.Parse(\"" + date + "\", " + type + ")", parsed);
			Show("DBsDateTimeFormat.Format(\"" + date + "\", \"D\", " + type + ")", Call(dateFormat, "Format", date, "D", type));
		}
		ParseNative(culture, number);
	}

	static unsafe void ParseNative(string culture, string number)
	{
		// The format object takes the calling thread's culture.
		Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
		_NumberFormat* format = (_NumberFormat*)Module.@new((uint)sizeof(_NumberFormat));
		Module.InitOutputFormat((_OutputFormat*)format);
		sbyte* text = (sbyte*)Marshal.StringToHGlobalAnsi(number);
		long l = 0; int i = 0; double d = 0; float f = 0;
		Console.WriteLine("StringToNumber(\"{0}\", long) returned {1}, value {2}", number, Module.StringToNumber(format, text, &l), l);
		Console.WriteLine("StringToNumber(\"{0}\", int) returned {1}, value {2}", number, Module.StringToNumber(format, text, &i), i);
		Console.WriteLine("StringToNumber(\"{0}\", double) returned {1}, value {2}", number, Module.StringToNumber(format, text, &d), d);
		Console.WriteLine("StringToNumber(\"{0}\", float) returned {1}, value {2}", number, Module.StringToNumber(format, text, &f), f);
		Marshal.FreeHGlobal((IntPtr)text);
		Module.DestroyNumberFormat(format);
		Module.delete(format);
	}
}
