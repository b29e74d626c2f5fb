/*
 * Checks how CardCommandAPDU encodes the short and extended ISO 7816-4 cases, how SetData and
 * AppendData build the data field, and that ParseBytes reproduces encoded commands and rejects
 * broken lengths. It also covers the status word classes of CardResponseAPDU and the hex
 * conversion of CardHex. Hex removes spaces before CardHex.ToByteArray, so the expected values can
 * be written in groups.
 */
using System;
using Galvira.SmartCard;
using Xunit;

namespace SmartCard.Tests
{
	public class ApduTests
	{
		private static byte[] Hex(string s)
		{
			return CardHex.ToByteArray(s.Replace(" ", ""));
		}

		/// <summary>
		/// A short command is CLA INS P1 P2, then Lc and data if present, then Le. Le -1 writes no
		/// Le, and both 0 and 256 encode as 00.
		/// </summary>
		[Theory]
		[InlineData("", -1, "0022F301")]				// case 1
		[InlineData("", 0, "0022F30100")]				// case 2, Le 00 = all
		[InlineData("", 256, "0022F30100")]
		[InlineData("", 16, "0022F30110")]
		[InlineData("3F00", -1, "0022F301023F00")]		// case 3
		[InlineData("0102", 0, "0022F3010201020" + "0")]	// case 4
		public void EncodesShortCases(string sData, int nLe, string sExpected)
		{
			CardCommandAPDU aCommand = new CardCommandAPDU(0x00, 0x22, 0xF3, 0x01, sData.Length == 0 ? null : Hex(sData), nLe);
			Assert.Equal(sExpected, CardHex.FromByteArray(aCommand.ToByteArray()));
		}

		[Theory]
		[InlineData(256, "0100")]
		[InlineData(0, "0000")]
		[InlineData(-1, "")]
		public void EncodesLongDataWithExtendedLength(int nLe, string sLe)
		{
			// PSO DECIPHER of a 2048-bit crypttext: 81 + 256 bytes
			CardCommandAPDU aCommand = new CardCommandAPDU(0x00, 0x2A, 0x80, 0x86, new byte[] { 0x81 }, nLe);
			// 257 data bytes exceed the short Lc limit of 255, so the extended form follows: a 00
			// byte and then the two-byte Lc 0101. The length is 4 header bytes + 3 Lc bytes + 257
			// data bytes, plus 0 or 2 Le bytes.
			aCommand.AppendData(new byte[256]);
			string sAPDU = CardHex.FromByteArray(aCommand.ToByteArray());
			Assert.Equal("002A808600010181", sAPDU.Substring(0, 16));
			Assert.Equal(4 + 3 + 257 + sLe.Length / 2, sAPDU.Length / 2);
			// The 00 is the last data byte; Le takes two bytes here, so 256 gives 0100 and 0 gives
			// 0000.
			Assert.EndsWith("00" + sLe, sAPDU);
		}

		[Fact]
		public void SetAndAppendDataBuildTheDataField()
		{
			// DDV MAC command: SetData from a slice, then appended parts
			byte[] vbHash = Hex("0102030405060708090A");
			CardCommandAPDU aCommand = new CardCommandAPDU(0x08, 0xB2, 0x01, 0xDC, 0);
			aCommand.SetData(Hex("BA0C"));
			// Takes bytes 2 to 4 of the hash, 03 04 05, after BA0C; with 96 appended, Lc becomes
			// 06.
			aCommand.AppendData(vbHash, 2, 3);
			aCommand.AppendData((byte)0x96);
			Assert.Equal("08B201DC06BA0C03040596" + "00", CardHex.FromByteArray(aCommand.ToByteArray()));
			// SetData replaces the earlier field and leaves only the two bytes 09 0A.
			aCommand.SetData(vbHash, 8, 2);
			Assert.Equal("08B201DC02090A00", CardHex.FromByteArray(aCommand.ToByteArray()));
		}

		[Theory]
		[InlineData("002241B80684018380010" + "2")]
		[InlineData("00B0000010")]
		[InlineData("00A4040C06D2760000660100")]
		[InlineData("0022F301")]
		public void ParseBytesDecodesWhatItEncodes(string sAPDU)
		{
			Assert.Equal(sAPDU, CardHex.FromByteArray(CardCommandAPDU.ParseBytes(Hex(sAPDU)).ToByteArray()));
		}

		/// <summary>
		/// Rows: a three-byte header only, an Lc of 5 followed by four bytes, and a zero Lc byte
		/// followed by two bytes.
		/// </summary>
		[Theory]
		[InlineData("002241")]
		[InlineData("002241B80584018380")]
		[InlineData("002241B8000102")]
		public void ParseBytesRejectsBrokenLengths(string sAPDU)
		{
			Assert.Throws<ArgumentException>(() => CardCommandAPDU.ParseBytes(Hex(sAPDU)));
		}

		[Theory]
		[InlineData("9000", true, false)]
		[InlineData("6282", false, false)]
		[InlineData("63C2", false, false)]
		[InlineData("6983", false, true)]
		[InlineData("6A83", false, true)]
		[InlineData("6D00", false, true)]
		public void StatusWordClasses(string sSW, bool fSuccessful, bool fError)
		{
			// One data byte AB plus two status bytes, so Lr is 1. 9000 counts as success, 6282 and
			// 63C2 as neither success nor error, and 69xx, 6Axx and 6Dxx as errors.
			CardResponseAPDU aResponse = new CardResponseAPDU(Hex("AB" + sSW), 3);
			Assert.Equal(fSuccessful, aResponse.IsSuccessful);
			Assert.Equal(fError, aResponse.IsError);
			Assert.Equal(1, aResponse.Lr);
			Assert.Equal(Convert.ToInt32(sSW, 16), aResponse.SW);
		}

		[Fact]
		public void HexIsUpperCaseAndChecked()
		{
			Assert.Equal("00AFFF", CardHex.FromByteArray(new byte[] { 0x00, 0xAF, 0xFF }));
			// Lower-case input is accepted on the way in, output is always upper case, empty text
			// is not hex, and an odd digit count fails.
			Assert.Equal(new byte[] { 0xAB, 0xCD }, CardHex.ToByteArray("abCD"));
			Assert.True(CardHex.IsHex("12345678"));
			Assert.False(CardHex.IsHex("1234567G"));
			Assert.False(CardHex.IsHex(""));
			Assert.Throws<FormatException>(() => CardHex.ToByteArray("ABC"));
		}
	}
}
