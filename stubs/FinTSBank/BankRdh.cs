// Stands in for a FinTS bank server: the RDH procedures (RDH-1, RDH-2, RDH-8 and RDH-10). The bank has its own RSA key
// pairs per profile (sent in HIISA), stores the customer's public keys (HKSAK, at first submission and at
// key or profile change), checks HNSHK/HNSHA signatures with them, decrypts HNVSK/HNVSD messages and
// enciphers its replies for the customer's encryption key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		/// <summary>RDH versions the bank offers (HISHV).</summary>
		private static readonly string[] s_vsRdhVersions = { "1", "2", "8", "10" };

		/// <summary>
		/// Unwraps an encrypted message body: RDH messages are deciphered with the bank's key,
		/// PIN/TAN envelopes only carry the plain segments.
		/// </summary>
		private byte[] _Decipher(BankRequest aReq, BankSegment aHNVSK, byte[] vbData)
		{
			if (aHNVSK.Get(2, 1) == "DDV")
				return _DecipherDdv(aReq, aHNVSK, vbData);
			if (aHNVSK.Get(2, 1) != "RDH")
				return vbData;
			aReq.RdhVersion = aHNVSK.GetInt(2, 2);
			BankRsa aKey = _BankKey(aReq.RdhVersion, "V");
			if (aKey == null)
				throw new CryptographicException("RDH-" + aReq.RdhVersion + " not offered.");
			byte[] vbSessionKey = aKey.DecryptKey(aHNVSK.GetInt(7, 2), aHNVSK.GetBinary(7, 4));
			return BankRsa.DecryptData(vbSessionKey, vbData);
		}

		/// <summary>
		/// The reply body of an RDH request, enciphered for the customer's encryption key (HNVSK/HNVSD) in force
		/// when the request came (a key or profile change takes effect with the next dialog; at the first
		/// submission the key just stored); plain if the bank holds no such key or the signature did not check out.
		/// </summary>
		private MemoryStream _EncipherRdh(BankRequest aReq, MemoryStream aBody)
		{
			XmlElement aKeyElem = aReq.RdhCipherKey ?? (aReq.Customer == null ? null : BankData.Child(aReq.Customer, "userKey", "type", "V"));
			if (aKeyElem == null || !aReq.RdhSigned)
				return aBody;
			BankRsa aKey = new BankRsa { N = _Base64(aKeyElem, "modulus"), E = _Base64(aKeyElem, "exponent") };
			string sOpMode = aReq.RdhVersion >= 6 ? "18" : "2";
			byte[] vbSessionKey;
			byte[] vbCrypt = BankRsa.EncryptData(aBody.ToArray(), out vbSessionKey);
			DateTime tNow = DateTime.Now;
			BankSegment aHNVSK = new BankSegment("HNVSK", 3, 0).Add("RDH", aReq.RdhVersion.ToString()).Add("4").Add("1")
				.Add("1").Add("1", tNow.ToString("yyyyMMdd"), tNow.ToString("HHmmss"))
				.Add("2", sOpMode, "13", aKey.EncryptKey(Int32.Parse(sOpMode), vbSessionKey), "6", "1")
				.Add("280", m_aData.BankCode, aReq.Customer.GetAttribute("id"), "V", aKeyElem.GetAttribute("number"),
					aKeyElem.GetAttribute("version"))
				.Add("0");
			aHNVSK.SegNo = 998;
			BankSegment aHNVSD = new BankSegment("HNVSD", 1, 0).Add(vbCrypt);
			aHNVSD.SegNo = 999;
			MemoryStream aEnciphered = new MemoryStream();
			aHNVSK.Write(aEnciphered);
			aHNVSD.Write(aEnciphered);
			return aEnciphered;
		}

		/// <summary>
		/// Checks an RDH signature (FinTS 3.0: HNSHK version 4) with the customer's stored key; at the first
		/// submission of keys (no key stored yet) with the signature key sent in the same message.
		/// </summary>
		private bool _CheckRdhSignature(BankRequest aReq, XmlElement aCust, BankSegment aHNSHK, BankSegment aHNSHA)
		{
			aReq.RdhVersion = aHNSHK.GetInt(2, 2);
			XmlElement aCipherKey = BankData.Child(aCust, "userKey", "type", "V");
			aReq.RdhCipherKey = aCipherKey == null ? null : (XmlElement)aCipherKey.CloneNode(false);
			BankRsa aKey = _UserKey(aCust, "S");
			if (aKey == null)
			{
				BankSegment aHKSAK = aReq.Orders.Find(s => s.Type == "HKSAK" && s.Get(5, 4) == "S");
				if (aHKSAK != null)
					aKey = new BankRsa { N = BankRsa.FromBytes(aHKSAK.GetBinary(6, 4)), E = BankRsa.FromBytes(aHKSAK.GetBinary(6, 6)) };
			}
			byte[] vbSignature = aHNSHA.GetBinary(3, 1);
			byte[] vbSigned = _SignedBytes(aReq.Body);
			if (aKey == null || vbSignature == null || vbSigned == null)
			{
				aReq.Status(0, 9340, "Signatur fehlt oder kein Schlüssel des Kunden vorhanden.");
				return false;
			}
			int nHash = aHNSHK.GetInt(10, 2);
			string sHash = nHash == 999 ? "RIPEMD160" : "SHA256";
			if (!aKey.Verify(aHNSHK.GetInt(11, 3), sHash, BankRsa.Hash(nHash, vbSigned, 0, vbSigned.Length), vbSignature))
			{
				aReq.Status(0, 9340, "Signatur ungültig.");
				return false;
			}
			return aReq.RdhSigned = true;
		}

		/// <summary>
		/// The bytes a signature covers: from the signature head up to the segment before the signature end.
		/// </summary>
		private static byte[] _SignedBytes(byte[] vbBody)
		{
			int nPos = 0, nStart = -1;
			while (nPos < vbBody.Length)
			{
				int nSegStart = nPos;
				string sType = BankSegment.Parse(vbBody, ref nPos).Type;
				if (sType == "HNSHK")
					nStart = nSegStart;
				else if (sType == "HNSHA" && nStart >= 0)
				{
					byte[] vb = new byte[nSegStart - nStart];
					Buffer.BlockCopy(vbBody, nStart, vb, 0, vb.Length);
					return vb;
				}
			}
			return null;
		}

		/// <summary>
		/// HKISA: the bank's public signature (S) or encryption (V) key of the asked RDH profile.
		/// </summary>
		private void _AnswerHKISA(BankRequest aReq, BankSegment aHKISA)
		{
			int nRef = aHKISA.SegNo;
			int nName = aHKISA.Version >= 3 ? 5 : 4;
			int nVersion = aHKISA.Version >= 3 ? aHKISA.GetInt(4, 2) : 1;
			string sType = aHKISA.Get(nName, 4);
			XmlElement aKeyElem = sType == "S" || sType == "V" ? _BankKeyElement(nVersion, sType) : null;
			if (aKeyElem == null)
			{
				aReq.Status(nRef, 9210, "Sicherheitsverfahren oder Schlüsselart nicht unterstützt.", aHKISA.Version >= 3 ? "4" : "3");
				return;
			}
			string sOpMode = sType == "S" ? (nVersion == 8 ? "18" : nVersion >= 6 ? "19" : "16") : (nVersion >= 6 ? "18" : "2");
			aReq.Data.Add(new BankSegment("HIISA", 3, nRef).Add("2").Add("124").Add("RDH", nVersion.ToString()).Add()
				.Add("280", m_aData.BankCode, m_aData.BankCode, sType, aKeyElem.GetAttribute("number"), aKeyElem.GetAttribute("version"))
				.Add(sType == "S" ? "6" : "5", sOpMode, "10", Convert.FromBase64String(aKeyElem.GetAttribute("modulus")), "12",
					Convert.FromBase64String(aKeyElem.GetAttribute("exponent")), "13"));
			aReq.Status(nRef, 20, "Schlüssel übermittelt.");
		}

		/// <summary>
		/// HKSAK: stores the customer's new public key (first submission, key change or profile change).
		/// </summary>
		private void _AnswerHKSAK(BankRequest aReq, BankSegment aHKSAK)
		{
			int nRef = aHKSAK.SegNo;
			string sType = aHKSAK.Get(5, 4);
			byte[] vbModulus = aHKSAK.GetBinary(6, 4), vbExponent = aHKSAK.GetBinary(6, 6);
			if (aHKSAK.Version < 3 || aHKSAK.Get(4, 1) != "RDH" || Array.IndexOf(s_vsRdhVersions, aHKSAK.Get(4, 2)) < 0 ||
				(sType != "S" && sType != "V") || vbModulus == null || vbExponent == null)
			{
				aReq.Status(nRef, 9210, "Schlüssel nicht zulässig.", "4");
				return;
			}
			XmlElement aKey = BankData.Child(aReq.Customer, "userKey", "type", sType) ?? m_aData.Add(aReq.Customer, "userKey", "type", sType);
			aKey.SetAttribute("number", aHKSAK.Get(5, 5));
			aKey.SetAttribute("version", aHKSAK.Get(5, 6));
			aKey.SetAttribute("profile", aHKSAK.Get(4, 2));
			aKey.SetAttribute("modulus", Convert.ToBase64String(vbModulus));
			aKey.SetAttribute("exponent", Convert.ToBase64String(vbExponent));
			m_aData.Save();
			aReq.Status(nRef, 20, "Schlüssel gespeichert.");
		}

		/// <summary>
		/// The bank's key pair of an RDH profile and type (S or V), made at its first use; null for profiles not offered.
		/// </summary>
		private XmlElement _BankKeyElement(int nVersion, string sType)
		{
			if (Array.IndexOf(s_vsRdhVersions, nVersion.ToString()) < 0)
				return null;
			foreach (XmlElement aKey in m_aData.Bank.SelectNodes("bankKey"))
				if (aKey.GetAttribute("profile") == nVersion.ToString() && aKey.GetAttribute("type") == sType)
					return aKey;
			BankRsa aNew = BankRsa.Generate(nVersion >= 6 ? 2048 : nVersion == 1 ? 768 : 1024);
			XmlElement aElem = m_aData.Add(m_aData.Bank, "bankKey", "profile", nVersion.ToString(), "type", sType, "number", nVersion.ToString(),
				"version", "1", "modulus", Convert.ToBase64String(BankRsa.ToBytes(aNew.N, 0)),
				"exponent", Convert.ToBase64String(BankRsa.ToBytes(aNew.E, 0)), "d", Convert.ToBase64String(BankRsa.ToBytes(aNew.D, 0)));
			m_aData.Save();
			return aElem;
		}

		/// <summary>
		/// The bank's key of an RDH profile and type with its private exponent, or null.
		/// </summary>
		private BankRsa _BankKey(int nVersion, string sType)
		{
			XmlElement aKey = _BankKeyElement(nVersion, sType);
			return aKey == null ? null : new BankRsa { N = _Base64(aKey, "modulus"), E = _Base64(aKey, "exponent"), D = _Base64(aKey, "d") };
		}

		/// <summary>
		/// The customer's stored public key of a type (S or V), or null.
		/// </summary>
		private static BankRsa _UserKey(XmlElement aCust, string sType)
		{
			XmlElement aKey = BankData.Child(aCust, "userKey", "type", sType);
			return aKey == null ? null : new BankRsa { N = _Base64(aKey, "modulus"), E = _Base64(aKey, "exponent") };
		}

		private static System.Numerics.BigInteger _Base64(XmlElement aKey, string sAttr)
		{
			return BankRsa.FromBytes(Convert.FromBase64String(aKey.GetAttribute(sAttr)));
		}
	}
}
