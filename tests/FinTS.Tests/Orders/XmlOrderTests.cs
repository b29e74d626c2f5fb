/*
 * Loads the XML order syntax from FinXmlOrderSyntax.xml, builds a balance query from an XML
 * element with FinXmlOrderBuilder, sends it through a logged-on FinService and reads the reply
 * back as XML.
 */
using System;
using System.IO;
using System.Xml;

using Galvira.FinTS;
using Xunit;

namespace FinTS.Tests.Orders
{
	/// <summary>
	/// An XML order through the syntax file that ships with Galvira.FinTS, against the stand-in bank.
	/// </summary>
	public class XmlOrderTests
	{
		[Fact]
		public void BalanceAsXmlOrderAnswersInXml()
		{
			FinTransmogrifierRepository aRepository = new FinTransmogrifierRepository();
			// The path is the application base directory, so the syntax file must sit beside the
			// test binaries.
			aRepository.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FinXmlOrderSyntax.xml"));
			using (OrdersBank aBank = new OrdersBank())
			using (FinService aService = aBank.LogOn())
			{
				FinXmlOrderBuilder aBuilder = new FinXmlOrderBuilder(aService.Contact, aRepository);
				Assert.True(aBuilder.OrderSupported("Balance"));
				Assert.False(aBuilder.TanRequired("Balance"));
				XmlDocument aDoc = new XmlDocument();
				aDoc.LoadXml("<Balance><Account><AcctNo>1234567</AcctNo><CountryCode>280</CountryCode><BankCode>12345678</BankCode>" +
					"</Account><AllAccounts>false</AllAccounts></Balance>");
				FinXmlOrder aOrder = aBuilder.Build(aDoc.DocumentElement);
				// The Balance element is mapped to the HKSAL segment.
				Assert.Equal("HKSAL", aOrder.OrderType);
				Assert.Equal(FinServiceResult.Success, aService.SendOrder(aOrder));

				XmlElement aResp = aOrder.ResponseXml.DocumentElement;
				Assert.Equal("0020", aResp.SelectSingleNode("RequestRespState/RespCode").InnerText);
				XmlNode aBal = aResp.SelectSingleNode("Balance_v6_Resp");
				Assert.Equal("1234567", aBal.SelectSingleNode("Account/AcctNo").InnerText);
				Assert.Equal("280", aBal.SelectSingleNode("Account/CountryCode").InnerText);
				Assert.Equal("12345678", aBal.SelectSingleNode("Account/BankCode").InnerText);
				Assert.Equal("Girokonto", aBal.SelectSingleNode("ProductName").InnerText);
				Assert.Equal("EUR", aBal.SelectSingleNode("Currency").InnerText);
				Assert.Equal("C", aBal.SelectSingleNode("BookedBalance/CreditDebit").InnerText);
				// The giro account opens at 1000.00 with no bookings, and the value comes back as
				// "1000".
				Assert.Equal("1000", aBal.SelectSingleNode("BookedBalance/Value").InnerText);
				// The booked balance carries today's date in yyMMdd form.
				Assert.Equal(DateTime.Today.ToString("yyMMdd"), aBal.SelectSingleNode("BookedBalance/Date").InnerText);
				// The account has no limit in the data, and the available amount equals the booked
				// 1000.
				Assert.Equal("1000", aBal.SelectSingleNode("AvailableAmount/Value").InnerText);
			}
		}
	}
}
