using System;
using System.Xml;

using FinTS.Tests.Online;
using Galvira.FinTS;
using Xunit;

namespace FinTS.Tests.Orders
{
	/// <summary>
	/// Tests that read FinService.Trace: FinMonitor hands every dialog's trace to every FinService, so they
	/// run while no other test runs a dialog.
	/// </summary>
	[CollectionDefinition("Trace", DisableParallelization = true)]
	public class TraceCollection
	{
	}

	/// <summary>
	/// The stand-in bank (<see cref="BankFixture"/>) over the orders' data: one customer with a giro,
	/// a savings and a portfolio account.
	/// </summary>
	sealed class OrdersBank : IDisposable
	{
		/// <summary>
		/// These values must match the attributes in Data, because tests compare them with what the
		/// bank keeps.
		/// </summary>
		public const string BankCode = "12345678";
		public const string User = "user1";
		public const string Pin = "97531";
		public const string Giro = "1234567";
		public const string Savings = "7654321";
		public const string Depot = "5555555";

		/// <summary>One customer with a giro, a savings and a portfolio account; {0}: more attributes of the customer.</summary>
		public const string Data =
			"<bank code='12345678' name='Testbank' bic='TESTDEFFXXX'>" +
			"<provider num='1' name='Prepaid Mobil' product='Guthaben' arbitrary='N' amounts='15;30' account='9900001' bank='12345678'/>" +
			"<customer id='user1' pin='97531' name='Erika Muster' tanList='1' {0}>" +
			"<tan value='111111' list='1'/><tan value='222222' list='1'/><tan value='333333' list='2'/>" +
			"<medium class='M' name='Handy Erika' phone='+49 170 ***123'/>" +
			"<medium class='G' card='5109972001' atc='10' name='Generator'/></customer>" +
			"<account number='1234567' customer='user1' iban='DE02123456780001234567' currency='EUR' name='Girokonto' type='1' opening='1000.00'>" +
			"<deposit ref='FG1' amount='2000.00' from='2026-11-01' to='2027-02-01' rate='2.5' min='1000' max='50000' terms='T3M' termsName='Festgeld 3 Monate'/>" +
			"</account>" +
			"<account number='7654321' customer='user1' iban='DE02123456780007654321' currency='EUR' name='Tagesgeld' type='1' opening='50.00'/>" +
			"<account number='5555555' customer='user1' currency='EUR' name='Depot' type='30'>" +
			"<holding isin='DE0005140008' wkn='514000' name='Deutsche Bank AG' quantity='100' price='15.23'/>" +
			"<holding isin='DE0007164600' wkn='716460' name='SAP SE' quantity='12.5' price='180.40'/>" +
			"</account></bank>";

		BankFixture m_aFixture;

		/// <summary>The comm address of the bank (HTTP).</summary>
		public string Address { get { return m_aFixture.Address; } }

		/// <summary>
		/// Starts the bank over <see cref="Data"/> with more attributes of the customer.
		/// </summary>
		public OrdersBank(string sCustAttrs = "")
		{
			// Data goes through String.Format, so any brace in it besides {0} must be doubled.
			// sCustAttrs lands inside the customer start tag and must be well-formed attributes.
			m_aFixture = new BankFixture(String.Format(Data, sCustAttrs));
		}

		/// <summary>
		/// The bank's state as it stands in its data file.
		/// </summary>
		public XmlElement Customer
		{
			get
			{
				// The data file is read again on every call, so tests fetch Customer anew after
				// each order instead of keeping the element.
				return (XmlElement)m_aFixture.Load().SelectSingleNode("/bank/customer[@id='user1']");
			}
		}

		/// <summary>
		/// A synchronized PIN/TAN contact (FinTS 3.0) and a FinService logged on with it.
		/// </summary>
		public FinService LogOn()
		{
			FinContact aContact = new FinContact(Address, 300, null, BankCode, User);
			FinService aService = new FinService(aContact, null, null, null);
			// The docket is the failure message, so a refused logon shows the bank's answer.
			Assert.True(aService.LogOn(Pin), aService.Docket);
			return aService;
		}

		/// <summary>
		/// The account of the UPD.
		/// </summary>
		public static FinAcct Acct(FinService aService, string sAcctNo)
		{
			// The account is selected first; GetAcct then returns it.
			aService.ChangeAcct(null, sAcctNo, "EUR");
			return aService.GetAcct();
		}

		public void Dispose()
		{
			m_aFixture.Dispose();
		}
	}
}
