using System;
using System.IO;
using System.Text;

using Galvira.FinTS;
using Galvira.FinTS.Banks;
using Xunit;

namespace FinTS.Tests.Core
{
	/// <summary>
	/// Rules carried by the FinTS core classes: status segments, security
	/// profiles, the Base64 filter and DTAUS conversion.
	/// </summary>
	public class FinCoreRulesTests
	{
		static FinSegment _Seg(string s)
		{
			// The segments carry umlauts ("Ausgeführt"), so they are turned into Windows-1252
			// bytes before parsing.
			byte[] vb = Encoding.GetEncoding(1252).GetBytes(s);
			FinSegment aSeg = new FinSegment();
			aSeg.ParseBytes(vb, 0, vb.Length);
			return aSeg;
		}

		/// <summary>
		/// Every status group after the header is read; an error code (9000 and up)
		/// anywhere makes the segment unsuccessful.
		/// </summary>
		[Theory]
		[InlineData("HIRMG:2:2+0010::Nachricht entgegengenommen'", true)]
		[InlineData("HIRMS:3:2:4+0020::Ausgeführt+3920::Zugelassene Verfahren:999:942'", true)]
		[InlineData("HIRMS:3:2:4+3050::Warnung+9210::Auftrag abgelehnt'", false)]
		[InlineData("HIRMG:2:2+9800::Dialog abgebrochen'", false)]
		public void StatusSegmentSuccessDependsOnEveryCode(string sSegment, bool fSuccess)
		{
			// A warning such as 3050 alone keeps the segment successful; 9210 after it makes it
			// fail.
			Assert.Equal(fSuccess, new FinStatusSegment(_Seg(sSegment)).Success);
		}

		/// <summary>
		/// Codes are found by code, with their element reference and parameters.
		/// </summary>
		[Fact]
		public void StatusSegmentFindsCodesWithReferenceAndParameters()
		{
			FinStatusSegment aStatus = new FinStatusSegment(_Seg(
				"HIRMS:3:2:4+0020::Ausgeführt+3920::Zugelassene Verfahren:999:942+9110:2,1:Unbekannt'"));

			// FindCode gives the zero-based index of the status group: 3920 is the second group,
			// so 1.
			Assert.Equal(1, aStatus.FindCode(3920));
			Assert.Equal(new string[] { "999", "942" }, aStatus.GetStatus(1).Parameters);
			Assert.Equal("2,1", aStatus.FindStatus(9110).Ref);
			Assert.Equal(1, aStatus.FindStatus(9110).GD);
			// Codes compare as numbers, so 20 finds "0020".
			Assert.True(aStatus.ContainsCode(20));
			Assert.False(aStatus.ContainsCode(3040));
			Assert.Null(aStatus.FindStatus(3040));
			// An absent code gives -1 here and null from FindStatus.
			Assert.Equal(-1, aStatus.FindCode(3040));
		}

		/// <summary>
		/// The algorithms and modes each security profile prescribes.
		/// </summary>
		[Theory]
		[InlineData("PIN", 1, FinHash.RipeMD160, FinOperationMode.ISO9796_1, FinOperationMode.ZeroPad, 256)]
		[InlineData("RDH", 1, FinHash.RipeMD160, FinOperationMode.ISO9796_1, FinOperationMode.ZeroPad, 96)]
		[InlineData("RDH", 2, FinHash.RipeMD160, FinOperationMode.ISO9796_1, FinOperationMode.ZeroPad, 256)]
		[InlineData("RDH", 3, FinHash.RipeMD160, FinOperationMode.ISO9796_2, FinOperationMode.ZeroPad, 256)]
		[InlineData("RDH", 6, FinHash.Sha256, FinOperationMode.PSS, FinOperationMode.PKCS1, 512)]
		[InlineData("RDH", 8, FinHash.Sha256, FinOperationMode.PKCS1, FinOperationMode.PKCS1, 512)]
		[InlineData("RDH", 9, FinHash.Sha256Sha256, FinOperationMode.PSS, FinOperationMode.PKCS1, 512)]
		[InlineData("DDV", 1, FinHash.RipeMD160, FinOperationMode.DDV, FinOperationMode.ZeroPad, 0)]
		public void SecurityProfileAlgorithms(string sCode, int nVersion, FinHash nHash,
			FinOperationMode nSigMode, FinOperationMode nCipherMode, int nMaxKeyLength)
		{
			FinSecurityProfile aProfile = new FinSecurityProfile(sCode, nVersion);

			Assert.Equal(nHash, aProfile.SignatureHashAlgorithm);
			Assert.Equal(nSigMode, aProfile.SignatureOperationMode);
			// Every profile here uses the same hash and mode for the signature and for the digital
			// signature.
			Assert.Equal(nHash, aProfile.DigitalSignatureHashAlgorithm);
			Assert.Equal(nSigMode, aProfile.DigitalSignatureOperationMode);
			Assert.Equal(nCipherMode, aProfile.CipherOperationMode);
			Assert.Equal(FinCipher.TwoKeyTripleDES, aProfile.CipherAlgorithm);
			// DDV has no key length limit, shown as 0.
			Assert.Equal(nMaxKeyLength, aProfile.MaxKeyLength);
		}

		/// <summary>
		/// What the output filter encodes, the input filter decodes, for every
		/// length of the last group and across line breaks.
		/// </summary>
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(57)]
		[InlineData(58)]
		[InlineData(5000)]
		public void Base64FilterRoundTrip(int nLength)
		{
			byte[] vbData = new byte[nLength];
			// Seeded with the length, so each case is the same on every run.
			new Random(nLength).NextBytes(vbData);
			FinFilterBase64 aFilter = new FinFilterBase64();

			MemoryStream aWire = new MemoryStream();
			Stream aOut = aFilter.OutputFilter(aWire);
			aOut.Write(vbData, 0, vbData.Length);
			// Lengths 1 and 2 leave a partial group of three bytes; it only reaches the wire after
			// Flush.
			aOut.Flush();
			// The predicted size must match the bytes actually written, e.g. 57 bytes give exactly
			// 76 characters plus whatever line breaks the filter adds.
			Assert.Equal(aFilter.FilteredOutputSize(nLength), (int)aWire.Length);

			MemoryStream aBack = new MemoryStream();
			// A buffer of 7 forces reads that split groups of four characters and line breaks.
			aFilter.InputFilter(new MemoryStream(aWire.ToArray())).CopyTo(aBack, 7);
			Assert.Equal(vbData, aBack.ToArray());
		}

		/// <summary>
		/// Replies of other encoders decode too: plain LF line breaks, no final break.
		/// </summary>
		[Fact]
		public void Base64InputFilterSkipsForeignLineBreaks()
		{
			// Lines end in a bare LF, and no break follows the final '='.
			byte[] vbWire = Encoding.ASCII.GetBytes("SE5I\nQks6MTozKzA=");
			MemoryStream aBack = new MemoryStream();
			new FinFilterBase64().InputFilter(new MemoryStream(vbWire)).CopyTo(aBack);
			Assert.Equal("HNHBK:1:3+0", Encoding.ASCII.GetString(aBack.ToArray()));
		}

		[Fact]
		public void Base64InputFilterRejectsForeignCharacters()
		{
			Stream aIn = new FinFilterBase64().InputFilter(new MemoryStream(Encoding.ASCII.GetBytes("SE5I*QKs=")));
			// '*' is outside the Base64 alphabet; the error comes on the first read, not when the
			// filter is built.
			Assert.Throws<FinParseException>(() => aIn.ReadByte());
		}

		/// <summary>
		/// The DTAUS character set: capitals, digits and a few specials;
		/// umlauts are kept or spelled out, anything else becomes a space.
		/// </summary>
		[Theory]
		[InlineData("Müller & Söhne", true, "MÜLLER & SÖHNE")]
		[InlineData("Müller & Söhne", false, "MUELLER & SOEHNE")]
		[InlineData("Straße 1_a", false, "STRASSE 1 A")]
		[InlineData("Rechnung #42; Kd.-Nr. 7/8", true, "RECHNUNG  42  KD.-NR. 7/8")]
		public void ToDtaConvertsToDtausCharacterSet(string s, bool fWithUmlaut, string sExpected)
		{
			// '#' and ';' become spaces, so "#42;" leaves two double spaces; with umlauts off Ü
			// becomes UE and ß becomes SS.
			Assert.Equal(sExpected, FinConvert.ToDta(s, fWithUmlaut));
		}

		[Fact]
		public void FromDtaReadsDin66003Umlauts()
		{
			// In this DIN 66003 text ']' stands for Ü, '\' (doubled in C#) for Ö, '[' for Ä and
			// '~' for ß.
			Assert.Equal("MÜLLER ÖL ÄRA STRAßE", FinConvert.FromDta("M]LLER \\L [RA STRA~E"));
		}

		/// <summary>
		/// Account numbers compare equal regardless of leading zeros (UPD lookup).
		/// </summary>
		[Theory]
		[InlineData("0001234567", "1234567", true)]
		[InlineData("1234567", "1234568", false)]
		[InlineData("12345670", "1234567", false)]
		public void AccountNumbersCompareWithoutLeadingZeros(string s1, string s2, bool fEqual)
		{
			// Only leading zeros are ignored: "12345670" still differs from "1234567".
			Assert.Equal(fEqual, FinUtil.CompareAcctNo(s1, s2) == 0);
		}

		/// <summary>
		/// An international account with missing parts is written with those parts left out.
		/// </summary>
		[Fact]
		public void IntlAccountSkipsMissingParts()
		{
			FinAcct aAcct = new FinAcct();
			aAcct.IBAN = "DE02120300000000202051";
			aAcct.BIC = "BYLADEM1001";
			aAcct.CountryCode = "280";

			FinSegment aSeg = new FinSegment("HKTAN", 4);
			// Written from element 8, so seven empty elements come before it. Unset parts between
			// BIC and country code stay as empty groups, which keeps 280 in the fifth group.
			aSeg.SetIntlAccount(8, 1, aAcct);

			Assert.Equal("HKTAN:0:4+++++++DE02120300000000202051:BYLADEM1001:::280'", aSeg.ToString());
		}

		/// <summary>
		/// A banks file that was loaded accepts new strings and banks: its id counters continue.
		/// </summary>
		[Fact]
		public void LoadedBanksFileHandsOutNewIds()
		{
			// A unique name keeps parallel runs from sharing the file.
			string sFile = Path.Combine(Path.GetTempPath(), "FinTS.Tests." + Guid.NewGuid().ToString("N") + ".dat");
			try
			{
				FinBanksFile aFile = new FinBanksFile();
				FinBanksInfo aBank = new FinBanksInfo(aFile);
				aBank.BankCode = "12345678";
				aBank.BankName = "Erste Bank";
				aFile.AddBank(aBank);
				aFile.SaveAs(sFile);

				FinBanksFile aLoaded = new FinBanksFile();
				aLoaded.Load(sFile);
				FinBanksInfo aNew = new FinBanksInfo(aLoaded);
				aNew.BankCode = "87654321";
				aNew.BankName = "Zweite Bank";
				aLoaded.AddBank(aNew);

				// Checked as well so that a new id cannot overwrite the bank that was loaded.
				Assert.Equal("Erste Bank", aLoaded.FindBank("12345678").BankName);
				Assert.Equal("Zweite Bank", aLoaded.FindBank("87654321").BankName);
			}
			finally
			{
				File.Delete(sFile);
			}
		}

		/// <summary>
		/// SEPA data of HISPA reach the UPD account they belong to (same account
		/// number up to leading zeros, same country and bank code), and no other.
		/// </summary>
		[Fact]
		public void SepaInfoJoinsMatchingUpdAccount()
		{
			string sUPD =
				"HIUPA:1:4:4+user1+3+0'" +
				"HIUPD:2:6:4+0001234567::280:12345678++user1+1+EUR+Max Muster'" +
				"HIUPD:3:6:4+999::280:12345678++user1+1+EUR+Max Muster'" +
				"HISPA:4:1:4+J:DE02120300000000202051:BYLADEM1001:1234567::280:12345678+J:DE44500105175407324931:INGDDEFFXXX:999::280:87654321'";
			FinUserParamData aUPD = FinUserParamData.Read(new MemoryStream(Encoding.GetEncoding(1252).GetBytes(sUPD)));

			// Found under "1234567" although the UPD stores "0001234567".
			FinAcct aAcct = aUPD.FindAccount("1234567").Acct;
			Assert.Equal("DE02120300000000202051", aAcct.IBAN);
			Assert.Equal("BYLADEM1001", aAcct.BIC);
			Assert.True(aAcct.SepaAcct);
			FinAcct aOther = aUPD.FindAccount("999").Acct;
			Assert.NotEqual("DE44500105175407324931", aOther.IBAN);
			Assert.False(aOther.SepaAcct);
		}
	}
}
