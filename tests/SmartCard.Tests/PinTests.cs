using Galvira.SmartCard;
using Xunit;

namespace SmartCard.Tests
{
	public class PinTests
	{
		/// <summary>
		/// A negative nNewOffset builds a verify control, which takes no new PIN.
		/// </summary>
		private static CardPinControl Control(string sTemplate, CardPinEncoding nEncoding, int nOffset, int nNewOffset, int nMin, int nMax)
		{
			CardCommandAPDU aTemplate = CardCommandAPDU.ParseBytes(CardHex.ToByteArray(sTemplate));
			CardPinControl aControl = nNewOffset < 0
				? new CardPinControl(aTemplate, nEncoding, nOffset)
				: new CardPinControl(aTemplate, nEncoding, nOffset, nNewOffset);
			aControl.MinLength = nMin;
			aControl.MaxLength = nMax;
			return aControl;
		}

		/// <summary>
		/// Format 2 begins with 0x2N, where N is the PIN length (24 for four digits, 2C for
		/// twelve), followed by digit nibbles and F fill. Where the template has no data, the PIN
		/// becomes the data and Lc is added (08 for eight characters).
		/// </summary>
		[Theory]
		// ZKA signature PIN, format 2 block
		[InlineData("0020008108 20FFFFFFFFFFFFFF", CardPinEncoding.Format2PinBlock, 0, -1, "1234", null, "002000810824 1234FFFFFFFFFF")]
		[InlineData("0020008108 20FFFFFFFFFFFFFF", CardPinEncoding.Format2PinBlock, 0, -1, "123456789012", null, "00200081082C 123456789012FF")]
		// RDH (VRN) PIN, format 2 under its other name
		[InlineData("0020001008 20FFFFFFFFFFFFFF", CardPinEncoding.Fpin2, 0, -1, "12345", null, "002000100825 12345FFFFFFFFF")]
		// DDV: BCD digits behind the template's first byte
		[InlineData("0020008108 25FFFFFFFFFFFFFF", CardPinEncoding.BCD, 1, -1, "12345", null, "002000810825 12345FFFFFFFFF")]
		// GDM: characters over the blank-filled template
		[InlineData("0020009008 2020202020202020", CardPinEncoding.Format1, 0, -1, "abc", null, "0020009008 6162632020202020")]
		// ZKA CSA password: the characters are the data
		[InlineData("00200003", CardPinEncoding.Ascii, 0, -1, "12345678", null, "0020000308 3132333435363738")]
		// changes: old and new at their offsets; same offset = new follows old
		[InlineData("0024008110 20FFFFFFFFFFFFFF20FFFFFFFFFFFFFF", CardPinEncoding.Format2PinBlock, 0, 8, "1234", "654321", "0024008110 241234FFFFFFFFFF 26654321FFFFFFFF")]
		[InlineData("00240003", CardPinEncoding.Ascii, 0, 0, "1234", "abcdef", "002400030A 31323334616263646566")]
		[InlineData("0024009010 20202020202020202020202020202020", CardPinEncoding.Format1, 0, 8, "old", "new", "0024009010 6F6C642020202020 6E65772020202020")]
		public void CodesThePinIntoTheTemplate(string sTemplate, CardPinEncoding nEncoding, int nOffset, int nNewOffset, string sPin, string sNewPin, string sExpected)
		{
			// MinLength 0 and MaxLength 12, so every PIN in the data fits.
			CardPinControl aControl = Control(sTemplate.Replace(" ", ""), nEncoding, nOffset, nNewOffset, 0, 12);
			CardCommandAPDU aCommand = aControl.BuildCommand(sPin, sNewPin);
			Assert.Equal(sExpected.Replace(" ", ""), CardHex.FromByteArray(aCommand.ToByteArray()));
		}

		/// <summary>
		/// Template with 16 F bytes, old PIN at 0 and new PIN at 8, lengths 4 to 6. A PIN that does
		/// not fit, or a missing one, yields null rather than an exception.
		/// </summary>
		[Theory]
		[InlineData(CardPinEncoding.Format2PinBlock, "12a4", null)]		// format 2 takes digits only
		[InlineData(CardPinEncoding.Format2PinBlock, "123", null)]		// shorter than MinLength
		[InlineData(CardPinEncoding.BCD, "1234567", null)]				// longer than MaxLength
		[InlineData(CardPinEncoding.Format2PinBlock, "1234", "12")]		// new PIN too short
		[InlineData(CardPinEncoding.Ascii, null, null)]
		public void RefusesPinsThatDoNotFit(CardPinEncoding nEncoding, string sPin, string sNewPin)
		{
			CardPinControl aControl = Control("0024008110" + new string('F', 32), nEncoding, 0, 8, 4, 6);
			Assert.Null(aControl.BuildCommand(sPin, sNewPin));
		}

		[Fact]
		public void VerifyControlRefusesANewPin()
		{
			// With no new-PIN offset, a new PIN makes BuildCommand return null.
			CardPinControl aControl = Control("002000810820FFFFFFFFFFFFFF", CardPinEncoding.Format2PinBlock, 0, -1, 4, 12);
			Assert.Null(aControl.BuildCommand("1234", "5678"));
		}

		[Fact]
		public void PinPadStructureForFormat2Verify()
		{
			// PC/SC part 10 PIN_VERIFY_STRUCTURE: 89 47 04 = byte units, PIN at 1, BCD; 4-bit length, 8-byte block; length at bit 4
			CardPinControl aControl = Control("002000810820FFFFFFFFFFFFFF", CardPinEncoding.Format2PinBlock, 0, -1, 4, 12);
			// 0C04 is 12 digits at most and 4 at least, 0D000000 is the 13-byte APDU length in
			// little-endian order, and the APDU is the template unchanged.
			Assert.Equal("0000894704" + "0C04" + "0201" + "0904" + "00" + "000000" + "0D000000" + "002000810820FFFFFFFFFFFFFF",
				CardHex.FromByteArray(aControl.BuildPinPadStructure(false)));
		}
	}
}
