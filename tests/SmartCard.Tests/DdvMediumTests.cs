using System;
using System.IO;
using System.Security.Cryptography;
using Galvira.FinTS;
using Galvira.SmartCard;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// The SDK over the DDV card medium (FinSecurityMediaDDV), against the stand-in DDV card.
	/// </summary>
	[Collection("cards")]
	public class DdvMediumTests : IDisposable
	{
		private string m_sState;
		private IFinSecurityMedia m_aMedia;
		private string m_sMediaID;

		public DdvMediumTests(CardFixture aFixture)
		{
			// Each test instance gets the DDV card as first personalised.
			m_sState = aFixture.FreshCard("ddv");
			m_aMedia = FinSecurityMediaSmartCard.DetectSmartCard(out m_sMediaID);
		}

		public void Dispose()
		{
			if (m_aMedia != null)
				m_aMedia.Release();
		}

		/// <summary>
		/// The value after the first "NAME=" line of the card's state file, or null if there is
		/// none.
		/// </summary>
		private string State(string sName)
		{
			foreach (string sLine in File.ReadAllLines(m_sState))
			{
				if (sLine.StartsWith(sName + "="))
					return sLine.Substring(sName.Length + 1);
			}
			return null;
		}

		[Fact]
		public void ReadsTheBankContactAndMacsWithTheCardKey()
		{
			Assert.IsType<FinSecurityMediaDDV>(m_aMedia);
			// The media ID is the card's CID from its state.
			Assert.Equal(State("CID"), m_sMediaID);
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Select(m_sMediaID));
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Authenticate(null, "12345"));

			FinContact aContact = m_aMedia.ObtainContact(0);
			Assert.Equal("12345678", aContact.BankCode);
			Assert.Equal("1234567890", aContact.UserID);
			Assert.Equal("280", aContact.CountryCode);
			Assert.Equal(FinCommService.TcpIp, aContact.CommService);
			Assert.Equal("127.0.0.1", aContact.CommAddress);

			// MAC over the 20-byte hash with the card's signature key, the sequence counter counts up
			FinSecureKey aKey = m_aMedia.ObtainKey(aContact, FinSecureKeyType.UserSignatureKey, 999, 999);
			// RIPEMD-160 gives 20 bytes. Four zero bytes pad them to 24, which is three DES
			// blocks.
			byte[] vbHash = new RIPEMD160Managed().ComputeHash(new byte[] { 1, 2, 3 });
			byte[] vbMac = m_aMedia.SignHash(aContact, aKey, FinOperationMode.DDV, FinHash.RipeMD160, vbHash);
			byte[] vbPadded = new byte[24];
			Buffer.BlockCopy(vbHash, 0, vbPadded, 0, 20);
			byte[] vbKey = CardHex.ToByteArray(State("KEY_SIG"));
			Assert.Equal(_RetailMac(vbKey, vbPadded), vbMac);
			// Read after the MAC: this one signature has moved the counter to 1.
			Assert.Equal("1", State("SEQ"));
		}

		// ISO 9797-1 MAC algorithm 3 with two-key triple DES: CBC-MAC under K1 of all but the last block,
		// then the last block under 3DES (K1 K2 K1)
		private static byte[] _RetailMac(byte[] vbKey, byte[] vbData)
		{
			DES aDes = DES.Create();
			aDes.Mode = CipherMode.CBC;
			aDes.Padding = PaddingMode.None;
			// A zero IV, as a plain CBC-MAC uses.
			aDes.IV = new byte[8];
			byte[] vbK1 = new byte[8];
			Buffer.BlockCopy(vbKey, 0, vbK1, 0, 8);
			aDes.Key = vbK1;
			byte[] vbCbc = aDes.CreateEncryptor().TransformFinalBlock(vbData, 0, vbData.Length - 8);
			byte[] vbLast = new byte[8];
			for (int n = 0; n < 8; n++)
				vbLast[n] = (byte)(vbData[vbData.Length - 8 + n] ^ vbCbc[vbCbc.Length - 8 + n]);
			TripleDES a3Des = TripleDES.Create();
			a3Des.Mode = CipherMode.ECB;
			a3Des.Padding = PaddingMode.None;
			// With a 16-byte key, TripleDES uses K1 K2 K1.
			a3Des.Key = vbKey;
			return a3Des.CreateEncryptor().TransformFinalBlock(vbLast, 0, 8);
		}
	}
}
