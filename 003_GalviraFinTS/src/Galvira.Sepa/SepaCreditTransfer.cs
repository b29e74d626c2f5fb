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

		/// <summary>
		/// Constructs a payment information to be executed as soon as possible (1999-01-01).
		/// </summary>
		public SepaCreditTransferPaymentInformation()
		{
			RequestedExecutionDate = new DateTime(1999, 1, 1);
		}

		/// <summary>The payment information identification (PmtInfId).</summary>
		public string PaymentInformationId { get; set; }

		/// <summary>The requested execution date (ReqdExctnDt); 1999-01-01 for as soon as possible.</summary>
		public DateTime RequestedExecutionDate { get; set; }

		/// <summary>The debtor's name (Dbtr/Nm).</summary>
		public string DebtorName { get; set; }

		/// <summary>The debtor's account (DbtrAcct/Id/IBAN).</summary>
		public SepaIBAN DebtorAccountIBAN { get; set; }

		/// <summary>The debtor's bank (DbtrAgt/FinInstnId/BIC).</summary>
		public SepaBIC DebtorAgentBIC { get; set; }

		/// <summary>
		/// The transactions (<see cref="SepaCreditTransferTransactionInformation"/> objects).
		/// </summary>
		public IList TransactionInformations
		{
			get { return m_vTransactionInformations; }
		}

		internal void Write(XmlWriter w, string sNs)
		{
			w.WriteStartElement("PmtInf", sNs);
			SepaDocument._Text(w, sNs, "PmtInfId", PaymentInformationId);
			SepaDocument._Text(w, sNs, "PmtMtd", "TRF");
			w.WriteStartElement("PmtTpInf", sNs);
			w.WriteStartElement("SvcLvl", sNs);
			SepaDocument._Text(w, sNs, "Cd", "SEPA");
			w.WriteEndElement();
			w.WriteEndElement();
			SepaDocument._Text(w, sNs, "ReqdExctnDt", RequestedExecutionDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			w.WriteStartElement("Dbtr", sNs);
			SepaDocument._Text(w, sNs, "Nm", DebtorName);
			w.WriteEndElement();
			SepaIBAN._Write(w, sNs, "DbtrAcct", DebtorAccountIBAN);
			SepaBIC._Write(w, sNs, "DbtrAgt", DebtorAgentBIC);
			SepaDocument._Text(w, sNs, "ChrgBr", "SLEV");
			foreach (SepaCreditTransferTransactionInformation aTx in m_vTransactionInformations)
				aTx.Write(w, sNs);
			w.WriteEndElement();
		}
	}

	/// <summary>
	/// One credit transfer transaction: amount, creditor and purpose.
	/// </summary>
	public class SepaCreditTransferTransactionInformation
	{
		/// <summary>The end-to-end identification (PmtId/EndToEndId); "NOTPROVIDED" when null.</summary>
		public string EndToEndId { get; set; }

		/// <summary>The amount in euro (Amt/InstdAmt).</summary>
		public decimal Amount { get; set; }

		/// <summary>The creditor's bank (CdtrAgt/FinInstnId/BIC); not written when null.</summary>
		public SepaBIC CreditorAgentBIC { get; set; }

		/// <summary>The creditor's name (Cdtr/Nm).</summary>
		public string CreditorName { get; set; }

		/// <summary>The creditor's account (CdtrAcct/Id/IBAN).</summary>
		public SepaIBAN CreditorAccountIBAN { get; set; }

		/// <summary>The unstructured remittance information (RmtInf/Ustrd); not written when null.</summary>
		public string RemittanceInformation { get; set; }

		internal void Write(XmlWriter w, string sNs)
		{
			w.WriteStartElement("CdtTrfTxInf", sNs);
			w.WriteStartElement("PmtId", sNs);
			SepaDocument._Text(w, sNs, "EndToEndId", EndToEndId ?? "NOTPROVIDED");
			w.WriteEndElement();
			w.WriteStartElement("Amt", sNs);
			w.WriteStartElement("InstdAmt", sNs);
			w.WriteAttributeString("Ccy", "EUR");
			w.WriteString(SepaDocument._Amount(Amount));
			w.WriteEndElement();
			w.WriteEndElement();
			if (CreditorAgentBIC != null)
				SepaBIC._Write(w, sNs, "CdtrAgt", CreditorAgentBIC);
			w.WriteStartElement("Cdtr", sNs);
			SepaDocument._Text(w, sNs, "Nm", CreditorName);
			w.WriteEndElement();
			SepaIBAN._Write(w, sNs, "CdtrAcct", CreditorAccountIBAN);
			if (RemittanceInformation != null)
			{
				w.WriteStartElement("RmtInf", sNs);
				SepaDocument._Text(w, sNs, "Ustrd", RemittanceInformation);
				w.WriteEndElement();
			}
			w.WriteEndElement();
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

		internal static void _Write(XmlWriter w, string sNs, string sElement, SepaIBAN aIBAN)
		{
			w.WriteStartElement(sElement, sNs);
			w.WriteStartElement("Id", sNs);
			SepaDocument._Text(w, sNs, "IBAN", aIBAN == null ? null : aIBAN.IBAN);
			w.WriteEndElement();
			w.WriteEndElement();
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

		internal static void _Write(XmlWriter w, string sNs, string sElement, SepaBIC aBIC)
		{
			w.WriteStartElement(sElement, sNs);
			w.WriteStartElement("FinInstnId", sNs);
			SepaDocument._Text(w, sNs, "BIC", aBIC == null ? null : aBIC.BIC);
			w.WriteEndElement();
			w.WriteEndElement();
		}
	}
}
