/*
 * Builds one SEPA credit transfer document with a single payment block holding two transfers,
 * writes it to bytes and loads those bytes into an XmlDocument to check, element by element, what
 * the writer emitted. The shared builder _Document fills the group header, the debtor side and the
 * transactions. Each test then sets the encoding, and optionally the namespace and schema
 * location, before WriteDocument, since these settings shape the XML prolog and root. The theory
 * runs two pain tags whose initiation element and grouping element differ, and the fact checks
 * that a single-byte encoding really reaches the bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Galvira.Sepa;
using Xunit;

namespace FinTS.Tests.Swift
{
	/// <summary>
	/// A pain.001 credit transfer document written as FinSepaSingOrderBuilder sets it up, and read back.
	/// </summary>
	public class SepaDocumentTests
	{
		/// <summary>
		/// Fills the header and one payment block with two transfers. The first transfer sets no
		/// EndToEndId, and the second sets no creditor BIC and no remittance text, so the tests can
		/// see how the writer treats absent values. The amounts 1000.5 and 250 are what the control
		/// sum checks rely on.
		/// </summary>
		private static SepaDocument _Document(string sPainTag)
		{
			SepaDocument aDoc = new SepaDocument(sPainTag);
			aDoc.PaymentInitiation.GroupHeader.MessageId = "MSG-0001";
			aDoc.PaymentInitiation.GroupHeader.CreationDateTime = new DateTime(2026, 12, 10, 18, 30, 5);
			aDoc.PaymentInitiation.GroupHeader.InitiatingPartyName = "Hans Muster";
			SepaCreditTransferPaymentInformation aInfo = new SepaCreditTransferPaymentInformation();
			aInfo.PaymentInformationId = "PMT-1";
			aInfo.DebtorName = "Hans Muster";
			aInfo.DebtorAccountIBAN = new SepaIBAN("DE89370400440532013000");
			aInfo.DebtorAgentBIC = new SepaBIC("COBADEFFXXX");
			aDoc.PaymentInitiation.PaymentInformations.Add(aInfo);
			SepaCreditTransferTransactionInformation aTx = new SepaCreditTransferTransactionInformation();
			aTx.Amount = 1000.5M;
			aTx.CreditorName = "Stadtwerke Musterstadt";
			aTx.CreditorAccountIBAN = new SepaIBAN("DE02120300000000202051");
			aTx.CreditorAgentBIC = new SepaBIC("BYLADEM1001");
			aTx.RemittanceInformation = "Kd-Nr 4711";
			aInfo.TransactionInformations.Add(aTx);
			SepaCreditTransferTransactionInformation aTx2 = new SepaCreditTransferTransactionInformation();
			aTx2.EndToEndId = "E2E-2";
			aTx2.Amount = 250M;
			aTx2.CreditorName = "Arbeitgeber AG";
			aTx2.CreditorAccountIBAN = new SepaIBAN("DE02700202700010108669");
			aInfo.TransactionInformations.Add(aTx2);
			return aDoc;
		}

		[Theory]
		[InlineData("pain.001.001.02", "pain.001.001.02", true)]
		[InlineData("pain.001.002.03", "CstmrCdtTrfInitn", false)]
		public void Pain001IsWrittenAndReadBack(string sPainTag, string sInitiationElement, bool fGrouping)
		{
			SepaDocument aDoc = _Document(sPainTag);
			aDoc.XmlEncoding = Encoding.UTF8;
			aDoc.XmlNamespace = "urn:sepade:xsd:" + sPainTag;
			aDoc.XmlSchemaLocation = sPainTag + ".xsd";
			((SepaCreditTransferPaymentInformation) aDoc.PaymentInitiation.PaymentInformations[0]).RequestedExecutionDate = new DateTime(2026, 12, 14);
			// ControlSum is never assigned, so it must come from the transactions: 1000.5 + 250 =
			// 1250.5.
			Assert.Equal(1250.5M, aDoc.PaymentInitiation.GroupHeader.ControlSum);

			byte[] vbDoc;
			using (MemoryStream aStream = new MemoryStream())
			{
				aDoc.WriteDocument(aStream);
				vbDoc = aStream.ToArray();
			}
			string sText = Encoding.UTF8.GetString(vbDoc);
			// The bytes are decoded only to check the declaration, which must name the encoding in
			// lower case as utf-8.
			Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", sText);

			XmlDocument aXml = new XmlDocument();
			aXml.Load(new MemoryStream(vbDoc));
			XmlNamespaceManager aNs = new XmlNamespaceManager(aXml.NameTable);
			// The prefix p binds the document namespace for XPath; unprefixed steps would match
			// only elements in no namespace.
			aNs.AddNamespace("p", "urn:sepade:xsd:" + sPainTag);
			XmlElement aRoot = aXml.DocumentElement;
			Assert.Equal("Document", aRoot.LocalName);
			Assert.Equal("urn:sepade:xsd:" + sPainTag, aRoot.NamespaceURI);
			// schemaLocation lives in the XML Schema instance namespace and holds the namespace
			// and the .xsd file name separated by one space.
			Assert.Equal("urn:sepade:xsd:" + sPainTag + " " + sPainTag + ".xsd",
				aRoot.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));

			// The element below Document is named after the tag itself for pain.001.001.02 and is
			// CstmrCdtTrfInitn for pain.001.002.03, as the InlineData rows give.
			string sInit = "/p:Document/p:" + sInitiationElement;
			// Text dereferences the node without a check, so a missing element ends the test with
			// NullReferenceException; each call therefore also asserts that the element exists.
			Func<string, string> Text = sPath => aXml.SelectSingleNode(sInit + sPath, aNs).InnerText;
			Assert.Equal("MSG-0001", Text("/p:GrpHdr/p:MsgId"));
			Assert.Equal("2026-12-10T18:30:05", Text("/p:GrpHdr/p:CreDtTm"));
			Assert.Equal("2", Text("/p:GrpHdr/p:NbOfTxs"));
			// NbOfTxs counts both transfers, and CtrlSum is written with two decimals, so 1250.5
			// becomes 1250.50.
			Assert.Equal("1250.50", Text("/p:GrpHdr/p:CtrlSum"));
			// Grpg must be present for the older tag and absent for the newer one.
			Assert.Equal(fGrouping, aXml.SelectSingleNode(sInit + "/p:GrpHdr/p:Grpg", aNs) != null);
			Assert.Equal("Hans Muster", Text("/p:GrpHdr/p:InitgPty/p:Nm"));
			// Payment method and service level are never set in _Document, yet the writer is
			// expected to emit TRF and SEPA.
			Assert.Equal("TRF", Text("/p:PmtInf/p:PmtMtd"));
			Assert.Equal("SEPA", Text("/p:PmtInf/p:PmtTpInf/p:SvcLvl/p:Cd"));
			Assert.Equal("2026-12-14", Text("/p:PmtInf/p:ReqdExctnDt"));
			Assert.Equal("DE89370400440532013000", Text("/p:PmtInf/p:DbtrAcct/p:Id/p:IBAN"));
			Assert.Equal("COBADEFFXXX", Text("/p:PmtInf/p:DbtrAgt/p:FinInstnId/p:BIC"));

			XmlNodeList vTx = aXml.SelectNodes(sInit + "/p:PmtInf/p:CdtTrfTxInf", aNs);
			Assert.Equal(2, vTx.Count);
			// The first transfer had no EndToEndId, and the writer is expected to put NOTPROVIDED
			// in its place.
			Assert.Equal("NOTPROVIDED", vTx[0].SelectSingleNode("p:PmtId/p:EndToEndId", aNs).InnerText);
			XmlElement aAmt = (XmlElement) vTx[0].SelectSingleNode("p:Amt/p:InstdAmt", aNs);
			Assert.Equal("1000.50", aAmt.InnerText);
			// The currency attribute is expected to be EUR although no currency was set.
			Assert.Equal("EUR", aAmt.GetAttribute("Ccy"));
			Assert.Equal("BYLADEM1001", vTx[0].SelectSingleNode("p:CdtrAgt/p:FinInstnId/p:BIC", aNs).InnerText);
			Assert.Equal("Stadtwerke Musterstadt", vTx[0].SelectSingleNode("p:Cdtr/p:Nm", aNs).InnerText);
			Assert.Equal("DE02120300000000202051", vTx[0].SelectSingleNode("p:CdtrAcct/p:Id/p:IBAN", aNs).InnerText);
			Assert.Equal("Kd-Nr 4711", vTx[0].SelectSingleNode("p:RmtInf/p:Ustrd", aNs).InnerText);
			Assert.Equal("E2E-2", vTx[1].SelectSingleNode("p:PmtId/p:EndToEndId", aNs).InnerText);
			// The second transfer has no creditor BIC and no remittance text, and CdtrAgt and
			// RmtInf are expected to be left out entirely rather than written empty.
			Assert.Null(vTx[1].SelectSingleNode("p:CdtrAgt", aNs));
			Assert.Null(vTx[1].SelectSingleNode("p:RmtInf", aNs));
		}

		[Fact]
		public void EncodingIsTheOneSet()
		{
			SepaDocument aDoc = _Document("pain.001.001.02");
			// ISO-8859-1 stores ü as the single byte 0xFC, where UTF-8 would use two bytes; the
			// last assertion looks for that byte.
			aDoc.XmlEncoding = Encoding.GetEncoding("ISO-8859-1");
			aDoc.PaymentInitiation.GroupHeader.InitiatingPartyName = "Jürgen Möller";

			MemoryStream aStream = new MemoryStream();
			aDoc.WriteDocument(aStream);
			byte[] vbDoc = aStream.ToArray();

			// The declaration is plain ASCII in either encoding, so decoding with ASCII is enough
			// to compare it.
			Assert.StartsWith("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>", Encoding.ASCII.GetString(vbDoc));
			XmlDocument aXml = new XmlDocument();
			aXml.Load(new MemoryStream(vbDoc));
			// No XmlNamespace is set here, so the root is expected in no namespace.
			Assert.Equal("", aXml.DocumentElement.NamespaceURI);
			Assert.Contains("Jürgen Möller", aXml.DocumentElement.InnerText);
			// The index must be above 0 because the first byte belongs to the XML declaration.
			Assert.True(Array.IndexOf(vbDoc, (byte) 0xFC) > 0);
		}
	}
}
