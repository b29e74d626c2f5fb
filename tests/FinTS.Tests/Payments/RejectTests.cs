/*
 * Seeds user1's account with a 40.00 direct debit booked three days ago, downloads a statement
 * covering it and returns that debit from its statement line.
 */
using System;
using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Payments
{
	/// <summary>
	/// A direct debit taken from the account is returned (FinSubmitDirDebRejectBuilder, HKLSW) from its line
	/// in the downloaded statement.
	/// </summary>
	public class RejectTests
	{
		[Fact]
		public void ReturnedDirectDebitIsBookedBack()
		{
			string sDebit = String.Format("<booking date='{0:yyyy-MM-dd}' amount='-40.00' name='Max Muster' account='7654321'" +
				" bank='12345678' purpose='Beitrag 2026' code='005' primaNota='555'/>", DateTime.Today.AddDays(-3));
			// Before the return user1 stands at 1000 - 40 = 960.
			using (PaySession aSession = new PaySession(sBookings: sDebit))
			{
				FinAcctMvmtsSpecifiedPeriod aStatement = aSession.Service.DownloadStatement(new SwiftDate(DateTime.Today.AddDays(-10)));
				SwiftStatementLine aLine = aStatement.BookedTrans.Read().Lines[0];
				// The booking's prima nota 555 reaches the parsed statement line.
				Assert.Equal("555", aLine.PrimaNotaNo);

				FinOrder aReject = new FinSubmitDirDebRejectBuilder(aSession.Contact).Build(aSession.OrderAcct(), aLine, null);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aReject));
				// The return books the 40 back, restoring user1 to 1000, while user2, never
				// charged at first, drops from 200 to 160.
				Assert.Equal(1000m, aSession.Balance(PaySession.AcctNo));
				Assert.Equal(160m, aSession.Balance(PaySession.PayeeAcctNo));
			}
		}
	}
}
