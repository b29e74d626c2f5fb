/*
 * Creates, lists, modifies and cancels postdated remittances and standing orders of user1 through
 * PaySession, checking both the bank's list replies and its data file. Orders that may need a TAN
 * go through PaySession.Send, while list orders go straight to SendOrder and must succeed without
 * one. Stos places two existing standing orders inside account 1234567 through the sBookings slot
 * of the bank data, and the tests using it rely on the bank listing them in data order.
 */
using System;
using System.Xml;
using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Payments
{
	/// <summary>
	/// Orders for later days: postdated remittances (HKTUE submit, HKTUB list, HKTUL cancel) and standing
	/// orders (HKDAE set up, HKDAB list, HKDAN modify with an interruption, HKDAL cancel).
	/// </summary>
	public class ScheduledTests
	{
		/// <summary>Two standing orders the bank keeps for account 1234567.</summary>
		private const string Stos =
			"<standingOrder id='DA00007' account='7654321' bank='12345678' name='Max Muster' amount='50.00' currency='EUR'" +
			" textKey='52' purpose='Miete' first='2027-01-01' unit='M' period='1' day='1'/>" +
			"<standingOrder id='DA00008' account='7654321' bank='12345678' name='Max Muster' amount='9.90' currency='EUR'" +
			" textKey='52' purpose='Zeitung' first='2027-01-15' unit='M' period='3' day='15'/>";

		/// <summary>
		/// Sends the standing-order list without a TAN and fails the test unless it succeeds.
		/// </summary>
		private static FinSto[] _ListStos(PaySession aSession)
		{
			FinAllSto aList = new FinAllStoBuilder(aSession.Contact).Build(aSession.OrderAcct(), null);
			Assert.Equal(FinServiceResult.Success, aSession.Service.SendOrder(aList));
			return aList.AllStos;
		}

		[Fact]
		public void PostdatedRemittanceIsListedUntilCancelled()
		{
			using (PaySession aSession = new PaySession())
			{
				// Ten days ahead, so the order is held rather than booked.
				SwiftDate tDate = new SwiftDate(DateTime.Today.AddDays(10));
				FinRemitt aRemitt = new FinRemitt(aSession.OrderAcct(), new FinAcct(PaySession.PayeeAcctNo, PaySession.BankCode),
					"Max Muster", new SwiftAmt(75m, "EUR"), "51");
				aRemitt.ScheduledDate = tDate;
				FinOrder aSubmit = new FinSubmitPostdatedSingRemittBuilder(aSession.Contact).Build(aRemitt);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aSubmit));
				// The bank assigns an order ID on submission, and the list and cancel steps below
				// depend on it.
				Assert.NotNull(aSubmit.OrderID);

				FinOutstandingPostdatedSingRemittBuilder aListBuilder = new FinOutstandingPostdatedSingRemittBuilder(aSession.Contact);
				// NullDate for both bounds, with 0 and null; the single submitted order is what
				// comes back.
				FinOutstandingPostdatedSingRemitt aList = aListBuilder.Build(aSession.OrderAcct(), SwiftDate.NullDate, SwiftDate.NullDate, 0, null);
				Assert.Equal(FinServiceResult.Success, aSession.Service.SendOrder(aList));
				FinRemitt aListed = Assert.Single(aList.Remitts);
				Assert.Equal(aSubmit.OrderID, aListed.OrderID);
				Assert.Equal(75m, aListed.Amount.Value);
				Assert.Equal(tDate, aListed.ScheduledDate);
				// Nothing is booked yet, so the balance stays at the opening 1000.
				Assert.Equal(1000m, aSession.Balance(PaySession.AcctNo));

				// The cancel is built from the listed entry, which carries the order ID.
				FinOrder aCancel = new FinCancelPostdatedSingRemittBuilder(aSession.Contact).Build(aListed);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aCancel));
				aList = aListBuilder.Build(aSession.OrderAcct(), SwiftDate.NullDate, SwiftDate.NullDate, 0, null);
				Assert.Equal(FinServiceResult.Success, aSession.Service.SendOrder(aList));
				Assert.Empty(aList.Remitts);
				// The postdated element is gone from the account itself, not only from the list
				// reply.
				Assert.Null(aSession.Account(PaySession.AcctNo).SelectSingleNode("postdated"));
			}
		}

		[Fact]
		public void StandingOrderIsSetUpAndListed()
		{
			using (PaySession aSession = new PaySession())
			{
				FinSto aSto = new FinSto();
				aSto.OrderingCustAcct = aSession.OrderAcct();
				aSto.PayeePayerAcct = new FinAcct(PaySession.PayeeAcctNo, PaySession.BankCode);
				aSto.PayeePayerName1 = "Max Muster";
				aSto.Amount = new SwiftAmt(450m, "EUR");
				aSto.TextKey = "52";
				aSto.PaymtPurpose = new string[] { "Miete Wohnung 3" };
				aSto.Details = new FinStoDetails();
				// First run 20 days ahead, then every month on day 3.
				aSto.Details.ExecuteFirstTimeOn = new SwiftDate(DateTime.Today.AddDays(20));
				aSto.Details.TimeUnit = FinStoTimeUnit.Month;
				aSto.Details.PeriodLen = 1;
				aSto.Details.ExecDay = 3;
				FinOrder aSetup = new FinSetupStoBuilder(aSession.Contact).Build(aSto);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aSetup));
				Assert.NotNull(aSetup.OrderID);

				FinSto aListed = Assert.Single(_ListStos(aSession));
				Assert.Equal(aSetup.OrderID, aListed.OrderID);
				Assert.Equal(450m, aListed.Amount.Value);
				// The bank lists the purpose in upper case, so it differs from the submitted text.
				Assert.Equal(new string[] { "MIETE WOHNUNG 3" }, aListed.PaymtPurpose);
				Assert.Equal(FinStoTimeUnit.Month, aListed.Details.TimeUnit);
				Assert.Equal(3, aListed.Details.ExecDay);
				// The first execution date comes back unchanged.
				Assert.Equal(aSto.Details.ExecuteFirstTimeOn, aListed.Details.ExecuteFirstTimeOn);
			}
		}

		[Fact]
		public void StandingOrderIsModifiedAndInterrupted()
		{
			using (PaySession aSession = new PaySession(sBookings: Stos))
			{
				// The first listed order is DA00007, as the lookup by id below assumes.
				FinSto aSto = _ListStos(aSession)[0];
				aSto.Amount = new SwiftAmt(55m, "EUR");
				aSto.Interruption = new FinStoInterruption();
				aSto.Interruption.InterruptionFrom = new SwiftDate(new DateTime(2027, 7, 1));
				aSto.Interruption.InterruptionTo = new SwiftDate(new DateTime(2027, 8, 31));
				Assert.Equal(FinServiceResult.Success, aSession.Send(new FinModifyStoBuilder(aSession.Contact).Build(aSto)));

				XmlElement aKept = (XmlElement)aSession.Account(PaySession.AcctNo).SelectSingleNode("standingOrder[@id='DA00007']");
				// The new amount and both interruption bounds are read back from the bank's data
				// file as stored attributes.
				Assert.Equal("55.00", aKept.GetAttribute("amount"));
				Assert.Equal("2027-07-01", aKept.GetAttribute("interruptFrom"));
				Assert.Equal("2027-08-31", aKept.GetAttribute("interruptTo"));
				// The list reply reflects the new amount too.
				Assert.Equal(55m, _ListStos(aSession)[0].Amount.Value);
			}
		}

		[Fact]
		public void CancelledStandingOrderIsGone()
		{
			using (PaySession aSession = new PaySession(sBookings: Stos))
			{
				FinSto[] vStos = _ListStos(aSession);
				Assert.Equal(2, vStos.Length);
				// Cancelling the first listed order leaves only DA00008.
				Assert.Equal(FinServiceResult.Success, aSession.Send(new FinCancelStoBuilder(aSession.Contact).Build(vStos[0])));
				Assert.Equal("DA00008", Assert.Single(_ListStos(aSession)).OrderID);
			}
		}

		/// <summary>
		/// The setter throws ArgumentOutOfRangeException for both -1 and 100; no order is involved.
		/// </summary>
		[Theory]
		[InlineData(-1)]
		[InlineData(100)]
		public void InterruptionRefusesSkippedCountsOutOfRange(int nSkipped)
		{
			FinStoInterruption aInterruption = new FinStoInterruption();
			Assert.Throws<ArgumentOutOfRangeException>(() => aInterruption.PaymtSkippedNo = nSkipped);
		}
	}
}
