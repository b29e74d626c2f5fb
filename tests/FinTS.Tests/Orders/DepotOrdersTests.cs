/*
 * Sends portfolio, fund list, fixed-term deposit and reclassification orders through their
 * builders and a FinService logged on to an OrdersBank, then checks the parsed answers or, for the
 * reclassification, the bookings the bank wrote into its data. Each test creates its own
 * OrdersBank and service, builds the order from the service's Contact and an account from
 * OrdersBank.Acct, and requires SendOrder to report Success before reading the order.
 */
using System;
using System.Xml;

using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Orders
{
	/// <summary>
	/// Portfolio, fund list, fixed-term deposits and reclassification through their builders and
	/// FinService against the stand-in bank.
	/// </summary>
	public class DepotOrdersTests
	{
		/// <summary>
		/// Shared by the portfolio and fund list tests, as both answers must carry the same two
		/// positions: 100 × 15.23 = 1523, plus 2255, gives the total 3778.
		/// </summary>
		static void AssertHoldings(SwiftStatementOfHoldings aList)
		{
			Assert.Equal(OrdersBank.BankCode, aList.BankCode);
			Assert.Equal(OrdersBank.Depot, aList.AcctNo);
			Assert.Equal(2, aList.Positions.Length);
			Assert.Equal("DE0005140008", aList.Positions[0].ISIN);
			Assert.Equal("Deutsche Bank AG", aList.Positions[0].Name);
			Assert.Equal(100m, aList.Positions[0].Quantity);
			Assert.Equal(15.23m, aList.Positions[0].Price.Value);
			Assert.Equal(1523m, aList.Positions[0].Value.Value);
			Assert.Equal("DE0007164600", aList.Positions[1].ISIN);
			Assert.Equal(12.5m, aList.Positions[1].Quantity);
			Assert.Equal(2255m, aList.Positions[1].Value.Value);
			Assert.Equal(3778m, aList.TotalValue.Value);
			Assert.Equal("EUR", aList.TotalValue.Currency);
		}

		[Fact]
		public void PortfolioListReadsTheHoldingsAsMT535()
		{
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinPortfList aOrder = new FinPortfListBuilder(aService.Contact).Build(
					OrdersBank.Acct(aService, OrdersBank.Depot), null, FinExchRateQuality.Unknown, 0, null);
				Assert.Equal(FinServiceResult.Success, aService.SendOrder(aOrder));

				// The holdings arrive as a SWIFT MT 535 statement.
				Assert.Equal(535, aOrder.SwiftMessageType);
				AssertHoldings(aOrder.PortfSecuritiesList);
			}
		}

		[Fact]
		public void DekaFundListReadsTheHoldingsAsMT535()
		{
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinDekaFondsList aOrder = new FinDekaFondsListBuilder(aService.Contact).Build(
					OrdersBank.Acct(aService, OrdersBank.Depot), 0, null);
				Assert.Equal(FinServiceResult.Success, aService.SendOrder(aOrder));

				// Only the SWIFT form is filled; the other list stays null.
				Assert.Null(aOrder.DekaFondsList);
				AssertHoldings(aOrder.DekaFondsSwift);
			}
		}

		[Fact]
		public void FixedtermDepositInventoryReadsDepositAndTerms()
		{
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinFixedtermDepositInventory aOrder = new FinFixedtermDepositInventoryBuilder(aService.Contact).Build(
					OrdersBank.Acct(aService, OrdersBank.Giro), null, true, 0, null);
				Assert.Equal(FinServiceResult.Success, aService.SendOrder(aOrder));

				// Assert.Single fails unless exactly one deposit came back, and returns it.
				FinFixedtermDepositInventoryResp aDeposit = Assert.Single(aOrder.FixedtermDeposits);
				Assert.Equal(OrdersBank.Giro, aDeposit.DepositAcct.AcctNo);
				Assert.Equal("FG1", aDeposit.ContractRef);
				Assert.Equal(2000m, aDeposit.DepositAmt.Value);
				Assert.Equal("EUR", aDeposit.DepositAmt.Currency);
				Assert.Equal(OrdersBank.Giro, aDeposit.ToBeDebitedAcct.AcctNo);
				Assert.True(aDeposit.OwnAcct);
				FinFixedtermDepositTerms aTerms = aDeposit.Terms;
				// Dates are compared as yyyymmdd text; the deposit runs three months, 2026-11-01
				// to 2027-02-01.
				Assert.Equal("20261101", aTerms.DepositDate.ToString(SwiftDateFormat.Yyyymmdd));
				Assert.Equal("20270201", aTerms.ExpireDate.ToString(SwiftDateFormat.Yyyymmdd));
				Assert.Equal(2.5m, aTerms.IntRate);
				Assert.Equal("1", aTerms.IntMethod);
				// The deposit of 2000 lies within these limits of 1000 to 50000.
				Assert.Equal(1000m, aTerms.MinDeposit.Value);
				Assert.Equal(50000m, aTerms.MaxDeposit.Value);
				Assert.Equal("T3M", aTerms.TermsID);
				Assert.Equal("Festgeld 3 Monate", aTerms.TermsName);
			}
		}

		[Fact]
		public void ReclassificationBooksBetweenOwnAccounts()
		{
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinRemitt aRemitt = new FinRemitt();
				aRemitt.OrderingCustAcct = OrdersBank.Acct(aService, OrdersBank.Giro);
				aRemitt.PayeePayerAcct = new FinAcct(OrdersBank.Savings, "280", OrdersBank.BankCode);
				aRemitt.PayeePayerName1 = "ERIKA MUSTER";
				aRemitt.Amount = new SwiftAmt(250.75m, "EUR");
				aRemitt.TextKey = "51";
				aRemitt.PaymtPurpose = new string[] { "SPARRATE DEZEMBER" };
				FinOrder aOrder = new FinReclassificationBuilder(aService.Contact).Build(aRemitt);
				Assert.Equal(FinServiceResult.Success, aService.SendOrder(aOrder));

				// The customer's parent is the bank element, whose accounts hold the bookings this
				// order wrote.
				XmlElement aBank0 = (XmlElement)aBank.Customer.ParentNode;
				// SelectSingleNode takes the first booking under the account, so this expects the
				// reclassification's booking to be the first one there.
				XmlElement aDebit = (XmlElement)aBank0.SelectSingleNode("account[@number='1234567']/booking");
				// Debit on the giro account as a negative amount, naming the savings account as
				// counter-party; the credit below mirrors it with a positive amount.
				Assert.Equal("-250.75", aDebit.GetAttribute("amount"));
				Assert.Equal("ERIKA MUSTER", aDebit.GetAttribute("name"));
				Assert.Equal(OrdersBank.Savings, aDebit.GetAttribute("account"));
				Assert.Equal("SPARRATE DEZEMBER", aDebit.GetAttribute("purpose"));
				XmlElement aCredit = (XmlElement)aBank0.SelectSingleNode("account[@number='7654321']/booking");
				Assert.Equal("250.75", aCredit.GetAttribute("amount"));
				Assert.Equal(OrdersBank.Giro, aCredit.GetAttribute("account"));
			}
		}
	}
}
