using System;
using System.Xml;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Schedule details of a standing order (FinSto).
	/// </summary>
	public class FinStoDetails : FinPersist
	{
		private SwiftDate m_tExecuteFirstTimeOn;		
		private FinStoTimeUnit m_nTimeUnit;				
		private int m_nPeriodLen;						
		private int m_nExecDay;							
		private SwiftDate m_tLastScheduledDate;			

		/// <summary>
		/// Construct a new empty object.
		/// </summary>
		/// <remarks>This constructor sets the XML element name used by a container object
		/// that stores FinStoDetails.</remarks>
		public FinStoDetails() : base("StandingOrder_Details") {}
		
		/// <summary>
		/// The date of the first time that the standing order should be executed.
		/// </summary>
		public SwiftDate ExecuteFirstTimeOn 
		{
			get {return m_tExecuteFirstTimeOn;}
			set {m_tExecuteFirstTimeOn = value;}
		}

		/// <summary>
		/// Unit with which time between executions is measured.
		/// </summary>
		public FinStoTimeUnit TimeUnit 
		{
			get {return m_nTimeUnit;}
			set {m_nTimeUnit = value;}
		}

		/// <summary>
		/// Number of TimeIntervals between executions.
		/// </summary>
		public int PeriodLen 
		{
			get {return m_nPeriodLen;}
			set 
			{
				// The setter only bounds the value to 0..99. Validate applies the tighter limits
				// for each time unit, and 0 means unset.
				if(value < 0 || value > 99)
					throw new ArgumentOutOfRangeException();
				m_nPeriodLen = value;
			}
		}

		/// <summary>
		/// Execution day, within week or month.
		/// </summary>
		public int ExecDay
		{
			get {return m_nExecDay;}
			set 
			{
				// Same 0..99 bound as PeriodLen. The allowed days depend on TimeUnit and are
				// checked in Validate.
				if(value < 0 || value > 99)
					throw new ArgumentOutOfRangeException();
				m_nExecDay = value;
			}
		}

		/// <summary>
		/// The date of the last scheduled execution.
		/// </summary>
		public SwiftDate LastScheduledDate
		{
			get {return m_tLastScheduledDate;}
			set {m_tLastScheduledDate = value;}
		}

		/// <summary>
		/// Check validity of FinStoDetails.
		/// </summary>
		/// <returns>True if valid.</returns>
		public bool Validate()
		{
			if(m_tExecuteFirstTimeOn.IsNull)
				return false;

			switch(m_nTimeUnit)
			{
				case FinStoTimeUnit.Month:
					// Monthly orders need a period of 1..12 and an ExecDay of 1..31 or 97..99. Day
					// 0 is rejected here.
					if(m_nPeriodLen == 0 || m_nPeriodLen > 12)
						return false;
					else if(m_nExecDay == 0 || (m_nExecDay > 31 && m_nExecDay < 97))
						return false;
					break;
				case FinStoTimeUnit.Week:
					// Weekly orders need a period of 1..52 and an ExecDay of 0..7. Unlike monthly
					// orders, day 0 passes.
					if(m_nPeriodLen == 0 || m_nPeriodLen > 52)
						return false;
					else if(m_nExecDay > 7)
						return false;
					break;
				// FinStoTimeUnit.Null and every other unit make the details invalid.
				default:
					return false;
			}

			// LastScheduledDate cannot be before first execute date
			if(!m_tLastScheduledDate.IsNull && m_tLastScheduledDate < m_tExecuteFirstTimeOn)
				return false;

			return true;
		}

		/// <summary>
		/// Write contents in XML.
		/// </summary>
		/// <param name="aXmlWriter">XmlWriter stream to write data in.</param>
		/// <exception cref="ArgumentNullException">aXmlWriter is null.</exception>
		public override void WriteXml(System.Xml.XmlWriter aXmlWriter)
		{
			// Validate parameters
			if(aXmlWriter == null)
				throw new ArgumentNullException();

			// Zero and null values are not written. ReadXml leaves a field untouched when its
			// element is missing, so those values read back as defaults.
			if(!m_tExecuteFirstTimeOn.IsNull)
				aXmlWriter.WriteElementString("Execute_FirstTimeOn", m_tExecuteFirstTimeOn.ToString(SwiftDateFormat.XML));
			// Writing TimeUnit as a single character string.
			if(m_nTimeUnit != FinStoTimeUnit.Null)
				aXmlWriter.WriteElementString("TimeUnit", ((char)m_nTimeUnit).ToString());
			if(m_nPeriodLen != 0)
				aXmlWriter.WriteElementString("PeriodLen", System.Xml.XmlConvert.ToString(m_nPeriodLen));
			if(m_nExecDay != 0)
				aXmlWriter.WriteElementString("ExecDay", System.Xml.XmlConvert.ToString(m_nExecDay));
			if(!m_tLastScheduledDate.IsNull)
				aXmlWriter.WriteElementString("LastScheduledDate", m_tLastScheduledDate.ToString(SwiftDateFormat.XML));
		}

		/// <summary>
		/// Read contents in XML.
		/// </summary>
		/// <param name="aXmlReader">XmlReader stream to read data from.</param>
		/// <exception cref="ArgumentNullException">aXmlReader is null.</exception>
		public override void ReadXml(XmlReader aXmlReader)
		{
			// Validate parameters
			if(aXmlReader == null)
				throw new ArgumentNullException();
			
			// Each IsStartElement checks only the current node, so elements must arrive in the
			// order WriteXml emits them. An element out of order stays unread, and the checks
			// after it do not match.
			if(aXmlReader.IsStartElement("Execute_FirstTimeOn"))
				this.ExecuteFirstTimeOn = SwiftDate.Parse(aXmlReader.ReadElementString(), SwiftDateFormat.XML);

			if(aXmlReader.IsStartElement("TimeUnit"))
			{
				string s = aXmlReader.ReadElementString();
				// An empty TimeUnit element leaves the current unit unchanged.
				if(s.Length > 0)
					this.TimeUnit = (FinStoTimeUnit)s[0];
			}

			// This assigns through the setter, so a stored value outside 0..99 throws
			// ArgumentOutOfRangeException while reading.
			if(aXmlReader.IsStartElement("PeriodLen"))
				this.PeriodLen = System.Xml.XmlConvert.ToInt32(aXmlReader.ReadElementString());

			if(aXmlReader.IsStartElement("ExecDay"))
				this.ExecDay = System.Xml.XmlConvert.ToInt32(aXmlReader.ReadElementString());

			if(aXmlReader.IsStartElement("LastScheduledDate"))
				this.LastScheduledDate = SwiftDate.Parse(aXmlReader.ReadElementString(), SwiftDateFormat.XML);
		}

	}
}
