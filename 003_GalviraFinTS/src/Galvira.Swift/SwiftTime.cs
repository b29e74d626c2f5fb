using System;
using System.Globalization;

namespace Galvira.Swift
{
	/// <summary>
	/// A time of day to the second that may be null. The default value is the null time.
	/// </summary>
	public struct SwiftTime
	{
		private readonly TimeSpan m_tTime;
		private readonly bool m_fSet;

		/// <summary>
		/// Constructs the time of day of the given time, to the second.
		/// </summary>
		public SwiftTime(DateTime tTime)
		{
			m_tTime = new TimeSpan(tTime.Hour, tTime.Minute, tTime.Second);
			m_fSet = true;
		}

		/// <summary>
		/// True for the null time.
		/// </summary>
		public bool IsNull
		{
			get { return !m_fSet; }
		}

		/// <summary>
		/// Parses a FinTS time "hhmmss" or a time "hh:mm:ss"; null or an empty string give the null time.
		/// </summary>
		/// <exception cref="FormatException">The text is no such time.</exception>
		public static SwiftTime Parse(string sTime)
		{
			if (sTime == null || sTime.Length == 0)
				return new SwiftTime();
			string sDigits = (sTime.Length == 8 && sTime[2] == ':' && sTime[5] == ':')
				? sTime.Replace(":", "") : sTime;
			if (sDigits.Length != 6 || !SwiftCharset.IsNumeric(sDigits))
				throw new FormatException();
			int nHour = int.Parse(sDigits.Substring(0, 2), CultureInfo.InvariantCulture);
			int nMinute = int.Parse(sDigits.Substring(2, 2), CultureInfo.InvariantCulture);
			int nSecond = int.Parse(sDigits.Substring(4, 2), CultureInfo.InvariantCulture);
			if (nHour > 23 || nMinute > 59 || nSecond > 59)
				throw new FormatException();
			return new SwiftTime(new DateTime(1, 1, 1, nHour, nMinute, nSecond));
		}

		/// <summary>
		/// Formats the time as FinTS "hhmmss"; the null time gives an empty string.
		/// </summary>
		public override string ToString()
		{
			return ToString(false);
		}

		/// <summary>
		/// Formats the time as "hh:mm:ss" (with colons) or "hhmmss"; the null time gives an empty string.
		/// </summary>
		public string ToString(bool fColons)
		{
			if (!m_fSet)
				return "";
			return m_tTime.ToString(fColons ? @"hh\:mm\:ss" : "hhmmss", CultureInfo.InvariantCulture);
		}
	}
}
