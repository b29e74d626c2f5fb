/*
 * Drives payments end to end through a PaySession, which is disposed when its using block ends.
 * The SEPA test asks the bank for account data and builds a pain document from the IBAN and BIC it
 * returns. It then sends the document and checks both balances and the booked purpose. The euro
 * theory hides a growing list of order types through the session argument, so CreateEuroPaymt has
 * to fall through to the next type. It checks which type was chosen, then sends the order and
 * checks the booking.
 */
using System;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Payments
{
	/// <summary>
	/// SEPA transfer (HKSPA for the account's IBAN and BIC, then HKCCS with a pain.001.001.02 document) and
	/// euro transfers abroad through FinEuroPaymtBuilder, which takes the first order type the bank offers:
	/// HKSTP (FinEuroSTPPaymtBuilder), HKAOM (FinInternationalRemittNonNotifyBuilder), HKAUB
	/// (FinInternationalRemittBuilder), HKESU (FinEUStandRemittBuilder).
	/// </summary>
	public class SepaEuroTests
	{
		[Fact]
		public void SepaTransferIsBookedOnThePayeesIban()
		{
			// Each test gets its own session, so the balances asserted below start from the
			// session's opening values.
			using (PaySession aSession = new PaySession())
			{
				// The account-info order is sent first so that its SepaAcctInfos hold the bank's
				// reply, which the next line reads.
				FinSepaAcctInfo aInfo = new FinSepaAcctInfoBuilder(aSession.Contact).Build(null, 0, null);
				Assert.Equal(FinServiceResult.Success, aSession.Service.SendOrder(aInfo));
				// Looks up the session's account by number, country code 280 and bank code in the
				// first reply entry; its IBAN and BIC become the debtor data of the document.
				FinAcct aAcct = aInfo.SepaAcctInfos[0].FindSepaAcctInfo(PaySession.AcctNo, null, "280", PaySession.BankCode);
				Assert.Equal(PaySession.Iban, aAcct.IBAN);

				SepaDocument aDoc = new SepaDocument("pain.001.001.02");
				aDoc.PaymentInitiation.GroupHeader.MessageId = "MSG-1";
				aDoc.PaymentInitiation.GroupHeader.CreationDateTime = DateTime.Now;
				aDoc.PaymentInitiation.GroupHeader.InitiatingPartyName = "Erika Mustermann";
				SepaCreditTransferPaymentInformation aPayment = new SepaCreditTransferPaymentInformation();
				aPayment.PaymentInformationId = "PMT-1";
				aPayment.DebtorName = "Erika Mustermann";
				aPayment.DebtorAccountIBAN = new SepaIBAN(aAcct.IBAN);
				aPayment.DebtorAgentBIC = new SepaBIC(aAcct.BIC);
				aDoc.PaymentInitiation.PaymentInformations.Add(aPayment);
				SepaCreditTransferTransactionInformation aTx = new SepaCreditTransferTransactionInformation();
				aTx.Amount = 12.34m;
				aTx.CreditorName = "Max Muster";
				aTx.CreditorAccountIBAN = new SepaIBAN(PaySession.PayeeIban);
				aTx.CreditorAgentBIC = new SepaBIC("STANDEFFXXX");
				aTx.RemittanceInformation = "Rechnung 17";
				aPayment.TransactionInformations.Add(aTx);

				// The builder ties the document to the account found above, and the order goes out
				// through the session's Send.
				FinOrder aOrder = new FinSepaSingRemittBuilder(aSession.Contact).Build(aAcct, aDoc);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aOrder));
				// 1000 - 12.34 = 987.66 on the payer and 200 + 12.34 = 212.34 on the payee, so the
				// transaction amount reached both accounts.
				Assert.Equal(987.66m, aSession.Balance(PaySession.AcctNo));
				Assert.Equal(212.34m, aSession.Balance(PaySession.PayeeAcctNo));
				Assert.Equal("Rechnung 17", aSession.Account(PaySession.PayeeAcctNo).SelectSingleNode("booking/@purpose").Value);
			}
		}

		[Theory]
		[InlineData("", "HKSTP")]
		[InlineData("HKSTP", "HKAOM")]
		[InlineData("HKSTP HKAOM", "HKAUB")]
		[InlineData("HKSTP HKAOM HKAUB", "HKESU")]
		public void EuroTransferAbroadIsBooked(string sHidden, string sOrderType)
		{
			// The hide option names the order types kept from the bank's offer; with "HKSTP HKAOM"
			// hidden, the first type left is HKAUB, as the third data row expects.
			using (PaySession aSession = new PaySession("hide='" + sHidden + "'"))
			{
				FinIntRemitt aRemitt = new FinIntRemitt(aSession.OrderAcct(), "BNPAFRPPXXX",
					new SwiftIBAN("FR", "2004101005", "0500013M02606"), "Jean Dupont", new SwiftAmt(100m, "EUR"), "Facture 42");
				FinOrder aOrder = aSession.Service.CreateEuroPaymt(aRemitt);
				Assert.Equal(sOrderType, aOrder.OrderType);
				Assert.Equal(FinServiceResult.Success, aSession.Send(aOrder));
				// 100 EUR leaves the payer: 1000 - 100 = 900.
				Assert.Equal(900m, aSession.Balance(PaySession.AcctNo));
				// Upper-casing lets the check pass whatever case the booked name is stored in.
				Assert.Equal("JEAN DUPONT", aSession.Account(PaySession.AcctNo).SelectSingleNode("booking/@name").Value.ToUpperInvariant());
			}
		}
	}
}
