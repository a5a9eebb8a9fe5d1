/*
 * Converts between the .NET numeric types and text for COM callers under the held culture's
 * NumberFormatInfo. Format first coerces the value to the type named by the type code, then writes
 * it with the caller's pattern. Parse first moves a trailing minus sign to the front, then
 * converts the text to the requested type. Unparsable text, overflow, null text in Parse and
 * unknown type codes all come back as null instead of an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace TORDEREL.BSKN.Format
{
	[ClassInterface(ClassInterfaceType.None) , ProgId("TORDEREL.BSKN.Format.DBsNumberFormat") , 
	 Guid("D795C081-7E5E-41c1-BFE3-C3E7F30F24A6")]
	public class DBsNumberFormat : IOutputFormat
	{
		private System.Globalization.CultureInfo m_CurrentCulture =null;
		public DBsNumberFormat()
		{
			m_CurrentCulture=System.Threading.Thread.CurrentThread.CurrentCulture;
		}

		public string Culture
		{
			get{
				string ret;
				ret=m_CurrentCulture.ToString();
				return ret;
			}
			set{
				System.Globalization.CultureInfo locCulture;
				if (m_CurrentCulture !=null)
				{
					locCulture=m_CurrentCulture;
				}
				else
				{
					locCulture =System.Threading.Thread.CurrentThread.CurrentCulture;
				}
				string name = locCulture.Name;
				// Only a different name replaces the culture; an unknown or null name throws from
				// the CultureInfo constructor.
				if (name.CompareTo(value) !=0)
				{
					m_CurrentCulture =new System.Globalization.CultureInfo(value);				
				}
			}
		}

		public int LocaleID
		{
			get{
				int ret;
				ret=m_CurrentCulture.LCID;
				return ret;
			}
			set{
				System.Globalization.CultureInfo locCulture;
				if (m_CurrentCulture !=null)
				{
					locCulture=m_CurrentCulture;
				}
				else
				{
					locCulture =System.Threading.Thread.CurrentThread.CurrentCulture;
				}
				int lcid = locCulture.LCID;
				// Checks the held culture's LCID rather than value, so any nonzero current LCID
				// lets value through.
				if (lcid !=0)
				{
					m_CurrentCulture =new System.Globalization.CultureInfo(value);
				}
			}
		}

		public string Format(object fromValue, string formatPattern, EnumDataType fromType)
		{
			try
			{							
				if (formatPattern == null)  
				{					
					return null;
				}
				System.Globalization.NumberFormatInfo cFormat;
				string NumberString;
				cFormat=m_CurrentCulture.NumberFormat;
				
				switch (fromType)
				{
					case EnumDataType.DTInteger:
						int iFrom=0;						
						// Strings are parsed with the culture. Boxed fractional numbers are
						// rounded half to even, so 2.5 becomes 2, while a string such as "2.5"
						// fails and yields null.
						iFrom=System.Convert.ToInt32(fromValue,cFormat);
						NumberString=iFrom.ToString(formatPattern,cFormat);
						break;
					case EnumDataType.DTLong:
						long lFrom=0;
						lFrom=System.Convert.ToInt64(fromValue,cFormat);
						NumberString=lFrom.ToString(formatPattern,cFormat);
						break;
					case EnumDataType.DTFloat:
						float fFrom;
						fFrom=System.Convert.ToSingle(fromValue,cFormat);
						NumberString=fFrom.ToString(formatPattern,cFormat);
						break;
					case EnumDataType.DTDouble:
						double dFrom;
						dFrom=System.Convert.ToDouble(fromValue,cFormat);
						NumberString=dFrom.ToString(formatPattern,cFormat);
						break;
					case EnumDataType.DTDecimal:
						decimal deFrom;
						deFrom=System.Convert.ToDecimal(fromValue,cFormat);
						NumberString=deFrom.ToString(formatPattern,cFormat);
						break;
					case EnumDataType.DTString:
						// Returns the value's own text and ignores both the pattern and the
						// culture; a null value throws, and the catch turns that into null.
						return fromValue.ToString();
					default :
						return null;
				}
				return NumberString;
			}
			catch (Exception)
			{
				return null;
			}
		}
		public object Parse(string fromExpression , EnumDataType toType)
		{
			try
			{
				System.Globalization.NumberFormatInfo cFormat;			
				cFormat=m_CurrentCulture.NumberFormat;			
				// Runs before any conversion, so text such as "250-" is read as "-250". Null text
				// throws inside PrepareNumber and ends in the catch as null.
				fromExpression = PrepareNumber(fromExpression);
				switch (toType)
				{
					case EnumDataType.DTInteger:
						int iTo=0;
						// Integer parsing allows only an optional leading sign, digits and
						// surrounding white space, so grouped text such as "1,000" fails and
						// yields null.
						iTo=System.Convert.ToInt32(fromExpression,cFormat);
						return iTo;
					case EnumDataType.DTLong:
						long lTo=0;
						lTo=System.Convert.ToInt64(fromExpression,cFormat);
						return lTo;
					case EnumDataType.DTFloat:
						float fTo=0;
						fTo=System.Convert.ToSingle(fromExpression,cFormat);
						return fTo;
					case EnumDataType.DTDouble:
						double dTo=0;
						dTo=System.Convert.ToDouble(fromExpression,cFormat);
						return dTo;
					case EnumDataType.DTDecimal:
						decimal deTo=0;
						deTo=System.Convert.ToDecimal(fromExpression,cFormat);
						return deTo;
					case EnumDataType.DTString:
						// Returns the text after the minus-sign rewrite, not the caller's original
						// string.
						return fromExpression;
					default :
						return null;
				}
			}
			catch(Exception)
			{
				return null;

			}
		}	
		
		/// <summary>
		/// Moves a single trailing "-" to the front and returns any other string unchanged; null
		/// input throws on Length.
		/// </summary>
		private string  PrepareNumber( string number)
		{
			int numSize;
			numSize =number.Length;
			if (numSize >0)
			{
				// Only the last character is checked, so "-5-" becomes "--5", which then fails to
				// convert.
				if (number.Substring(numSize-1,1)== "-")
				{
					string ret = "-" + number.Substring(0, numSize-1);
					return ret;
				}
			}
			return number;
		}
	}
}
