using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Galvira.SmartCard;
using Galvira.SmartCard.PcSc;
using Galvira.SmartCard.Zka;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// The jobs of the ZKA signature API against the stand-in card over pcscd and vpcd.
	/// </summary>
	[Collection("cards")]
	public class ZkaCardTests : IDisposable
	{
		private SCardResourceManager m_aResMgr;
		private CardExpress m_aCard;
		private ZkaSigApi m_aApi = new ZkaSigApi();

		public ZkaCardTests(CardFixture aFixture)
		{
			aFixture.FreshZkaCard();
			m_aCard = aFixture.Connect(out m_aResMgr);
			Assert.True(m_aApi.ZkaInitSignatureApplication(m_aCard));
		}

		public void Dispose()
		{
			m_aCard.Dispose();
			m_aResMgr.Dispose();
		}

		private RSACryptoServiceProvider PublicKey(ZkaKeyID nKey)
		{
			CardDataObjectList aKey = new CardDataObjectList();
			aKey.Parse(m_aApi.ZkaReadPublicKey(nKey));
			RSACryptoServiceProvider aRsa = new RSACryptoServiceProvider();
			aRsa.ImportParameters(new RSAParameters { Modulus = aKey.Find(0x81).Value, Exponent = aKey.Find(0x82).Value });
			return aRsa;
		}

		[Fact]
		public void ListsTheReaders()
		{
			ArrayList vReaders = new ArrayList();
			int nCount = m_aResMgr.ListReaders(vReaders);
			Assert.Equal(vReaders.Count, nCount);
			Assert.Contains(CardFixture.READER, vReaders.ToArray());
		}

		[Fact]
		public void SignsAHashAndChangesThePin()
		{
			Assert.Equal("6728", CardHex.FromByteArray(m_aApi.EFID, 0, 2));
			Assert.Equal(0x9000, m_aApi.ZkaVerifySignaturePin("123456"));
			Assert.Equal(0, m_aApi.ZkaReadKeyUsageCounter(ZkaKeyID.PK_CH_DS));

			byte[] vbHash = new SHA1Managed().ComputeHash(Encoding.ASCII.GetBytes("order"));
			byte[] vbSignature = m_aApi.ZkaDigitalSignature(ZkaAlgRef.SHA1_PKCS1, vbHash);
			Assert.True(PublicKey(ZkaKeyID.PK_CH_DS).VerifyHash(vbHash, CryptoConfig.MapNameToOID("SHA1"), vbSignature));
			Assert.Equal(1, m_aApi.ZkaReadKeyUsageCounter(ZkaKeyID.PK_CH_DS));

			Assert.Equal(0x9000, m_aApi.ZkaChangeSignaturePin("123456", "654321"));
			Assert.Equal(0x63C2, m_aApi.ZkaVerifySignaturePin("123456"));
			Assert.Equal(0x9000, m_aApi.ZkaVerifySignaturePin("654321"));
		}

		[Fact]
		public void WrongPinCountsDownAndBlocks()
		{
			Assert.Equal(0x63C3, m_aApi.ZkaGetSignaturePinChangeState());
			Assert.Equal(0x63C2, m_aApi.ZkaVerifySignaturePin("111111"));
			Assert.Equal(0x63C1, m_aApi.ZkaVerifySignaturePin("111111"));
			Assert.Equal(0x63C0, m_aApi.ZkaVerifySignaturePin("111111"));
			Assert.Equal(0x6983, m_aApi.ZkaVerifySignaturePin("123456"));
			Assert.Equal(0x6983, m_aApi.ZkaGetSignaturePinChangeState());
			Assert.Throws<ZkaSigException>(() => m_aApi.ZkaDigitalSignature(ZkaAlgRef.SHA1_PKCS1, new byte[20]));
		}

		[Fact]
		public void ChangesTheCsaPassword()
		{
			Assert.Equal(0x63C2, m_aApi.ZkaVerifyCsaPassword("87654321"));
			Assert.Equal(0x9000, m_aApi.ZkaChangeCsaPassword("12345678", "abcdef"));
			Assert.Equal(0x9000, m_aApi.ZkaVerifyCsaPassword("abcdef"));
			Assert.Equal(0x9000, m_aApi.ZkaGetCsaPasswordChangeState());
		}

		[Fact]
		public void EmptyNotepadRecordReadsAsNull()
		{
			Assert.Null(m_aApi.ZkaReadNotepad(2));
			m_aApi.ZkaWriteNotepad(2, new byte[] { 1, 2, 3 });
			Assert.Equal(new byte[] { 1, 2, 3 }, m_aApi.ZkaReadNotepad(2));
		}

		[Fact]
		public void InitAgainAfterResetRestoresTheSecurityEnvironment()
		{
			Assert.Equal(0x9000, m_aApi.ZkaVerifySignaturePin("123456"));
			m_aApi.ZkaFiniSignatureApplication();
			Assert.True(m_aCard.Reconnect(SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1, SCardDisposition.Reset));
			Assert.True(m_aApi.ZkaInitSignatureApplication(m_aCard));
			Assert.Equal(0x9000, m_aApi.ZkaVerifySignaturePin("123456"));
		}

		[Fact]
		public void DecryptsWithAnExtendedLengthCommand()
		{
			Assert.Equal(0x9000, m_aApi.ZkaVerifySignaturePin("123456"));
			byte[] vbCrypt = PublicKey(ZkaKeyID.PK_CH_KE).Encrypt(new byte[] { 1, 2, 3, 4, 5 }, false);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, m_aApi.ZkaDecrypt(vbCrypt));
		}

		[Fact]
		public void ReaderWithoutPinPadAsksThroughTheDialogs()
		{
			Assert.False(m_aCard.CanVerifyPinSecure);
			Assert.Equal(0, m_aApi.ZkaVerifySignaturePinSecure(null, new Dialogs(null, null), "Signatur", "PIN eingeben"));
			Assert.Equal(0x9000, m_aApi.ZkaChangeSignaturePinSecure(null, new Dialogs("123456", "654321"), "Signatur", "PIN ändern"));
			Assert.Equal(0x9000, m_aApi.ZkaVerifySignaturePinSecure(null, new Dialogs("654321", null), "Signatur", "PIN eingeben"));
		}

		// the user at the keyboard: enters the given PINs, or cancels when there are none
		private class Dialogs : ICardDialogs
		{
			private string m_sPin, m_sNewPin;

			public Dialogs(string sPin, string sNewPin)
			{
				m_sPin = sPin;
				m_sNewPin = sNewPin;
			}

			public bool EnterPin(IWin32Window aOwner, string sHeading, string sPrompt, CardPinControl aControl, bool fChange, out string sPin, out string sNewPin)
			{
				Assert.Equal(fChange, m_sNewPin != null);
				sPin = m_sPin;
				sNewPin = m_sNewPin;
				return m_sPin != null;
			}

			public void ShowPinPadNote(IWin32Window aOwner, string sHeading, string sPrompt)
			{
				throw new InvalidOperationException("no PIN pad");
			}

			public void ClosePinPadNote()
			{
			}
		}
	}
}
