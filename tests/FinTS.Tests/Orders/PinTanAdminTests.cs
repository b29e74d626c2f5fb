/*
 * Logs on through FinService to a bank started from OrdersBank data and checks the TAN media list,
 * a required PIN change, a prepaid top-up and a customer message against both the parsed replies
 * and the bank's data file. Each test starts its own bank and logon. The class joins the Trace
 * collection because the PIN test reads FinService.Trace.
 */
using System;
using System.Xml;

using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Orders
{
	/// <summary>
	/// TAN media list, the must-change-PIN codes with the PIN change, prepaid top-up and customer message
	/// through the builders and FinService against the stand-in bank; the PIN change also checks the docket
	/// and trace FinService keeps.
	/// </summary>
	[Collection("Trace")]
	public class PinTanAdminTests
	{
		[Fact]
		public void TanMediaListReadsMediaAndTanList()
		{
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinTanMediaList aOrder = new FinTanMediaListBuilder(aService.Contact).Build(FinTanMediaType.All);
				Assert.Equal(FinServiceResult.Success, aService.SendOrder(aOrder));

				// Three entries: the phone and generator from the customer's medium elements, in
				// data order, then the TAN list.
				Assert.Equal(3, aOrder.TanMedias.Length);
				FinTanMedia aPhone = aOrder.TanMedias[0];
				Assert.Equal("M", aPhone.TanMediaClass);
				Assert.Equal(FinTanMediaStatus.Active, aPhone.TanMediaStatus);
				Assert.Equal("Handy Erika", aPhone.TanMediaName);
				Assert.Equal("+49 170 ***123", aPhone.MobilePhoneNumberMasked);
				FinTanMedia aGenerator = aOrder.TanMedias[1];
				Assert.Equal("G", aGenerator.TanMediaClass);
				Assert.Equal("5109972001", aGenerator.CardNumber);
				Assert.Equal("Generator", aGenerator.TanMediaName);
				FinTanMedia aList = aOrder.TanMedias[2];
				Assert.Equal("L", aList.TanMediaClass);
				Assert.Equal("1", aList.TanListNumber);
				Assert.Equal("TAN-Liste", aList.TanMediaName);
				// List 1 holds two TANs in the bank data, 111111 and 222222; 333333 belongs to
				// list 2 and is not counted.
				Assert.Equal(2, aList.AvailableTANCount);
			}
		}

		[Theory]
		[InlineData("J", "3916")]
		[InlineData("9932", "9932")]
		public void MustChangePinReachesTheCallerAndChangePinSetsTheNewPin(string sMustChange, string sCode)
		{
			using (OrdersBank aBank = new OrdersBank("mustChangePin='" + sMustChange + "'"))
			{
				using (FinService aService = aBank.LogOn())
				{
					// The logon itself succeeds; the required change reaches the caller only
					// through the last message's result.
					Assert.Equal(FinMessageResult.MustChangePin, aService.LastMessage.EvaluateMessageResult());
					Assert.Contains("HKVVB;" + sCode + ";\"Die PIN muss geändert werden.\"", aService.Docket);

					Assert.Equal(FinServiceResult.Success, aService.SendOrder(new FinChangePinBuilder(aService.Contact).Build("86420")));
					// The HKPAE segment is traced, yet neither the new nor the old PIN text
					// appears in the trace.
					Assert.Contains("HKPAE:", aService.Trace);
					Assert.DoesNotContain("86420", aService.Trace);
					Assert.DoesNotContain(OrdersBank.Pin, aService.Trace);
					aService.LogOff();
				}
				XmlElement aCust = aBank.Customer;
				Assert.Equal("86420", aCust.GetAttribute("pin"));
				Assert.Equal("", aCust.GetAttribute("mustChangePin"));

				FinContact aContact = new FinContact(aBank.Address, 300, null, OrdersBank.BankCode, OrdersBank.User);
				using (FinService aService = new FinService(aContact, null, null, null))
				{
					Assert.True(aService.LogOn("86420"), aService.Docket);
					// A fresh logon with the new PIN now evaluates to Success rather than
					// MustChangePin.
					Assert.Equal(FinMessageResult.Success, aService.LastMessage.EvaluateMessageResult());
				}
			}
		}

		[Fact]
		public void PrepaidTopUpOffersTheProvidersAndBooksTheLoad()
		{
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinPrepaidLoadBuilder aBuilder = new FinPrepaidLoadBuilder(aService.Contact);
				// Fails unless exactly the single provider element of the bank data is offered.
				FinPrepaidProvider aProvider = Assert.Single(aBuilder.PrepaidProviders);
				Assert.Equal(1, aProvider.ProviderNum);
				Assert.Equal("Prepaid Mobil", aProvider.ProviderName);
				Assert.Equal("Guthaben", aProvider.ProductName);
				Assert.False(aProvider.ArbitraryAmountAllowed);
				// amounts='15;30' becomes the fixed amounts 15 and 30 and arbitrary='N' disallows
				// others, so the 30 EUR below is an allowed amount.
				Assert.Equal(new int[] { 15, 30 }, aProvider.FixedLoadAmounts);

				FinOrder aOrder = aBuilder.Build(OrdersBank.Acct(aService, OrdersBank.Giro), aProvider.ProviderNum, "01701234567",
					new SwiftAmt(30m, "EUR"));
				// The order first returns NeedTan; 222222, an unused TAN of list 1, completes it.
				Assert.Equal(FinServiceResult.NeedTan, aService.SendOrder(aOrder));
				Assert.Equal(FinServiceResult.Success, aService.SendTan("222222"));

				// Goes from the customer up to the bank and down to the giro account, which has no
				// bookings in the data, so the first booking is the load.
				XmlElement aBooking = (XmlElement)aBank.Customer.SelectSingleNode("../account[@number='1234567']/booking");
				Assert.Equal("-30.00", aBooking.GetAttribute("amount"));
				Assert.Equal("Prepaid Mobil", aBooking.GetAttribute("name"));
				Assert.Equal("9900001", aBooking.GetAttribute("account"));
				Assert.Equal("Prepaid-Aufladung 01701234567", aBooking.GetAttribute("purpose"));
			}
		}

		[Fact]
		public void CustomerMessageIsKeptByTheBank()
		{
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinOrder aOrder = new FinCustMsgBuilder(aService.Contact).Build(OrdersBank.Acct(aService, OrdersBank.Giro),
					"Bitte senden Sie mir neue Kontoauszüge.", "Kontoauszüge", "Kundenservice");
				Assert.Equal(FinServiceResult.Success, aService.SendOrder(aOrder));

				// The bank keeps the message under the customer, with the text as content and
				// account, subject and recipient as attributes.
				XmlElement aMsg = (XmlElement)aBank.Customer.SelectSingleNode("message");
				Assert.Equal("Bitte senden Sie mir neue Kontoauszüge.", aMsg.InnerText);
				Assert.Equal(OrdersBank.Giro, aMsg.GetAttribute("account"));
				Assert.Equal("Kontoauszüge", aMsg.GetAttribute("subject"));
				Assert.Equal("Kundenservice", aMsg.GetAttribute("recipient"));
			}
		}
	}
}
