/*
 * Exposes the date and time settings of one culture to COM callers. An instance starts with the
 * calling thread's current culture. The Culture and LocaleID setters replace it with a new
 * CultureInfo, and every getter reads the matching DateTimeFormatInfo property of whichever
 * culture is held at that moment. Nothing is cached, so a culture change affects all later reads.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;

namespace TORDEREL.BSKN.Format
{
	[ClassInterface(ClassInterfaceType.None) ,ProgId("TORDEREL.BSKN.Format.DBsDateTimeFormatInfo"), 
	 Guid("447BD790-A55E-43e3-B966-A7D83BB4FB2D")]
	public class DBsDateTimeFormatInfo: IDateTimeFormatInfo
	{
		/// <summary>
		/// Set in the constructor and never null afterwards, so the getters dereference it without
		/// checks.
		/// </summary>
		private CultureInfo m_CurrentCulture =null;
		public DBsDateTimeFormatInfo()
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
				// A new culture is built only when the name differs, so setting the same name
				// again keeps the held instance. An unknown or null name makes the CultureInfo
				// constructor throw to the caller.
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
				// The held culture's LCID is tested, not value, so any nonzero current LCID lets
				// value build the new culture; an unsupported value throws from the constructor.
				if (lcid !=0)
				{
					m_CurrentCulture =new CultureInfo(value);
				}
			}
		}

		public string DateSeparator
		{
			get{
				return m_CurrentCulture.DateTimeFormat.DateSeparator;
			}
		}

		public string TimeSeparator
		{
			get{
				return m_CurrentCulture.DateTimeFormat.TimeSeparator;
			}
		}

		public string AMDesignator
		{
			get{
				return m_CurrentCulture.DateTimeFormat.AMDesignator;
			}
		}

		public string PMDesignator
		{
			get{
				return m_CurrentCulture.DateTimeFormat.PMDesignator;
			}
		}

		public string ShortDatePattern
		{
			get{
				return m_CurrentCulture.DateTimeFormat.ShortDatePattern;
			}
		}

		public string ShortTimePattern
		{
			get{
				return m_CurrentCulture.DateTimeFormat.ShortTimePattern;
			}
		}
	}
}
