/*
 * Exposes a culture's number separators, signs and symbols to COM callers, and builds three custom
 * .NET numeric format patterns from its first group size and its decimal digit count. The held
 * culture starts as the calling thread's culture and is replaced through Culture or LocaleID.
 * Every getter reads from the held culture at call time, so the patterns follow culture changes.
 * The patterns use the custom format syntax that the number converter's Format accepts, with ","
 * and "." standing for the culture's own separators.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;

namespace TORDEREL.BSKN.Format
{
	[ClassInterface(ClassInterfaceType.None) , ProgId("TORDEREL.BSKN.Format.DBsNumberFormatInfo") ,
	 Guid("506BA7D6-E056-47fa-97CA-132963ACF7C0")]
	public class DBsNumberFormatInfo: INumberFormatInfo
	{
		/// <summary>
		/// Set in the constructor and never null afterwards; all getters dereference it directly.
		/// </summary>
		private CultureInfo m_CurrentCulture=null;
		public DBsNumberFormatInfo()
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
				// Only a different name builds a new CultureInfo; an unknown or null name throws
				// from its constructor.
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
				// The test is on the held culture's LCID, not on value, so a nonzero current LCID
				// always lets value build the new culture.
				if (lcid !=0)
				{
					m_CurrentCulture =new CultureInfo(value);
				}
			}
		}

		public string NumberDecimalSeparator
		{
			get{
				return m_CurrentCulture.NumberFormat.NumberDecimalSeparator;
			}
		}

		public string NumberGroupSeparator
		{
			get{
				return m_CurrentCulture.NumberFormat.NumberGroupSeparator;
			}
		}

		public string PositiveSign
		{
			get{
				return m_CurrentCulture.NumberFormat.PositiveSign;
			}
		}

		public string NegativeSign
		{
			get{
				return m_CurrentCulture.NumberFormat.NegativeSign;
			}
		}
		public string CurrencySymbol
		{
			get{
				return m_CurrentCulture.NumberFormat.CurrencySymbol;
				
			}
		}
		public string PercentSymbol
		{
			get{
				return m_CurrentCulture.NumberFormat.PercentSymbol;
				
			}
		}
		public string PerMilleSymbol
		{
			get{
				return m_CurrentCulture.NumberFormat.PerMilleSymbol;
				
			}
		}

		public string NanSymbol
		{
			get{
				return m_CurrentCulture.NumberFormat.NaNSymbol;
				
			}
		}
		/// <summary>
		/// Builds an integer-only pattern: "#," followed by one "#" per digit in the first group.
		/// With group size 3 the loop runs three times, giving "#,###", so 1234567 prints as
		/// 1,234,567 with the culture's separator, while 0 prints as an empty string because "#"
		/// never forces a digit. Only the first entry of NumberGroupSizes is used.
		/// </summary>
		public string NumberFormatString
		{
			get{
				try
				{
					System.Globalization.NumberFormatInfo cFormat=m_CurrentCulture.NumberFormat;
					string formatString=null;
					//calculate the number pattern

					//the number of digits separated by the number group separator
					int groupSize = cFormat.NumberGroupSizes[0];
					formatString ="#,";
				
					//The format symbol "," would not be displayed in a string if there are not 
					//digits behind this symbol.
					if (groupSize ==0) 
					{
						groupSize = 3;
					}
					for (int i=0;i<=groupSize-1;i++)
					{
						formatString=formatString+"#";
					}
					return formatString;
				}
				catch(Exception ex)
				{
					// Any exception goes to the caller rather than becoming null, unlike the
					// converters' Format and Parse.
					throw ex;
				}
			}
		}
		/// <summary>
		/// Builds a grouped pattern with fixed decimals: after "#," come groupSize-1 "#" signs and
		/// a single "0", then "." and one "0" per decimal digit. For group size 3 and 2 decimal
		/// digits the result is "#,##0.00", so 1234.567 prints as 1,234.57 and 0.5 as 0.50.
		/// </summary>
		public string DecimalFormatString
		{			
			get{
				try
				{
					System.Globalization.NumberFormatInfo cFormat=m_CurrentCulture.NumberFormat;
					string formatString=null;
					//calculate the number pattern

					//the number of digits separated by the number group separator
					int groupSize = cFormat.NumberGroupSizes[0];
					//the number of decimal digits
					int decimalSize = cFormat.NumberDecimalDigits;
					formatString ="#,";
					//The format symbol "," would not be displayed in a string if there are not 
					//digits behind this symbol.
					if (groupSize ==0) 
					{
						groupSize = 3;
					}

					for (int i=0;i<=groupSize-1;i++)
					{
						// The last integer placeholder is "0", so at least one digit always
						// appears before the decimal point.
						if (i==groupSize -1)
						{
							formatString=formatString+"0";
						}
						else
						{
							formatString=formatString+"#";
						}
					}
				
					formatString =formatString +".";
					// A culture with no decimal digits still gets two, so this pattern always
					// shows decimals.
					if (decimalSize == 0)
					{
						decimalSize = 2;
					}
					for (int i=0;i<=decimalSize-1;i++)
					{
						formatString=formatString+"0";
					}
					return formatString;
				}
				catch(Exception ex)
				{
					throw ex;
				}
			}
		}
		/// <summary>
		/// Computed exactly like DecimalFormatString. For group size 4 and 3 decimal digits the
		/// loops give "#,###0" then ".000", so the result is "#,###0.000".
		/// </summary>
		public string DefaultDecimalFormatString
		{
			get{
                
				try
				{
					System.Globalization.NumberFormatInfo cFormat=m_CurrentCulture.NumberFormat;
					string formatString=null;
					//calculate the number pattern

					//the number of digits separated by the number group separator
					int groupSize = cFormat.NumberGroupSizes[0];
					//the number of decimal digits
					int decimalSize = cFormat.NumberDecimalDigits;
					formatString ="#,";
					//The format symbol "," would not be displayed in a string if there are not 
					//digits behind this symbol.
					if (groupSize ==0) 
					{
						groupSize = 3;
					}

					for (int i=0;i<=groupSize-1;i++)
					{
						if (i==groupSize -1)
						{
							formatString=formatString+"0";
						}
						else
						{
							formatString=formatString+"#";
						}
					}
				
					formatString =formatString +".";
					if (decimalSize == 0)
					{
						decimalSize = 2;
					}
					for (int i=0;i<=decimalSize-1;i++)
					{
						formatString=formatString+"0";
					}
					return formatString;
				}
				catch(Exception ex)
				{
					throw ex;
				}
			}
		}
	}
}
