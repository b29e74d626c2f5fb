/*
 * Checks, with the VRN card from CardFixture, that the admin window's reader form lists the
 * fixture's reader. It also checks that the SDK's card medium reads the bank contact, reports a
 * wrong PIN and signs with the card's key. The medium is kept in a field, so Dispose releases it
 * even when an assert fails midway.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Admin;
using Xunit;

namespace SmartCard.Tests
{
	/// <summary>
	/// The admin window's reader list, and the SDK over the RDH card medium (FinSecurityMediaVRN) against the stand-in card.
	/// </summary>
	[Collection("cards")]
	public class RdhMediumTests : IDisposable
	{
		private CardFixture m_aFixture;
		private IFinSecurityMedia m_aMedia;

		public RdhMediumTests(CardFixture aFixture)
		{
			m_aFixture = aFixture;
		}

		public void Dispose()
		{
			if (m_aMedia != null)
				m_aMedia.Release();
		}

		[Fact]
		public void AdminWindowListsTheReaders()
		{
			// Needs no fresh card, only pcscd showing the reader. The list is read after Show,
			// from the form's only ListBox.
			using (FinSCardForm aForm = new FinSCardForm())
			{
				aForm.Show();
				ListBox aList = aForm.Controls.OfType<ListBox>().Single();
				Assert.Contains(CardFixture.READER, aList.Items.Cast<string>());
			}
		}

		[Fact]
		public void ReadsContactAndKeysAndSignsIso9796()
		{
			m_aFixture.FreshCard("vrn");
			string sMediaID;
			m_aMedia = FinSecurityMediaSmartCard.DetectSmartCard(out sMediaID);
			Assert.IsType<FinSecurityMediaVRN>(m_aMedia);
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Select(sMediaID));
			// A wrong PIN first reports two tries left, and the right PIN afterwards still
			// succeeds.
			Assert.Equal(FinAuthenticateResult.WrongPassphraseTwoTriesLeft, m_aMedia.Authenticate(null, "654321"));
			Assert.Equal(FinAuthenticateResult.Success, m_aMedia.Authenticate(null, "123456"));

			FinContact aContact = m_aMedia.ObtainContact(0);
			Assert.Equal("12345678", aContact.BankCode);
			Assert.Equal("1234567890", aContact.UserID);
			Assert.Equal("127.0.0.1", aContact.CommAddress);
			// The card has no bank authentication key: ObtainKey returns null for it rather than
			// throwing.
			Assert.Null(m_aMedia.ObtainKey(aContact, FinSecureKeyType.BankAuthenticationKey, 999, 999));

			FinSecureKey aKey = m_aMedia.ObtainKey(aContact, FinSecureKeyType.UserSignatureKey, 999, 999);
			// 96 bytes is a 768-bit modulus.
			Assert.Equal(96, aKey.GetPublicModulus().Length);
			byte[] vbHash = new System.Security.Cryptography.RIPEMD160Managed().ComputeHash(new byte[] { 1, 2, 3 });
			byte[] vbSignature = m_aMedia.SignHash(aContact, aKey, FinOperationMode.ISO9796_1, FinHash.RipeMD160, vbHash);
			Assert.True(aKey.Verify(FinOperationMode.ISO9796_1, FinHash.RipeMD160, vbHash, vbSignature));
		}
	}
}
