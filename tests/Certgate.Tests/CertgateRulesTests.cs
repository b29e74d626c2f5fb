/*
 * Checks the card library's PIN encoding: characters map through the Windows-1252 code page, and a
 * null PIN throws.
 */
using System;
using TALVORIX.Certgate;
using Xunit;

namespace Certgate.Tests
{
	public class CertgateRulesTests
	{
		[Fact]
		public void EncodePinUsesWindows1252AndRejectsNull()
		{
			Assert.Equal(new byte[] { 0x31, 0x32, 0xE4, 0x80 }, TALVORIX.Certgate.Certgate.EncodePin("12\u00E4\u20AC"));
			Assert.Throws<ArgumentNullException>(() => TALVORIX.Certgate.Certgate.EncodePin(null));
		}
	}
}
