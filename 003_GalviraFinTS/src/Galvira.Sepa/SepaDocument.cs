using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Galvira.Sepa
{
	/// <summary>
	/// A SEPA credit transfer initiation document (pain.001), written with its namespace,
	/// schema location and encoding.
	/// </summary>
	public class SepaDocument
	{
		private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

		private readonly SepaPaymentInitiation m_aPaymentInitiation;
		private Encoding m_aXmlEncoding;
		private string m_sXmlNamespace;
		private string m_sXmlSchemaLocation;

		/// <summary>
		/// Constructs an empty document of the given message type.
		/// </summary>
		/// <param name="sPainTag">The message type, e.g. "pain.001.001.02".</param>
		public SepaDocument(string sPainTag)
		{
			if (sPainTag == null)
				throw new ArgumentNullException();
			m_aPaymentInitiation = new SepaPaymentInitiation(sPainTag);
		}

		/// <summary>
		/// The payment initiation the document carries.
		/// </summary>
		public SepaPaymentInitiation PaymentInitiation
		{
			get { return m_aPaymentInitiation; }
		}

		/// <summary>
		/// The encoding of the written document; UTF-8 (without byte order mark) when null.
		/// </summary>
		public Encoding XmlEncoding
		{
			get { return m_aXmlEncoding; }
			set { m_aXmlEncoding = value; }
		}

		/// <summary>
		/// The namespace of the document's elements, e.g. "urn:sepade:xsd:pain.001.001.02"; none when null.
		/// </summary>
		public string XmlNamespace
		{
			get { return m_sXmlNamespace; }
			set { m_sXmlNamespace = value; }
		}

		/// <summary>
		/// The schema file named in xsi:schemaLocation beside the namespace; not written when null.
		/// </summary>
		public string XmlSchemaLocation
		{
			get { return m_sXmlSchemaLocation; }
			set { m_sXmlSchemaLocation = value; }
		}

		/// <summary>
		/// Writes the document to a stream.
		/// </summary>
		public void WriteDocument(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();
			Encoding aEncoding = XmlEncoding;
			if (aEncoding == null || aEncoding.CodePage == 65001)
				aEncoding = new UTF8Encoding(false);
			XmlWriterSettings aSettings = new XmlWriterSettings();
			aSettings.Encoding = aEncoding;
			aSettings.Indent = true;
			string sNs = XmlNamespace ?? "";
			using (XmlWriter aWriter = XmlWriter.Create(aStream, aSettings))
			{
				aWriter.WriteStartDocument();
				aWriter.WriteStartElement("Document", sNs);
				if (XmlSchemaLocation != null)
				{
					aWriter.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
					aWriter.WriteAttributeString("schemaLocation", XsiNamespace, (sNs + " " + XmlSchemaLocation).Trim());
				}
				m_aPaymentInitiation.Write(aWriter, sNs);
				aWriter.WriteEndElement();
				aWriter.WriteEndDocument();
			}
		}

		/// <summary>
		/// Writes an element holding text.
		/// </summary>
		internal static void _Text(XmlWriter aWriter, string sNs, string sName, string sText)
		{
			aWriter.WriteElementString(sName, sNs, sText ?? "");
		}

		/// <summary>
		/// Writes an amount with two decimals and a point.
		/// </summary>
		internal static string _Amount(decimal dAmount)
		{
			return dAmount.ToString("0.00", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The payment initiation of a document: group header and payment informations.
	/// </summary>
	public class SepaPaymentInitiation
	{
		private readonly string m_sTagName;
		private readonly SepaGroupHeader m_aGroupHeader;
		private readonly ArrayList m_vPaymentInformations = new ArrayList();

		internal SepaPaymentInitiation(string sTagName)
		{
			m_sTagName = sTagName;
			m_aGroupHeader = new SepaGroupHeader(this);
		}

		/// <summary>
		/// The message type, e.g. "pain.001.001.02".
		/// </summary>
		public string TagName
		{
			get { return m_sTagName; }
		}

		/// <summary>
		/// The group header.
		/// </summary>
		public SepaGroupHeader GroupHeader
		{
			get { return m_aGroupHeader; }
		}

		/// <summary>
		/// The payment informations (<see cref="SepaCreditTransferPaymentInformation"/> objects).
		/// </summary>
		public IList PaymentInformations
		{
			get { return m_vPaymentInformations; }
		}

		/// <summary>
		/// Writes the element of the initiation: named after the message type in version 02
		/// ("pain.001.001.02", "pain.001.002.02"), CstmrCdtTrfInitn in later versions.
		/// </summary>
		internal void Write(XmlWriter aWriter, string sNs)
		{
			bool fVersion2 = m_sTagName.EndsWith(".02");
			aWriter.WriteStartElement(fVersion2 ? m_sTagName : "CstmrCdtTrfInitn", sNs);
			m_aGroupHeader.Write(aWriter, sNs, fVersion2);
			foreach (SepaCreditTransferPaymentInformation aInfo in m_vPaymentInformations)
				aInfo.Write(aWriter, sNs);
			aWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// The group header of a payment initiation.
	/// </summary>
	public class SepaGroupHeader
	{
		private readonly SepaPaymentInitiation m_aOwner;
		private string m_sMessageId;
		private DateTime m_tCreationDateTime;
		private string m_sInitiatingPartyName;

		internal SepaGroupHeader(SepaPaymentInitiation aOwner)
		{
			m_aOwner = aOwner;
			m_tCreationDateTime = DateTime.Now;
		}

		/// <summary>The message identification (MsgId).</summary>
		public string MessageId
		{
			get { return m_sMessageId; }
			set { m_sMessageId = value; }
		}

		/// <summary>The time the message was created (CreDtTm); the time of construction unless set.</summary>
		public DateTime CreationDateTime
		{
			get { return m_tCreationDateTime; }
			set { m_tCreationDateTime = value; }
		}

		/// <summary>The name of the initiating party (InitgPty/Nm).</summary>
		public string InitiatingPartyName
		{
			get { return m_sInitiatingPartyName; }
			set { m_sInitiatingPartyName = value; }
		}

		/// <summary>
		/// The number of transactions in all payment informations (NbOfTxs).
		/// </summary>
		private int NumberOfTransactions
		{
			get
			{
				int nCount = 0;
				foreach (SepaCreditTransferPaymentInformation aInfo in m_aOwner.PaymentInformations)
					nCount += aInfo.TransactionInformations.Count;
				return nCount;
			}
		}

		/// <summary>
		/// The sum of the amounts of all transactions (CtrlSum).
		/// </summary>
		public decimal ControlSum
		{
			get
			{
				decimal dSum = 0M;
				foreach (SepaCreditTransferPaymentInformation aInfo in m_aOwner.PaymentInformations)
					foreach (SepaCreditTransferTransactionInformation aTx in aInfo.TransactionInformations)
						dSum += aTx.Amount;
				return dSum;
			}
		}

		internal void Write(XmlWriter aWriter, string sNs, bool fVersion2)
		{
			aWriter.WriteStartElement("GrpHdr", sNs);
			SepaDocument._Text(aWriter, sNs, "MsgId", MessageId);
			SepaDocument._Text(aWriter, sNs, "CreDtTm", CreationDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
			SepaDocument._Text(aWriter, sNs, "NbOfTxs", NumberOfTransactions.ToString(CultureInfo.InvariantCulture));
			SepaDocument._Text(aWriter, sNs, "CtrlSum", SepaDocument._Amount(ControlSum));
			if (fVersion2)
				SepaDocument._Text(aWriter, sNs, "Grpg", "MIXD");
			aWriter.WriteStartElement("InitgPty", sNs);
			SepaDocument._Text(aWriter, sNs, "Nm", InitiatingPartyName);
			aWriter.WriteEndElement();
			aWriter.WriteEndElement();
		}
	}
}
