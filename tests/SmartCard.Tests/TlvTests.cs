/*
 * Tests BER-TLV parsing in CardDataObjectList: nested constructed objects, one- and two-byte tags,
 * long-form lengths, and a FormatException for broken input. Find searches depth first into
 * constructed objects.
 */
using System;
using System.Collections.Generic;
using Galvira.SmartCard;
using Xunit;

namespace SmartCard.Tests
{
	public class TlvTests
	{
		[Fact]
		public void ParsesNestedTemplatesAndFindsInside()
		{
			// EF_SSD-like: config AA with 87 and a stored MSE command, two SE templates A4, FF padding
			CardDataObjectList aList = new CardDataObjectList();
			// The trailing FF FF 00 is skipped between objects, so the list holds only AA, A4, A4.
			aList.Parse(CardHex.ToByteArray(
				("AA0B8702 1C20 8005 002241B800" + "A406 840181 810112" + "A408 7B06 840181 810122" + "FFFF00").Replace(" ", "")));
			List<int> vTags = new List<int>();
			foreach (CardDataObject aObject in aList)
				vTags.Add(aObject.Tag);
			Assert.Equal(new[] { 0xAA, 0xA4, 0xA4 }, vTags);

			CardDataObject aConfig = aList.Find(0xAA);
			// 0x0B = 11 bytes: 87 02 1C 20 is 4 bytes, and 80 05 with its five bytes is 7.
			Assert.Equal(11, aConfig.Length);
			Assert.Equal(new byte[] { 0x1C, 0x20 }, aConfig.Find(0x87).Value);
			Assert.Equal("002241B800", CardHex.FromByteArray(aConfig.Find(0x80).Value));
			// depth first, also two levels down
			Assert.Equal(0x22, aList.Find(0x7B).Find(0x81).Value[0]);
			// 81 lies inside the A4 templates, not under AA. 87 is primitive, so nothing is found
			// beneath it.
			Assert.Null(aConfig.Find(0x81));
			Assert.Null(aConfig.Find(0x87).Find(0x1C));
		}

		[Fact]
		public void ParsesMultiByteTagsAndLongLengths()
		{
			CardDataObjectList aList = new CardDataObjectList();
			// 5F20 and 9F7F are two-byte tags. 81 01 is a long-form length of 1, and 82 01 04 a
			// length of 0x104 = 260.
			aList.Parse(CardHex.ToByteArray("5F2003414243" + "9F7F8101AA" + "7F49820104" + "0400" + new string('0', 2 * (0x104 - 2))));
			Assert.Equal(new byte[] { 0x41, 0x42, 0x43 }, aList.Find(0x5F20).Value);
			Assert.Equal(1, aList.Find(0x9F7F).Length);
			Assert.Equal(0x104, aList.Find(0x7F49).Length);
			// constructed 7F49 holds 04 00... as its first object; the zero bytes are padding
			Assert.Equal(0, aList.Find(0x04).Length);
		}

		[Theory]
		[InlineData("870501020304")]
		[InlineData("5F")]
		[InlineData("9F7F")]
		[InlineData("878201")]
		[InlineData("AA0487050102")]
		[InlineData("8780")]
		public void RejectsBrokenCoding(string sData)
		{
			// Each input is cut short or malformed: 87 05 followed by only four bytes, 5F with no
			// second tag byte, 9F7F with no length, 82 with only one length byte, an 87 inside AA
			// claiming more than AA holds, and 80, the indefinite length form.
			Assert.Throws<FormatException>(() => new CardDataObjectList().Parse(CardHex.ToByteArray(sData)));
		}
	}
}
