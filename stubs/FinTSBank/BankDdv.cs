// Stands in for a FinTS bank server: the DDV procedure (DDV-1). The bank holds the two-key triple DES keys
// of the customer's card (issued with the card: attributes ddvSig and ddvEnc of the customer), checks the
// card's MAC over the RIPEMD-160 hash of the signed part (ISO 9797-1 MAC algorithm 3) and exchanges message
// keys enciphered block by block with the card's cipher key, as the card does it.
using System;
using System.Security.Cryptography;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		/// <summary>
		/// Deciphers a DDV message body: the message key is the customer's card cipher key applied to the
		/// key sent in HNVSK (the card enciphered the message key with it).
		/// </summary>
		private byte[] _DecipherDdv(BankRequest aReq, BankSegment aHNVSK, byte[] vbData)
		{
			XmlElement aCust = m_aData.FindCustomer(aHNVSK.Get(8, 3));
			if (aCust == null || aCust.GetAttribute("ddvEnc").Length == 0)
				throw new CryptographicException("No DDV card of the customer.");
			aReq.DdvKey = Convert.FromBase64String(aCust.GetAttribute("ddvEnc"));
			return BankRsa.DecryptData(_DecipherBlocks(aReq.DdvKey, aHNVSK.GetBinary(7, 4)), vbData);
		}

		/// <summary>
		/// Checks the card's MAC (HNSHA) over the hash of the signed part with the customer's card signature key.
		/// </summary>
		private bool _CheckDdvSignature(BankRequest aReq, XmlElement aCust, BankSegment aHNSHA)
		{
			byte[] vbSigned = _SignedBytes(aReq.Body);
			byte[] vbMac = aHNSHA.GetBinary(3, 1);
			if (vbSigned == null || vbMac == null || aCust.GetAttribute("ddvSig").Length == 0)
			{
				aReq.Status(0, 9340, "Signatur fehlt oder keine Chipkarte des Kunden.");
				return false;
			}
			byte[] vbHash = new byte[24];
			Buffer.BlockCopy(BankRsa.Hash(999, vbSigned, 0, vbSigned.Length), 0, vbHash, 0, 20);
			byte[] vbKey = Convert.FromBase64String(aCust.GetAttribute("ddvSig"));
			byte[] vbK1 = new byte[8], vbK2 = new byte[8];
			Buffer.BlockCopy(vbKey, 0, vbK1, 0, 8);
			Buffer.BlockCopy(vbKey, 8, vbK2, 0, 8);
			byte[] vbBlock = new byte[8];
			for (int n = 0; n < vbHash.Length; n += 8)
			{
				for (int i = 0; i < 8; i++)
					vbBlock[i] ^= vbHash[n + i];
				vbBlock = _Des(vbK1, vbBlock, true);
			}
			vbBlock = _Des(vbK1, _Des(vbK2, vbBlock, false), true);
			if (Convert.ToBase64String(vbBlock) != Convert.ToBase64String(vbMac))
			{
				aReq.Status(0, 9340, "Signatur ungültig.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The reply body enciphered for the customer's card: a new message key, sent so that the card's
		/// enciphering turns it back into the message key.
		/// </summary>
		private System.IO.MemoryStream _EncipherDdv(BankRequest aReq, System.IO.MemoryStream aBody)
		{
			byte[] vbSessionKey;
			byte[] vbCrypt = BankRsa.EncryptData(aBody.ToArray(), out vbSessionKey);
			DateTime tNow = DateTime.Now;
			string sUser = aReq.Customer != null ? aReq.Customer.GetAttribute("id") : "9999999999";
			BankSegment aHNVSK = new BankSegment("HNVSK", 3, 0).Add("DDV", "1").Add("4").Add("1")
				.Add("1").Add("1", tNow.ToString("yyyyMMdd"), tNow.ToString("HHmmss"))
				.Add("2", "2", "13", _DecipherBlocks(aReq.DdvKey, vbSessionKey), "5", "1")
				.Add("280", m_aData.BankCode, sUser, "V", "0", "0")
				.Add("0");
			aHNVSK.SegNo = 998;
			BankSegment aHNVSD = new BankSegment("HNVSD", 1, 0).Add(vbCrypt);
			aHNVSD.SegNo = 999;
			System.IO.MemoryStream aEnciphered = new System.IO.MemoryStream();
			aHNVSK.Write(aEnciphered);
			aHNVSD.Write(aEnciphered);
			return aEnciphered;
		}

		// two-key triple DES deciphering, each 8-byte block on its own (the card enciphers so)
		private static byte[] _DecipherBlocks(byte[] vbKey, byte[] vbData)
		{
			using (TripleDES aDes = TripleDES.Create())
			{
				aDes.Mode = CipherMode.ECB;
				aDes.Padding = PaddingMode.None;
				aDes.Key = vbKey;
				using (ICryptoTransform aTransform = aDes.CreateDecryptor())
					return aTransform.TransformFinalBlock(vbData, 0, vbData.Length);
			}
		}

		private static byte[] _Des(byte[] vbKey, byte[] vbBlock, bool fEncrypt)
		{
			using (DES aDes = DES.Create())
			{
				aDes.Mode = CipherMode.ECB;
				aDes.Padding = PaddingMode.None;
				aDes.Key = vbKey;
				using (ICryptoTransform aTransform = fEncrypt ? aDes.CreateEncryptor() : aDes.CreateDecryptor())
					return aTransform.TransformFinalBlock(vbBlock, 0, 8);
			}
		}
	}
}
