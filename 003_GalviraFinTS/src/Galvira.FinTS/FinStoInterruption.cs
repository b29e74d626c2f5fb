using System;
using System.Xml;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Interrupted SEPA periodic transfers.
	/// </summary>
	public class FinStoInterruption : FinPersist
	{
		/// <summary>
		/// Initializes a new instance of the FinStoInterruption class.
		/// </summary>
		public FinStoInterruption() : base("Interruption")
		{
		}

		/// <summary>
		/// The value of this Boolean element is "true" to signalize the execution of the order (order containing this Unterbrechung element) only once a year.
		/// In this case the order is alwayes executed until the next time period occur. If this element is filled with "false" or this element is skipped,
		/// the order will be executed accordingly to the transmitted scheduling.
		/// </summary>
		public bool AnnualInterruption
		{
			get
			{
				return m_fAnnualInterruption;
			}
			set
			{
				m_fAnnualInterruption = value;
			}
		}

		/// <summary>
		/// The date of the first day of the interruption.
		/// </summary>
		public SwiftDate InterruptionFrom
		{
			get
			{
				return m_tInterruptionFrom;
			}
			set
			{
				m_tInterruptionFrom = value;
			}
		}

		/// <summary>
		/// The date of the last day of the interruption.
		/// </summary>
		public SwiftDate InterruptionTo
		{
			get
			{
				return m_tInterruptionTo;
			}
			set
			{
				m_tInterruptionTo = value;
			}
		}

		/// <summary>
		/// This element contains the number of transactions concerning the specified account which could not be executed
		/// due to insufficient funds in the time range described in the segment SaldoInstitut as liquidity period.
		/// This is the case when the funds are insufficient to the payment on a specific day but are enough to settle the payments of other days.
		/// </summary>
		public int PaymtSkippedNo
		{
			get
			{
				return m_nPaymtSkippedNo;
			}
			set
			{
				// Same 0..99 bound as the other two-digit counters. Validate also ties a nonzero
				// value to InterruptionTo.
				if (value < 0 || value > 99)
					throw new ArgumentOutOfRangeException();
				m_nPaymtSkippedNo = value;
			}
		}

		/// <summary>
		/// This element is used to contain the amount of the next order after the interruption, with defines the new interrupted order entirely or partial.
		/// As new interrupted order is understood a new defined order which will be executed after the present defined order.
		/// </summary>
		public SwiftAmt DifferingAmt
		{
			get
			{
				return m_tDifferingAmt;
			}
			set
			{
				m_tDifferingAmt = value;
			}
		}

		/// <summary>
		/// When both dates are set, To must not be before From. A nonzero skip count is allowed
		/// only while InterruptionTo is unset. A single date on its own always passes.
		/// </summary>
		public bool Validate()
		{
			if (!m_tInterruptionFrom.IsNull && !m_tInterruptionTo.IsNull && m_tInterruptionTo < m_tInterruptionFrom)
				return false;
			if (!m_tInterruptionTo.IsNull && m_nPaymtSkippedNo != 0)
				return false;
			return true;
		}

		public override void WriteXml(XmlWriter aXmlWriter)
		{
			if (aXmlWriter == null)
				throw new ArgumentNullException();

			// This element is always written, even when false, because ReadXml reads it by name
			// without a check. If it is missing there, XmlReader throws XmlException.
			aXmlWriter.WriteElementString("AnnualInterruption", XmlConvert.ToString(m_fAnnualInterruption));
			if (!m_tInterruptionFrom.IsNull)
				aXmlWriter.WriteElementString("Interruption_From", m_tInterruptionFrom.ToString(SwiftDateFormat.XML));
			if (!m_tInterruptionTo.IsNull)
				aXmlWriter.WriteElementString("Interruption_To", m_tInterruptionTo.ToString(SwiftDateFormat.XML));
			// A zero count is omitted, and ReadXml then leaves the field at 0.
			if (m_nPaymtSkippedNo > 0)
				aXmlWriter.WriteElementString("PaymtSkipped_No", XmlConvert.ToString(m_nPaymtSkippedNo));
			if (!m_tDifferingAmt.IsNull)
			{
				aXmlWriter.WriteStartElement("DifferingAmt");
				// The value is written with '.' as the decimal separator. Currency follows Value,
				// the order ReadXml requires.
				aXmlWriter.WriteElementString("Value", SwiftAmt.Format(m_tDifferingAmt.Value, '.', -1));
				aXmlWriter.WriteElementString("Currency", m_tDifferingAmt.Currency);
				aXmlWriter.WriteEndElement();
			}
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			if (aXmlReader == null)
				throw new ArgumentNullException();
			AnnualInterruption = XmlConvert.ToBoolean(aXmlReader.ReadElementString("AnnualInterruption"));
			if (aXmlReader.IsStartElement("Interruption_From"))
				InterruptionFrom = SwiftDate.Parse(aXmlReader.ReadElementString(), SwiftDateFormat.XML);
			if (aXmlReader.IsStartElement("Interruption_To"))
				InterruptionTo = SwiftDate.Parse(aXmlReader.ReadElementString(), SwiftDateFormat.XML);
			if (aXmlReader.IsStartElement("PaymtSkipped_No"))
				PaymtSkippedNo = XmlConvert.ToInt32(aXmlReader.ReadElementString());
			if (aXmlReader.IsStartElement("DifferingAmt"))
			{
				aXmlReader.ReadStartElement();
				string sVal = aXmlReader.ReadElementString("Value");
				string sCcy= aXmlReader.ReadElementString("Currency");
				m_tDifferingAmt = new SwiftAmt(sVal, sCcy);
				aXmlReader.ReadEndElement();
			}
		}

		private bool m_fAnnualInterruption;
		private SwiftDate m_tInterruptionFrom;
		private SwiftDate m_tInterruptionTo;
		private int m_nPaymtSkippedNo;
		private SwiftAmt m_tDifferingAmt;
	}
}
