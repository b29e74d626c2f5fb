using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using Galvira.Swift;

namespace Galvira.Sepa
{
	/// <summary>
	/// A payment information of a credit transfer initiation: the debtor's side and its transactions.
	/// </summary>
	public class SepaCreditTransferPaymentInformation
	{
		private readonly ArrayList m_vTransactionInformations = new ArrayList();
		private string m_sPaymentInformationId;
		private DateTime m_tRequestedExecutionDate;
		private string m_sDebtorName;
		private SepaIBAN m_aDebtorAccountIBAN;
		private SepaBIC m_aDebtorAgentBIC;

		/// <summary>
		/// Constructs a payment information to be executed as soon as possible (1999-01-01).
		/// </summary>
		public SepaCreditTransferPaymentInformation()
		{
			m_tRequestedExecutionDate = new DateTime(1999, 1, 1);
		}

		/// <summary>The payment information identification (PmtInfId).</summary>
		public string PaymentInformationId
		{
			get { return m_sPaymentInformationId; }
			set { m_sPaymentInformationId = value; }
		}

		/// <summary>The requested execution date (ReqdExctnDt); 1999-01-01 for as soon as possible.</summary>
		public DateTime RequestedExecutionDate
		{
			get { return m_tRequestedExecutionDate; }
			set { m_tRequestedExecutionDate = value; }
		}

		/// <summary>The debtor's name (Dbtr/Nm).</summary>
		public string DebtorName
		{
			get { return m_sDebtorName; }
			set { m_sDebtorName = value; }
		}

		/// <summary>The debtor's account (DbtrAcct/Id/IBAN).</summary>
		public SepaIBAN DebtorAccountIBAN
		{
			get { return m_aDebtorAccountIBAN; }
			set { m_aDebtorAccountIBAN = value; }
		}

		/// <summary>The debtor's bank (DbtrAgt/FinInstnId/BIC).</summary>
		public SepaBIC DebtorAgentBIC
		{
			get { return m_aDebtorAgentBIC; }
			set { m_aDebtorAgentBIC = value; }
		}

		/// <summary>
		/// The transactions (<see cref="SepaCreditTransferTransactionInformation"/> objects).
		/// </summary>
		public IList TransactionInformations
		{
			get { return m_vTransactionInformations; }
		}

		internal void Write(XmlWriter aWriter, string sNs)
		{
			aWriter.WriteStartElement("PmtInf", sNs);
			SepaDocument._Text(aWriter, sNs, "PmtInfId", PaymentInformationId);
			SepaDocument._Text(aWriter, sNs, "PmtMtd", "TRF");
			aWriter.WriteStartElement("PmtTpInf", sNs);
			aWriter.WriteStartElement("SvcLvl", sNs);
			SepaDocument._Text(aWriter, sNs, "Cd", "SEPA");
			aWriter.WriteEndElement();
			aWriter.WriteEndElement();
			SepaDocument._Text(aWriter, sNs, "ReqdExctnDt", RequestedExecutionDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			aWriter.WriteStartElement("Dbtr", sNs);
			SepaDocument._Text(aWriter, sNs, "Nm", DebtorName);
			aWriter.WriteEndElement();
			SepaIBAN._Write(aWriter, sNs, "DbtrAcct", DebtorAccountIBAN);
			SepaBIC._Write(aWriter, sNs, "DbtrAgt", DebtorAgentBIC);
			SepaDocument._Text(aWriter, sNs, "ChrgBr", "SLEV");
			foreach (SepaCreditTransferTransactionInformation aTx in m_vTransactionInformations)
				aTx.Write(aWriter, sNs);
			aWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// One credit transfer transaction: amount, creditor and purpose.
	/// </summary>
	public class SepaCreditTransferTransactionInformation
	{
		private string m_sEndToEndId;
		private decimal m_dAmount;
		private SepaBIC m_aCreditorAgentBIC;
		private string m_sCreditorName;
		private SepaIBAN m_aCreditorAccountIBAN;
		private string m_sRemittanceInformation;

		/// <summary>The end-to-end identification (PmtId/EndToEndId); "NOTPROVIDED" when null.</summary>
		public string EndToEndId
		{
			get { return m_sEndToEndId; }
			set { m_sEndToEndId = value; }
		}

		/// <summary>The amount in euro (Amt/InstdAmt).</summary>
		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; }
		}

		/// <summary>The creditor's bank (CdtrAgt/FinInstnId/BIC); not written when null.</summary>
		public SepaBIC CreditorAgentBIC
		{
			get { return m_aCreditorAgentBIC; }
			set { m_aCreditorAgentBIC = value; }
		}

		/// <summary>The creditor's name (Cdtr/Nm).</summary>
		public string CreditorName
		{
			get { return m_sCreditorName; }
			set { m_sCreditorName = value; }
		}

		/// <summary>The creditor's account (CdtrAcct/Id/IBAN).</summary>
		public SepaIBAN CreditorAccountIBAN
		{
			get { return m_aCreditorAccountIBAN; }
			set { m_aCreditorAccountIBAN = value; }
		}

		/// <summary>The unstructured remittance information (RmtInf/Ustrd); not written when null.</summary>
		public string RemittanceInformation
		{
			get { return m_sRemittanceInformation; }
			set { m_sRemittanceInformation = value; }
		}

		internal void Write(XmlWriter aWriter, string sNs)
		{
			aWriter.WriteStartElement("CdtTrfTxInf", sNs);
			aWriter.WriteStartElement("PmtId", sNs);
			SepaDocument._Text(aWriter, sNs, "EndToEndId", EndToEndId ?? "NOTPROVIDED");
			aWriter.WriteEndElement();
			aWriter.WriteStartElement("Amt", sNs);
			aWriter.WriteStartElement("InstdAmt", sNs);
			aWriter.WriteAttributeString("Ccy", "EUR");
			aWriter.WriteString(SepaDocument._Amount(Amount));
			aWriter.WriteEndElement();
			aWriter.WriteEndElement();
			if (CreditorAgentBIC != null)
				SepaBIC._Write(aWriter, sNs, "CdtrAgt", CreditorAgentBIC);
			aWriter.WriteStartElement("Cdtr", sNs);
			SepaDocument._Text(aWriter, sNs, "Nm", CreditorName);
			aWriter.WriteEndElement();
			SepaIBAN._Write(aWriter, sNs, "CdtrAcct", CreditorAccountIBAN);
			if (RemittanceInformation != null)
			{
				aWriter.WriteStartElement("RmtInf", sNs);
				SepaDocument._Text(aWriter, sNs, "Ustrd", RemittanceInformation);
				aWriter.WriteEndElement();
			}
			aWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// An IBAN of a SEPA document, its check digits verified.
	/// </summary>
	public class SepaIBAN
	{
		private readonly string m_sIBAN;

		/// <summary>
		/// Constructs an IBAN from its text; blanks are dropped.
		/// </summary>
		/// <exception cref="ArgumentException">The text is no IBAN or its check digits are wrong.</exception>
		public SepaIBAN(string sIBAN)
		{
			if (sIBAN == null)
				throw new ArgumentNullException();
			string s = sIBAN.Replace(" ", "");
			if (s.Length < 5 || s.Length > 34 || !SwiftCharset.IsAlpha(s.Substring(0, 2))
				|| !SwiftCharset.IsNumeric(s.Substring(2, 2)) || !SwiftCharset.IsAlphaNumeric(s)
				|| SwiftIBAN.Mod97(s.Substring(4) + s.Substring(0, 4)) != 1)
			{
				throw new ArgumentException("IBAN");
			}
			m_sIBAN = s;
		}

		/// <summary>The IBAN in its electronic form (no blanks).</summary>
		public string IBAN
		{
			get { return m_sIBAN; }
		}

		internal static void _Write(XmlWriter aWriter, string sNs, string sElement, SepaIBAN aIBAN)
		{
			aWriter.WriteStartElement(sElement, sNs);
			aWriter.WriteStartElement("Id", sNs);
			SepaDocument._Text(aWriter, sNs, "IBAN", aIBAN == null ? null : aIBAN.IBAN);
			aWriter.WriteEndElement();
			aWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// A BIC of a SEPA document.
	/// </summary>
	public class SepaBIC
	{
		private readonly string m_sBIC;

		/// <summary>
		/// Constructs a BIC from its text.
		/// </summary>
		/// <exception cref="ArgumentException">The text is no valid BIC.</exception>
		public SepaBIC(string sBIC)
		{
			if (!SwiftBIC.IsValid(sBIC))
				throw new ArgumentException("BIC");
			m_sBIC = sBIC;
		}

		/// <summary>The BIC.</summary>
		public string BIC
		{
			get { return m_sBIC; }
		}

		internal static void _Write(XmlWriter aWriter, string sNs, string sElement, SepaBIC aBIC)
		{
			aWriter.WriteStartElement(sElement, sNs);
			aWriter.WriteStartElement("FinInstnId", sNs);
			SepaDocument._Text(aWriter, sNs, "BIC", aBIC == null ? null : aBIC.BIC);
			aWriter.WriteEndElement();
			aWriter.WriteEndElement();
		}
	}
}
