using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using FinTS.Tests.Online;

namespace Galvira.FinTS.Tests.Rdh
{
	/// <summary>
	///     The stand-in bank (stubs/FinTSBank, started by <see cref="BankFixture"/>) with one RDH customer and
	///     its account; the bank's RDH-2 keys are given in the data file, so that their fingerprints are known beforehand (as from the bank's letter). Replies to signed requests come
	///     back enciphered for the user's key, unsigned.
	/// </summary>
	internal sealed class RdhBank : IDisposable
	{
		public const string BankCode = "12345678";
		public const string UserID = "rdhuser";
		public const string AcctNo = "1234567";

		public RdhBank()
		{
			XmlDocument aDoc = new XmlDocument();
			// The opening balance of 1000.00 is what the jobs' balance checks start from. Account
			// 7654321 belongs to another customer and only receives transfers.
			aDoc.LoadXml("<bank code='" + BankCode + "' name='RDH Testbank'><customer id='" + UserID + "' name='R. Hacker'/>"
				+ "<account number='" + AcctNo + "' customer='" + UserID + "' iban='DE02123456780001234567' currency='EUR' opening='1000.00'/>"
				+ "<account number='7654321' customer='other' currency='EUR' opening='0.00'/></bank>");
			// One 1024-bit pair for each of signature (S) and ciphering (V) at profile 2. The
			// private exponent is included so the bank can use the keys.
			foreach (string sType in new[] { "S", "V" })
			{
				using (RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider(1024))
				{
					RSAParameters aKey = aRsa.ExportParameters(true);
					XmlElement aElem = aDoc.CreateElement("bankKey");
					aElem.SetAttribute("profile", "2");
					aElem.SetAttribute("type", sType);
					aElem.SetAttribute("number", "2");
					aElem.SetAttribute("version", "1");
					aElem.SetAttribute("modulus", Convert.ToBase64String(aKey.Modulus));
					aElem.SetAttribute("exponent", Convert.ToBase64String(aKey.Exponent));
					aElem.SetAttribute("d", Convert.ToBase64String(aKey.D));
					aDoc.DocumentElement.AppendChild(aElem);
					// Only the signature modulus is kept, since the letter's fingerprint in the
					// tests is computed from it.
					if (sType == "S")
						BankSignatureModulus = aKey.Modulus;
				}
			}
			m_aBank = new BankFixture(aDoc.OuterXml);
			// The port is taken for the contacts' communication address.
			Port = new Uri(m_aBank.Address).Port;
		}

		public string Folder { get { return Path.GetDirectoryName(m_aBank.DataFile); } }
		public string DataFile { get { return m_aBank.DataFile; } }
		public int Port { get; private set; }
		public byte[] BankSignatureModulus { get; private set; }

		/// <summary>
		///     The bank's data file as it is now.
		/// </summary>
		public XmlElement Data()
		{
			// Loaded afresh on each call, so it shows what the bank has written since.
			XmlDocument aDoc = new XmlDocument();
			aDoc.Load(DataFile);
			return aDoc.DocumentElement;
		}

		/// <summary>
		///     The modulus of the customer's key of a type (S or V) the bank has stored, or null.
		/// </summary>
		public byte[] UserKeyModulus(string sType)
		{
			// The type is put into the XPath as given; callers pass "S" or "V".
			XmlElement aKey = (XmlElement)Data().SelectSingleNode("customer/userKey[@type='" + sType + "']");
			return aKey == null ? null : Convert.FromBase64String(aKey.GetAttribute("modulus"));
		}

		public void Dispose()
		{
			m_aBank.Dispose();
		}

		private readonly BankFixture m_aBank;
	}
}
