/*
 * Converts between DateTime values and text for COM callers, using the held culture's
 * DateTimeFormatInfo both to read input dates and to write output. Format coerces the input to a
 * DateTime and writes it with the caller's pattern. Parse turns text into a DateTime or passes it
 * through unchanged. Both report every failure, including numeric type codes, as null rather than
 * an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;

namespace TORDEREL.BSKN.Format
{
	[ClassInterface(ClassInterfaceType.None) ,ProgId("TORDEREL.BSKN.Format.DBsDateTimeFormat") ,
	 Guid("187D1681-C18F-47bd-8C2B-A25018BAD389")]
	public class DBsDateTimeFormat: IOutputFormat
	{
		private CultureInfo m_CurrentCulture=null;
		public DBsDateTimeFormat()
		{
			m_CurrentCulture=System.Threading.Thread.CurrentThread.CurrentCulture;
		}
		public string  Culture
		{
			get{
				string ret;
				ret=m_CurrentCulture.ToString();
				return ret;				
			}
			set{
				CultureInfo locCulture;
				if (m_CurrentCulture !=null)
				{
					locCulture=m_CurrentCulture;
				}
				else
				{
					locCulture =System.Threading.Thread.CurrentThread.CurrentCulture;
				}
				string name = locCulture.Name;
				if (name.CompareTo(value) !=0)
				{
					m_CurrentCulture =new CultureInfo(value);				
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
				CultureInfo locCulture;
				if (m_CurrentCulture !=null)
				{
					locCulture=m_CurrentCulture;
				}
				else
				{
					locCulture =System.Threading.Thread.CurrentThread.CurrentCulture;
				}
				int lcid = locCulture.LCID;
				if (lcid !=0)
				{
					m_CurrentCulture =new CultureInfo(value);
				}
			}
		}
		public string Format(object fromValue, string formatPattern, EnumDataType fromType)
		{
			try
			{		
				// A null pattern yields null before any conversion is attempted.
				if (formatPattern == null)  
				{
					return null;
				}
				string ret;
				System.Globalization.DateTimeFormatInfo cFormat;
				cFormat=m_CurrentCulture.DateTimeFormat;
				switch (fromType)
				{
					// DTDateTime and DTString share one path: Convert.ToDateTime accepts either a
					// boxed DateTime or a date string written in the culture's conventions, and
					// ToString then applies the pattern with the same culture.
					case EnumDataType.DTDateTime:
						System.DateTime FromDate;
						FromDate=System.Convert.ToDateTime(fromValue,cFormat);
						ret =FromDate.ToString(formatPattern,cFormat);
						break;
					case EnumDataType.DTString:
						System.DateTime sDate;
						sDate=System.Convert.ToDateTime(fromValue,cFormat);
						ret =sDate.ToString(formatPattern,cFormat);
						break;
					default :
						return null;
				}
				return ret;
					
			}
			catch (Exception)
			{
				return null;
			}
		}
		public object Parse(string fromExpression,EnumDataType toType)
		{
			try
			{
				System.Globalization.DateTimeFormatInfo cFormat;
				cFormat=m_CurrentCulture.DateTimeFormat;
				object ret;
				switch (toType)
				{
					case EnumDataType.DTDateTime:						
						// Text is read using the culture's date order and separators, so the same
						// string can produce different dates, or fail, under different cultures.
						System.DateTime dateToDate = System.Convert.ToDateTime(fromExpression, cFormat);
						ret =dateToDate;
						break;
					case EnumDataType.DTString:						
						// The text is returned unchanged without checking that it is a date.
						ret = fromExpression;
						break;
					default :
						return null;
				}					
				return ret;
			}
			catch(Exception)
			{
				return null;
			}
		}
	}
}
