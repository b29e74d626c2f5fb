using System;
using System.Globalization;

namespace Galvira.Swift
{
	/// <summary>
	/// The text forms a <see cref="SwiftDate"/> is parsed from and formatted to.
	/// </summary>
	public enum SwiftDateFormat
	{
		/// <summary>FinTS data type "dat": yyyymmdd.</summary>
		Yyyymmdd,
		/// <summary>XML schema date: yyyy-mm-dd.</summary>
		XML,
		/// <summary>SWIFT value date (MT940 :61:, :60F:): yymmdd; years 00-79 are 20yy, 80-99 are 19yy.</summary>
		VD,
		/// <summary>DTAUS execution date: ddmmyyyy.</summary>
		Dta
	}

	/// <summary>
	/// A calendar date that may be null. The default value is the null date.
	/// </summary>
	public struct SwiftDate
	{
		/// <summary>
		/// The null date.
		/// </summary>
		public static readonly SwiftDate NullDate = new SwiftDate();

		private readonly DateTime m_tDate;
		private readonly bool m_fSet;

		/// <summary>
		/// Constructs the date part of the given time.
		/// </summary>
		public SwiftDate(DateTime tDate)
		{
			m_tDate = tDate.Date;
			m_fSet = true;
		}

		/// <summary>
		/// True for the null date.
		/// </summary>
		public bool IsNull
		{
			get { return !m_fSet; }
		}

		/// <summary>
		/// Returns the date as a <see cref="DateTime"/>.
		/// </summary>
		/// <exception cref="InvalidOperationException">The date is null.</exception>
		public DateTime ToDateTime()
		{
			if (!m_fSet)
				throw new InvalidOperationException();
			return m_tDate;
		}

		/// <summary>
		/// Formats the date; the null date gives an empty string.
		/// </summary>
		public string ToString(SwiftDateFormat nFormat)
		{
			if (!m_fSet)
				return "";
			return m_tDate.ToString(_Pattern(nFormat), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses a date; null or an empty string give the null date.
		/// </summary>
		/// <exception cref="FormatException">The text is not a date in the given format.</exception>
		public static SwiftDate Parse(string sDate, SwiftDateFormat nFormat)
		{
			if (sDate == null || sDate.Length == 0)
				return NullDate;
			if (nFormat == SwiftDateFormat.VD)
			{
				if (sDate.Length != 6 || !SwiftCharset.IsNumeric(sDate))
					throw new FormatException();
				int nYear = int.Parse(sDate.Substring(0, 2), CultureInfo.InvariantCulture);
				nYear += (nYear < 80) ? 2000 : 1900;
				return _Make(nYear, int.Parse(sDate.Substring(2, 2), CultureInfo.InvariantCulture),
					int.Parse(sDate.Substring(4, 2), CultureInfo.InvariantCulture));
			}
			return new SwiftDate(DateTime.ParseExact(sDate, _Pattern(nFormat), CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Compares two dates; the null date is earlier than any other.
		/// </summary>
		public static bool operator <(SwiftDate aLeft, SwiftDate aRight)
		{
			return _Ticks(aLeft) < _Ticks(aRight);
		}

		/// <summary>
		/// Compares two dates; the null date is earlier than any other.
		/// </summary>
		public static bool operator >(SwiftDate aLeft, SwiftDate aRight)
		{
			return _Ticks(aLeft) > _Ticks(aRight);
		}

		/// <summary>
		/// Builds a date from its parts.
		/// </summary>
		/// <exception cref="FormatException">The parts are no valid date.</exception>
		internal static SwiftDate _Make(int nYear, int nMonth, int nDay)
		{
			if (nMonth < 1 || nMonth > 12 || nDay < 1 || nDay > DateTime.DaysInMonth(nYear, nMonth))
				throw new FormatException();
			return new SwiftDate(new DateTime(nYear, nMonth, nDay));
		}

		private static long _Ticks(SwiftDate aDate)
		{
			return aDate.m_fSet ? aDate.m_tDate.Ticks : -1;
		}

		private static string _Pattern(SwiftDateFormat nFormat)
		{
			switch (nFormat)
			{
				case SwiftDateFormat.Yyyymmdd:
					return "yyyyMMdd";
				case SwiftDateFormat.XML:
					return "yyyy-MM-dd";
				case SwiftDateFormat.VD:
					return "yyMMdd";
				case SwiftDateFormat.Dta:
					return "ddMMyyyy";
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
