using System;
using System.Globalization;
using System.Xml;
using FinTS.Tests.Online;
using Galvira.FinTS;
using Xunit;

namespace FinTS.Tests.Payments
{
	/// <summary>
	/// A customer logged on at the stand-in bank through FinService: user1 (PIN 12345, account 1234567,
	/// 1000.00 EUR and a limit of 500) pays to user2's account 7654321 (200.00 EUR) at the same bank.
	/// The TANs are read from the bank's data file, as the customer would read them from the SMS.
	/// </summary>
	internal sealed class PaySession : IDisposable
	{
		public const string BankCode = "12345678";
		public const string AcctNo = "1234567";
		public const string Iban = "DE09123456780001234567";
		public const string PayeeAcctNo = "7654321";
		public const string PayeeIban = "DE25123456780007654321";

		private const string Data =
			"<bank code='12345678' name='Stand-in Bank' bic='STANDEFFXXX' {0}>" +
			"<customer id='user1' pin='12345' name='Erika Mustermann' tanProc='{1}' tanList='1'>" +
			"<tan value='111111' list='1'/><tan value='222222' list='1'/></customer>" +
			"<customer id='user2' pin='54321' name='Max Muster'/>" +
			"<account number='1234567' customer='user1' iban='DE09123456780001234567' bic='STANDEFFXXX' currency='EUR'" +
			" name='Girokonto' holder='Erika Mustermann' opening='1000.00' limit='500'>{2}</account>" +
			"<account number='7654321' customer='user2' iban='DE25123456780007654321' currency='EUR' name='Girokonto'" +
			" holder='Max Muster' opening='200.00'/></bank>";

		/// <summary>
		/// Starts the bank and logs user1 on. sBankAttrs: further bank attributes (hide="..."); sTanProc: the
		/// customer's two-step procedure at the bank (942 process 2, 941 process 1, "" one-step TAN list);
		/// sBookings: booking elements of account 1234567.
		/// </summary>
		public PaySession(string sBankAttrs = "", string sTanProc = "942", string sBookings = "")
		{
			// The quote swap runs after Format, so every apostrophe in sBankAttrs or sBookings
			// becomes a double quote too; values must not contain one as text.
			Bank = new BankFixture(String.Format(Data, sBankAttrs, sTanProc, sBookings).Replace('\'', '"'));
			// 942 maps to smsTAN, 941 to iTAN, anything else to no procedure (one-step TAN list).
			string sTanProcedure = sTanProc == "942" ? "smsTAN" : sTanProc == "941" ? "iTAN" : null;
			Contact = new FinContact(Bank.Address, 300, sTanProcedure, BankCode, "user1");
			Service = new FinService(Contact, null, AcctNo, "EUR");
			// Synchronize comes before LogOn; LogOn is not tried if the sync fails.
			if (!Service.Synchronize("12345") || !Service.LogOn("12345"))
			{
				// The docket is read before Dispose. A throwing constructor is never disposed by
				// using, so the bank is stopped here before the assert throws.
				string sDocket = Service.Docket;
				Dispose();
				Assert.True(false, sDocket);
			}
		}

		public BankFixture Bank { get; private set; }
		public FinContact Contact { get; private set; }
		public FinService Service { get; private set; }

		/// <summary>
		/// Sends an order and, when the bank asks for one, the TAN it issued (or the next TAN of the list).
		/// </summary>
		public FinServiceResult Send(FinOrder aOrder)
		{
			FinServiceResult nResult = Service.SendOrder(aOrder);
			// Only one TAN round is handled; a second NeedTan is returned as is.
			if (nResult == FinServiceResult.NeedTan)
				nResult = Service.SendTan(IssuedTan());
			return nResult;
		}

		/// <summary>
		/// The TAN the bank issued last, or an unused TAN of the customer's list.
		/// </summary>
		public string IssuedTan()
		{
			XmlNodeList vTans = Bank.Load().SelectNodes("/bank/customer[@id='user1']/tan[@ref]");
			if (vTans.Count > 0)
				return ((XmlElement)vTans[vTans.Count - 1]).GetAttribute("value");
			// Without an issued TAN, the first unused list TAN is used; if none is left the cast
			// yields null and GetAttribute throws.
			return ((XmlElement)Bank.Load().SelectSingleNode("/bank/customer[@id='user1']/tan[not(@used)]")).GetAttribute("value");
		}

		/// <summary>
		/// An account as the bank keeps it.
		/// </summary>
		public XmlElement Account(string sAcctNo)
		{
			// sAcctNo goes into the XPath unescaped, so it must not contain an apostrophe.
			return (XmlElement)Bank.Load().SelectSingleNode("/bank/account[@number='" + sAcctNo + "']");
		}

		/// <summary>
		/// The booked balance of an account: opening balance and all bookings.
		/// </summary>
		public decimal Balance(string sAcctNo)
		{
			XmlElement aAcct = Account(sAcctNo);
			// The data file uses '.' as decimal point, hence the invariant culture. Pending
			// bookings are not counted.
			decimal nBalance = Decimal.Parse(aAcct.GetAttribute("opening"), CultureInfo.InvariantCulture);
			foreach (XmlElement aBooking in aAcct.SelectNodes("booking[not(@pending)]"))
				nBalance += Decimal.Parse(aBooking.GetAttribute("amount"), CultureInfo.InvariantCulture);
			return nBalance;
		}

		/// <summary>
		/// user1's account as the UPD names it (number, bank code, currency, holder).
		/// </summary>
		public FinAcct OrderAcct()
		{
			return Service.GetAcct();
		}

		public void Dispose()
		{
			// The service is disposed before the bank it talks to.
			Service.Dispose();
			Bank.Dispose();
		}
	}
}
