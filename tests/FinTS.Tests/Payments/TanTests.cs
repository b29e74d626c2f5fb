using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Payments
{
	/// <summary>
	/// A single remittance (FinService.CreateRemitt, HKUEB) released with a TAN in each way the bank offers:
	/// two-step process 2 (order with HKTAN process 4, then HKTAN process 2), two-step process 1
	/// (HKTAN process 1 first, the order with the TAN after it), and one-step with a TAN of the list.
	/// </summary>
	[Collection("Trace")]
	public class TanTests
	{
		private static FinOrder _Remitt(PaySession aSession)
		{
			FinRemitt aRemitt = new FinRemitt(aSession.OrderAcct(), new FinAcct(PaySession.PayeeAcctNo, PaySession.BankCode),
				"Max Muster", new SwiftAmt(25.50m, "EUR"), "51");
			aRemitt.PaymtPurpose = new string[] { "Miete Dezember" };
			return aSession.Service.CreateRemitt(aRemitt);
		}

		/// <summary>
		/// TAN processes 942 and 941 are two-step and yield a challenge. An empty process is
		/// one-step with a list TAN and yields none.
		/// </summary>
		[Theory]
		[InlineData("942", true)]
		[InlineData("941", true)]
		[InlineData("", false)]
		public void RemittanceIsBookedOnlyWithTheTan(string sTanProc, bool fChallenge)
		{
			using (PaySession aSession = new PaySession(sTanProc: sTanProc))
			{
				Assert.Equal(FinServiceResult.NeedTan, aSession.Service.SendOrder(_Remitt(aSession)));
				Assert.Equal(fChallenge, aSession.Service.ChallengeInfo != null);
				// Nothing is booked until the TAN is sent.
				Assert.Equal(1000m, aSession.Balance(PaySession.AcctNo));

				string sTan = aSession.IssuedTan();
				Assert.Equal(FinServiceResult.Success, aSession.Service.SendTan(sTan));
				// 1000.00 − 25.50 = 974.50 for the payer, and 200.00 + 25.50 = 225.50 for the
				// payee.
				Assert.Equal(974.50m, aSession.Balance(PaySession.AcctNo));
				Assert.Equal(225.50m, aSession.Balance(PaySession.PayeeAcctNo));
				// The TAN must not appear in the trace as a data element value, between ':' and
				// the segment end '''.
				Assert.DoesNotContain(":" + sTan + "'", aSession.Service.Trace);
			}
		}

		[Theory]
		[InlineData("942")]
		[InlineData("941")]
		[InlineData("")]
		public void WrongTanIsRefused(string sTanProc)
		{
			using (PaySession aSession = new PaySession(sTanProc: sTanProc))
			{
				Assert.Equal(FinServiceResult.NeedTan, aSession.Service.SendOrder(_Remitt(aSession)));
				Assert.Equal(FinServiceResult.Error, aSession.Service.SendTan("999999"));
				// The refusal shows as status 9941 in the docket, and the account is left
				// untouched.
				Assert.Contains(";9941;", aSession.Service.Docket);
				Assert.Equal(1000m, aSession.Balance(PaySession.AcctNo));
			}
		}
	}
}
