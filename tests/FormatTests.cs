/*
 * Creates each of the four format classes through COM and calls it late-bound. The tests check how
 * a class picks its culture, how it turns numbers and dates into text and back, and what culture
 * settings and number patterns it reports. Create sets the culture by name. WithThreadCulture
 * covers a culture that has no name to set, since each class starts with the thread's culture.
 */
using System;
using System.Globalization;
using System.Threading;
using Microsoft.VisualBasic;
using TORDEREL.BSKN.Format;
using Xunit;

// Part 001 as a COM client uses it: each class made from its ProgId, its culture set by name.
public class FormatTests
{
	static T Create<T>(string className, string culture)
	{
		object o = Interaction.CreateObject("TORDEREL.BSKN.Format." + className);
		Interaction.CallByName(o, "Culture", CallType.Let, culture);
		return (T)o;
	}

	// Each class starts with the calling thread's culture.
	internal static void WithThreadCulture(CultureInfo culture, Action create)
	{
		// The old culture is put back in finally, so a failing create cannot leave later tests
		// running under the swapped culture.
		CultureInfo saved = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = culture;
		try { create(); }
		finally { Thread.CurrentThread.CurrentCulture = saved; }
	}

	[Theory]
	[InlineData("DBsNumberFormat")]
	[InlineData("DBsDateTimeFormat")]
	[InlineData("DBsNumberFormatInfo")]
	[InlineData("DBsDateTimeFormatInfo")]
	public void CultureIsChosenByNameOrLocaleId(string className)
	{
		object o = Create<object>(className, "de-DE");
		// de-DE reads back as locale ID 1031, setting 1033 turns the name into en-US, and an
		// unknown name throws.
		Assert.Equal(1031, Interaction.CallByName(o, "LocaleID", CallType.Get));
		Interaction.CallByName(o, "LocaleID", CallType.Let, 1033);
		Assert.Equal("en-US", Interaction.CallByName(o, "Culture", CallType.Get));
		Assert.ThrowsAny<Exception>(() => Interaction.CallByName(o, "Culture", CallType.Let, "xx-NOPE"));
	}

	[Fact]
	public void NumberToText()
	{
		// Type codes arrive late-bound as plain integers: 3 is DTDouble.
		object f = Create<object>("DBsNumberFormat", "de-DE");
		// The pattern's comma and period take de-DE's group and decimal separators, so 1234.5
		// becomes 1.234,50.
		Assert.Equal("1.234,50", Interaction.CallByName(f, "Format", CallType.Method, 1234.5, "#,##0.00", 3));
	}

	[Fact]
	public void TextToNumberMovesTrailingMinus()
	{
		IOutputFormat f = Create<IOutputFormat>("DBsNumberFormat", "de-DE");
		Assert.Equal(-1234.5, f.Parse("1234,5-", EnumDataType.DTDouble));
		Assert.Equal(-250L, f.Parse("250-", EnumDataType.DTLong));
		Assert.Null(f.Parse("-5-", EnumDataType.DTInteger));
	}

	[Fact]
	public void NumberRulesAndFailures()
	{
		IOutputFormat f = Create<IOutputFormat>("DBsNumberFormat", "en-US");
		Assert.Null(f.Format(1, null, EnumDataType.DTInteger));
		Assert.Null(f.Format(1, "0", (EnumDataType)9));
		Assert.Null(f.Parse("1", EnumDataType.DTDateTime));
		Assert.Null(f.Parse("abc", EnumDataType.DTDouble));
		// 2147483648 is one past int.MaxValue, so both Parse and Format give null instead of
		// wrapping.
		Assert.Null(f.Parse("2147483648", EnumDataType.DTInteger));
		Assert.Null(f.Format("2147483648", "0", EnumDataType.DTInteger));
		// A group separator is rejected for an integer but accepted for a double, which reads
		// 1,000 as 1000.
		Assert.Null(f.Parse("1,000", EnumDataType.DTInteger));
		Assert.Equal(1000.0, f.Parse("1,000", EnumDataType.DTDouble));
		// Integer output rounds halves to the even neighbour: 2.5 gives 2 and 3.5 gives 4.
		Assert.Equal("2", f.Format(2.5, "0", EnumDataType.DTInteger));
		Assert.Equal("4", f.Format(3.5, "0", EnumDataType.DTInteger));
		// With DTString the pattern is ignored and the plain en-US text comes back, while Parse
		// still moves the trailing minus.
		Assert.Equal("1234.5", f.Format(1234.5, "#,##0.00", EnumDataType.DTString));
		Assert.Equal("-7", f.Parse("7-", EnumDataType.DTString));
	}

	[Fact]
	public void DateToText()
	{
		IOutputFormat f = Create<IOutputFormat>("DBsDateTimeFormat", "de-DE");
		Assert.Equal("24. Dezember 2026", f.Format(new DateTime(2026, 12, 24), "d. MMMM yyyy", EnumDataType.DTDateTime));
		Assert.Equal("2026-12-24", f.Format("24.12.2026", "yyyy-MM-dd", EnumDataType.DTString));
	}

	[Fact]
	public void TextToDateFollowsCulture()
	{
		IOutputFormat de = Create<IOutputFormat>("DBsDateTimeFormat", "de-DE");
		IOutputFormat us = Create<IOutputFormat>("DBsDateTimeFormat", "en-US");
		// The same text reads day-first under de-DE and month-first under en-US, giving 4 March in
		// one case and 3 April in the other.
		Assert.Equal(new DateTime(2026, 3, 4), de.Parse("04/03/2026", EnumDataType.DTDateTime));
		Assert.Equal(new DateTime(2026, 4, 3), us.Parse("04/03/2026", EnumDataType.DTDateTime));
		Assert.Null(us.Parse("24.12.2026", EnumDataType.DTDateTime));
		// As DTString the text returns unchanged, while number types, a null pattern and integer
		// output all give null.
		Assert.Equal("not a date", us.Parse("not a date", EnumDataType.DTString));
		Assert.Null(us.Parse("1", EnumDataType.DTDouble));
		Assert.Null(us.Format(DateTime.Now, null, EnumDataType.DTDateTime));
		Assert.Null(us.Format(DateTime.Now, "d", EnumDataType.DTInteger));
	}

	[Fact]
	public void NumberSettingsAndPatterns()
	{
		INumberFormatInfo info = Create<INumberFormatInfo>("DBsNumberFormatInfo", "de-DE");
		Assert.Equal(",", info.NumberDecimalSeparator);
		Assert.Equal(".", info.NumberGroupSeparator);
		Assert.Equal("-", info.NegativeSign);
		Assert.Equal("€", info.CurrencySymbol);
		Assert.Equal("#,###", info.NumberFormatString);
		Assert.Equal("#,##0.00", info.DecimalFormatString);
		Assert.Equal("#,##0.00", info.DefaultDecimalFormatString);
	}

	[Fact]
	public void PatternsDefaultGroupSizeAndDecimals()
	{
		// The culture is cloned because GetCultureInfo returns a read-only one, and this custom
		// culture reaches the object only as the thread culture.
		CultureInfo culture = (CultureInfo)CultureInfo.GetCultureInfo("en-US").Clone();
		culture.NumberFormat.NumberGroupSizes = new[] { 0 };
		culture.NumberFormat.NumberDecimalDigits = 0;
		INumberFormatInfo info = null;
		WithThreadCulture(culture, () => info = new DBsNumberFormatInfo());
		// Group size 0 and no decimal digits still yield the same patterns as de-DE, so these
		// patterns do not follow the culture's group sizes or decimal count.
		Assert.Equal("#,###", info.NumberFormatString);
		Assert.Equal("#,##0.00", info.DecimalFormatString);
		Assert.Equal("#,##0.00", info.DefaultDecimalFormatString);
	}

	[Fact]
	public void DateSettings()
	{
		IDateTimeFormatInfo info = Create<IDateTimeFormatInfo>("DBsDateTimeFormatInfo", "de-DE");
		Assert.Equal(".", info.DateSeparator);
		Assert.Equal(":", info.TimeSeparator);
		Assert.Equal("dd.MM.yyyy", info.ShortDatePattern);
		Assert.Equal("HH:mm", info.ShortTimePattern);
		Assert.Equal("AM", Create<IDateTimeFormatInfo>("DBsDateTimeFormatInfo", "en-US").AMDesignator);
	}
}
