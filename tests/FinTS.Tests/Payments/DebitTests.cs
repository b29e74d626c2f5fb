/*
 * Sends direct debits and DTAUS batches through a PaySession and checks the balances summed from
 * the bank's data file. _Payment builds every order from user1's account with the same payee name
 * and two purpose lines, so the tests only vary target, amount and text key. DTAUS files are
 * written, parsed back and then submitted as one multiple order.
 */
using System;
using System.IO;
using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Payments
{
	/// <summary>
	/// Single direct debits (FinDebitBuilder: HKLAS through FinSingDirDebBuilder, else a one-record DTAUS
	/// file in HKSLA) and DTAUS batches (FinDtaBuilder, FinDtaParser, FinMultRemittBuilder, FinMultDirDebBuilder).
	/// </summary>
	public class DebitTests
	{
		private static FinRemitt _Payment(PaySession aSession, string sAcctNo, string sBankCode, decimal nAmount, string sTextKey)
		{
			FinRemitt aRemitt = new FinRemitt(aSession.OrderAcct(), new FinAcct(sAcctNo, sBankCode),
				"Max Muster", new SwiftAmt(nAmount, "EUR"), sTextKey);
			aRemitt.PaymtPurpose = new string[] { "Beitrag 2026", "Mitglied 4711" };
			return aRemitt;
		}

		/// <summary>
		/// With the bank's defaults the debit goes out as HKLAS; hide='HKLAS' withdraws that order,
		/// and CreateDebit uses HKSLA instead.
		/// </summary>
		[Theory]
		[InlineData("", "HKLAS")]
		[InlineData("hide='HKLAS'", "HKSLA")]
		public void DirectDebitIsCollectedFromThePayer(string sBankAttrs, string sOrderType)
		{
			using (PaySession aSession = new PaySession(sBankAttrs))
			{
				FinOrder aOrder = aSession.Service.CreateDebit(_Payment(aSession, PaySession.PayeeAcctNo, PaySession.BankCode, 40m, "05"));
				Assert.Equal(sOrderType, aOrder.OrderType);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aOrder));
				// The debit pulls 40 from the payee: 1000 + 40 = 1040 for user1, 200 - 40 = 160
				// for user2.
				Assert.Equal(1040m, aSession.Balance(PaySession.AcctNo));
				Assert.Equal(160m, aSession.Balance(PaySession.PayeeAcctNo));
			}
		}

		/// <summary>
		/// Both batches move 25 + 35 = 60 for user1, out for credits and in for debits; only the 25
		/// touches user2, who ends at 225 or 175.
		/// </summary>
		[Theory]
		[InlineData(FinDtaBase.DtausType.CustomerCredit, "51", "HKSUB", -60, 225)]
		[InlineData(FinDtaBase.DtausType.CustomerDebit, "05", "HKSLA", 60, 175)]
		public void DtausFileIsBookedRecordByRecord(FinDtaBase.DtausType nType, string sTextKey, string sOrderType,
			decimal nMoved, decimal nPayeeBalance)
		{
			using (PaySession aSession = new PaySession())
			{
				string sFile = Path.Combine(Path.GetDirectoryName(aSession.Bank.DataFile), "DTAUS0.TXT");
				FinDtaBuilder.WriteDTAUS(sFile, new FinRemitt[]
				{
					_Payment(aSession, PaySession.PayeeAcctNo, PaySession.BankCode, 25m, sTextKey),
					_Payment(aSession, "12345678", "50010517", 35m, sTextKey),
				}, nType, DateTime.Today);

				// Parsing the file back shows the second record keeps its foreign bank code and
				// its amount.
				FinRemitt[] vRead = FinDtaParser.ReadDTAUS(sFile);
				Assert.Equal(2, vRead.Length);
				Assert.Equal("50010517", vRead[1].PayeePayerAcct.BankCode);
				Assert.Equal(35m, vRead[1].Amount.Value);

				FinByteBuffer aFile = new FinByteBuffer(File.ReadAllBytes(sFile));
				FinMultOrder aOrder = nType == FinDtaBase.DtausType.CustomerCredit
					? aSession.Service.CreateMultRemitt(aFile) : aSession.Service.CreateMultDirDeb(aFile);
				Assert.Equal(sOrderType, aOrder.OrderType);
				// OrderAmount is the sum of both records, 25 + 35.
				Assert.Equal(60m, aOrder.OrderAmount.Value);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aOrder));
				// No record is refused, including the one to bank 50010517, whose account is
				// absent from the bank data.
				Assert.Empty(aOrder.BadRecordIndices);
				Assert.Equal(1000m + nMoved, aSession.Balance(PaySession.AcctNo));
				Assert.Equal(nPayeeBalance, aSession.Balance(PaySession.PayeeAcctNo));
			}
		}

		[Fact]
		public void BadDtausRecordIsNamedAndLeftOut()
		{
			using (PaySession aSession = new PaySession())
			{
				FinRemitt[] vRemitts =
				{
					_Payment(aSession, PaySession.PayeeAcctNo, PaySession.BankCode, 25m, "51"),
					_Payment(aSession, PaySession.PayeeAcctNo, PaySession.BankCode, 5000m, "51"),  // more than balance and limit
					_Payment(aSession, PaySession.PayeeAcctNo, PaySession.BankCode, 30m, "51"),
				};
				// The batch is generated in memory and wrapped directly, without writing a file.
				FinByteBuffer aFile = new FinByteBuffer(FinDtaBuilder.GenerateDTAUS(vRemitts, FinDtaBase.DtausType.CustomerCredit, DateTime.Today).ToBytes());
				FinMultOrder aOrder = aSession.Service.CreateMultRemitt(aFile);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aOrder));
				// Only zero-based index 1, the 5000, is reported bad; the bank's reply code shows
				// up in the docket.
				Assert.Equal(new int[] { 1 }, aOrder.BadRecordIndices);
				Assert.Contains(";3210;", aSession.Service.Docket);
				// 1000 - 25 - 30 = 945: the refused record leaves no booking.
				Assert.Equal(945m, aSession.Balance(PaySession.AcctNo));
			}
		}
	}
}
