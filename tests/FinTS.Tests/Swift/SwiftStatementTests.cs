/*
 * Feeds MT940, MT942 and MT535 text through SwiftReader into SwiftStatementReader and
 * SwiftStatementOfHoldings, then checks the parsed statements, lines, balances and holdings field
 * by field. _Reader turns the text into bytes with code page 28591, so each character becomes one
 * byte. A statement reader returns one statement per Read and null once the input is used up, so
 * the tests call Read repeatedly in order. Incomplete or malformed statements must raise
 * FormatException, and unsupported message types ArgumentOutOfRangeException.
 */
using System;
using System.IO;
using System.Text;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Swift
{
	/// <summary>
	/// MT940/MT942 statements and MT535 statements of holdings read back field by field.
	/// </summary>
	public class SwiftStatementTests
	{
		/// <summary>
		/// Two statements, each ended by a '-' line. The first gives bank code and account in :25:,
		/// while the second gives an IBAN and uses :60M:/:62M: balances. Several :86: fields
		/// continue on the next physical line, and the reader must join those lines into the same
		/// field.
		/// </summary>
		private const string Mt940 =
			":20:STARTUMS\r\n" +
			":25:37040044/0532013000\r\n" +
			":28C:00001/001\r\n" +
			":60F:C261201EUR1000,00\r\n" +
			":61:2612011201DR50,00NDDTNONREF//B1\r\n" +
			"Lastschrift\r\n" +
			":86:105?00LASTSCHRIFT?10931?20Strom Dezember?21Kd-Nr 4711?30COBADEFFXXX?31\r\n" +
			"DE02120300000000202051?32Stadtwerke Musterstadt?33GmbH\r\n" +
			":61:2701021231C1200,NTRFNONREF\r\n" +
			":86:166?00GUTSCHRIFT?109310?20Gehalt?60Dezember?30HYVEDEMMXXX?31DE02\r\n" +
			"700202700010108669?32Arbeitgeber AG\r\n" +
			":62F:C261231EUR2150,00\r\n" +
			"-\r\n" +
			":20:STARTUMS\r\n" +
			":25:DE89370400440532013000\r\n" +
			":28C:00002/001\r\n" +
			":60M:C270102EUR10,\r\n" +
			":61:270103RD25,5NMSCNONREF\r\n" +
			":86:999Storno\r\n" +
			"Kartenzahlung\r\n" +
			":61:270103D55,5NMSCNONREF\r\n" +
			":62M:D270103EUR20,00\r\n" +
			":86:Ihr Dispositionskredit\r\n" +
			"-\r\n";

		private static SwiftReader _Reader(string sText, SwiftOptions nOptions)
		{
			// Code page 28591 maps each character below 256 to one byte, so the reader sees the
			// text byte for byte.
			return new SwiftReader(new MemoryStream(Encoding.GetEncoding(28591).GetBytes(sText)), nOptions);
		}

		private static void _AssertDate(int nYear, int nMonth, int nDay, SwiftDate tDate)
		{
			Assert.Equal(new DateTime(nYear, nMonth, nDay), tDate.ToDateTime());
		}

		[Fact]
		public void Mt940WithTwoStatementsReadsBack()
		{
			SwiftStatementReader aReader = new SwiftStatementReader(_Reader(Mt940, SwiftOptions.Default), 0);

			SwiftStatement aFirst = aReader.Read();
			Assert.Equal("37040044", aFirst.BankCode);
			Assert.Equal("0532013000", aFirst.AcctNo);
			Assert.Equal(1000M, aFirst.OpeningBalance.Value);
			Assert.Equal("EUR", aFirst.OpeningBalance.Currency);
			_AssertDate(2026, 12, 1, aFirst.OpeningBalance.Date);
			Assert.Equal(2150M, aFirst.ClosingBalance.Value);
			_AssertDate(2026, 12, 31, aFirst.ClosingBalance.Date);
			Assert.Equal(2, aFirst.Lines.Length);

			SwiftStatementLine aDebit = aFirst.Lines[0];
			_AssertDate(2026, 12, 1, aDebit.ValueDate);
			_AssertDate(2026, 12, 1, aDebit.EntryDate);
			Assert.Equal("D", aDebit.DebitCredit);
			Assert.Equal(50M, aDebit.Amount.Value);
			Assert.Equal("EUR", aDebit.Amount.Currency);
			// The :86: subfields of this line are expected in these properties: ?00 posting text,
			// ?10 prima nota, ?20 and ?21 purpose, ?30 bank, ?31 account, ?32 and ?33 names.
			Assert.Equal("LASTSCHRIFT", aDebit.PostingText);
			Assert.Equal("931", aDebit.PrimaNotaNo);
			Assert.Equal(new string[] { "Strom Dezember", "Kd-Nr 4711" }, aDebit.PaymtPurpose);
			Assert.Equal("COBADEFFXXX", aDebit.PayeePayerBankCode);
			Assert.Equal("DE02120300000000202051", aDebit.PayeePayerAcctNo);
			Assert.Equal("Stadtwerke Musterstadt", aDebit.PayeePayerName1);
			Assert.Equal("GmbH", aDebit.PayeePayerName2);

			SwiftStatementLine aCredit = aFirst.Lines[1];
			// The :61: line gives value date 270102 and entry date 1231 without a year. The
			// expected entry date is 2026-12-31, one year before the value date, because December
			// comes before January.
			_AssertDate(2027, 1, 2, aCredit.ValueDate);
			_AssertDate(2026, 12, 31, aCredit.EntryDate);
			Assert.Equal("C", aCredit.DebitCredit);
			Assert.Equal(1200M, aCredit.Amount.Value);
			// ?60 carries further purpose text after ?20 and is expected as the second purpose
			// line.
			Assert.Equal(new string[] { "Gehalt", "Dezember" }, aCredit.PaymtPurpose);
			// ?31DE02 and 700202700010108669 stand on two physical lines, and the expected account
			// is their joined text, so the line break inside the field is dropped.
			Assert.Equal("DE02700202700010108669", aCredit.PayeePayerAcctNo);
			Assert.Equal("Arbeitgeber AG", aCredit.PayeePayerName1);
			// There is no ?33 subfield here, so the second name stays null.
			Assert.Null(aCredit.PayeePayerName2);

			SwiftStatement aSecond = aReader.Read();
			// A :25: with an IBAN and no slash leaves BankCode null and puts the whole text into
			// AcctNo.
			Assert.Null(aSecond.BankCode);
			Assert.Equal("DE89370400440532013000", aSecond.AcctNo);
			// The D mark of :62M: turns the amount 20,00 into -20.
			Assert.Equal(-20M, aSecond.ClosingBalance.Value);
			Assert.Equal(2, aSecond.Lines.Length);
			// The mark RD is kept as given, and the amount after it, 25,5, still parses.
			Assert.Equal("RD", aSecond.Lines[0].DebitCredit);
			Assert.Equal(25.5M, aSecond.Lines[0].Amount.Value);
			_AssertDate(2027, 1, 3, aSecond.Lines[0].EntryDate);
			// :86:999 has no ? subfields; the text after 999 and the following line each become
			// one purpose line, and PrimaNotaNo stays null.
			Assert.Equal(new string[] { "Storno", "Kartenzahlung" }, aSecond.Lines[0].PaymtPurpose);
			Assert.Null(aSecond.Lines[0].PrimaNotaNo);
			// The :86: after :62M: follows no :61:, so the second line gets no purpose.
			Assert.Null(aSecond.Lines[1].PaymtPurpose);

			// Read returns null once no statement is left.
			Assert.Null(aReader.Read());
		}

		[Fact]
		public void Mt940WithoutLineBreaksReadsWithAllColons()
		{
			// There are no line breaks at all, so with SwiftOptions.AllColons the reader must find
			// each tag by its colons alone. Amounts such as 1, have a comma and no decimals.
			string sText = ":20:X:25:37040044/1:60F:C261201EUR1,:61:261201C2,NTRFNONREF:86:166?20Miete:62F:C261201EUR3,-"
				+ ":20:Y:25:37040044/2:60F:C261202EUR0,:62F:D261202EUR1,-";
			SwiftStatementReader aReader = new SwiftStatementReader(_Reader(sText, SwiftOptions.AllColons), 940);

			SwiftStatement aFirst = aReader.Read();
			// 37040044/1 is split at the slash, leaving 1 as the account.
			Assert.Equal("1", aFirst.AcctNo);
			Assert.Equal(new string[] { "Miete" }, aFirst.Lines[0].PaymtPurpose);
			Assert.Equal(3M, aFirst.ClosingBalance.Value);
			// D261202EUR1, makes the closing balance of the second statement -1.
			Assert.Equal(-1M, aReader.Read().ClosingBalance.Value);
			Assert.Null(aReader.Read());
		}

		[Fact]
		public void Mt942TakesCurrencyOfFloorLimit()
		{
			// No :60F: or :62F: appears. The :61: amount carries no currency, and the test expects
			// EUR taken from :34F:.
			string sText = ":20:STARTDISP\r\n:25:37040044/0532013000\r\n:28C:00001/001\r\n:34F:EURD0,\r\n"
				+ ":13D:2612101530+0100\r\n:61:261210C80,NTRFNONREF\r\n:86:166?20Vormerkung\r\n-\r\n";
			SwiftStatementReader aReader = new SwiftStatementReader(_Reader(sText, SwiftOptions.Default), 942);

			SwiftStatement aStmt = aReader.Read();
			Assert.Null(aStmt.OpeningBalance);
			Assert.Null(aStmt.ClosingBalance);
			Assert.Equal(80M, aStmt.Lines[0].Amount.Value);
			Assert.Equal("EUR", aStmt.Lines[0].Amount.Currency);
		}

		/// <summary>
		/// Each row lacks a tag or carries a bad value: no :62F:, an MT942 without :34F:, no :25:,
		/// X as the balance mark, month 13 in :61:, and X as the debit/credit mark.
		/// </summary>
		[Theory]
		[InlineData(0, ":20:X\r\n:25:1/2\r\n:60F:C261201EUR1,\r\n-")]
		[InlineData(942, ":20:X\r\n:25:1/2\r\n:61:261201C2,NTRFNONREF\r\n-")]
		[InlineData(0, ":20:X\r\n:60F:C261201EUR1,\r\n:62F:C261201EUR1,\r\n-")]
		[InlineData(0, ":20:X\r\n:25:1/2\r\n:60F:X261201EUR1,\r\n:62F:C261201EUR1,\r\n-")]
		[InlineData(0, ":20:X\r\n:25:1/2\r\n:60F:C261201EUR1,\r\n:61:261301C2,NTRF\r\n:62F:C261201EUR1,\r\n-")]
		[InlineData(0, ":20:X\r\n:25:1/2\r\n:60F:C261201EUR1,\r\n:61:261201X2,NTRF\r\n:62F:C261201EUR1,\r\n-")]
		public void IncompleteOrBadStatementIsRejected(int nMsgType, string sText)
		{
			SwiftStatementReader aReader = new SwiftStatementReader(_Reader(sText, SwiftOptions.Default), nMsgType);

			Assert.Throws<FormatException>(() => aReader.Read());
		}

		[Fact]
		public void Mt535ReadsBack()
		{
			// Blocks open with :16R: and close with :16S:. GENL carries the statement date
			// (:98A::STAT) and bank code/account (:97A::SAFE), each FIN block is one holding, and
			// ADDINFO holds the total (:19A::HOLP).
			string sText =
				":16R:GENL\r\n:28E:1/ONLY\r\n:20C::SEME//NONREF\r\n:23G:NEWM\r\n" +
				":98C::PREP//20261210120000\r\n:98A::STAT//20261209\r\n:22F::STTY//CUST\r\n" +
				":97A::SAFE//37040044/1234567\r\n:17B::ACTI//Y\r\n:16S:GENL\r\n" +
				":16R:FIN\r\n:35B:ISIN DE0005140008\r\n/DE/514000\r\nDeutsche Bank AG\r\nNamens-Aktien\r\n" +
				":90B::MRKT//ACTU/EUR15,23\r\n:98A::PRIC//20261209\r\n:93B::AGGR//UNIT/100,\r\n" +
				":16R:SUBBAL\r\n:93C::TAVI//UNIT/AVAI/40,\r\n:16S:SUBBAL\r\n:19A::HOLD//EUR1523,\r\n:16S:FIN\r\n" +
				":16R:FIN\r\n:35B:ISIN DE0001102580\r\n/DE/110258\r\nBund Anleihe 2030\r\n" +
				":90A::MRKT//PRCT/101,5\r\n:93B::AGGR//FAMT/5000,\r\n:19A::HOLD//EUR5075,\r\n:19A::ACRU//EUR12,3\r\n:16S:FIN\r\n" +
				":16R:ADDINFO\r\n:19A::HOLP//EUR6598,\r\n:16S:ADDINFO\r\n-\r\n";

			SwiftStatementOfHoldings aStmt = SwiftStatementOfHoldings.Read(535, _Reader(sText, SwiftOptions.All));

			Assert.Equal("37040044", aStmt.BankCode);
			Assert.Equal("1234567", aStmt.AcctNo);
			_AssertDate(2026, 12, 9, aStmt.StatementDate);
			Assert.Equal(6598M, aStmt.TotalValue.Value);
			Assert.Equal(2, aStmt.Positions.Length);

			SwiftHolding aShare = aStmt.Positions[0];
			Assert.Equal("DE0005140008", aShare.ISIN);
			// The :35B: lines after the /DE/ line are joined with one space into the name.
			Assert.Equal("Deutsche Bank AG Namens-Aktien", aShare.Name);
			Assert.Equal(100M, aShare.Quantity);
			// The price comes from :90B::MRKT//ACTU/EUR15,23, with the amount and currency split
			// apart.
			Assert.Equal(15.23M, aShare.Price.Value);
			Assert.Equal("EUR", aShare.Price.Currency);
			Assert.Equal(1523M, aShare.Value.Value);

			SwiftHolding aBond = aStmt.Positions[1];
			Assert.Equal("DE0001102580", aBond.ISIN);
			Assert.Equal("Bund Anleihe 2030", aBond.Name);
			Assert.Equal(5000M, aBond.Quantity);
			Assert.Equal(101.5M, aBond.Price.Value);
			// :90A: with PRCT gives a percentage price, and its expected currency is PCT rather
			// than EUR.
			Assert.Equal("PCT", aBond.Price.Currency);
			// Only the HOLD amount becomes the value; the ACRU amount of 12,3 leaves it at 5075.
			Assert.Equal(5075M, aBond.Value.Value);
			Assert.Equal("EUR", aBond.Value.Currency);
		}

		[Fact]
		public void HoldingsOfNoMessageAreNull()
		{
			// Type 571 with nothing but a line break yields null, while type 940 is refused with
			// ArgumentOutOfRangeException.
			Assert.Null(SwiftStatementOfHoldings.Read(571, _Reader("\r\n", SwiftOptions.AllColons)));
			Assert.Throws<ArgumentOutOfRangeException>(() => SwiftStatementOfHoldings.Read(940, _Reader("", SwiftOptions.All)));
		}
	}
}
