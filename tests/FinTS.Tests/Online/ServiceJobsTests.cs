/*
 * Runs FinService against a fresh bank process per test, started by BankFixture over the Data
 * template, and checks what a caller sees: stored bank and user parameters, balances and
 * statements computed from the bookings, and how a wrong PIN or a dialog abort is reported. Each
 * test that goes online logs on as user1 with PIN 12345, and the nested using blocks dispose the
 * service before the fixture kills the bank. The Collection attribute keeps these tests from
 * running in parallel with others of that collection.
 */
using System;
using System.IO;
using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Online
{
	/// <summary>
	/// The first online jobs as a caller runs them: a PIN/TAN contact (FinTS 3.0) and FinService against
	/// the stand-in bank, whose answers are computed from the data file the test writes.
	/// </summary>
	[Collection("Trace")]
	public class ServiceJobsTests
	{
		/// <summary>
		/// A String.Format template: {0} becomes the scroll attribute and {1} is inserted raw into
		/// the customer element as extra attributes. Quotes are single so the text needs no
		/// escaping. Girokonto's balance is 100.00 - 12.50 + 1500.00 - 700.00 = 887.50; Tagesgeld
		/// has no bookings and stays at 50.00.
		/// </summary>
		private const string Data =
			"<bank code='12345678' name='Testbank' bic='TESTDEFFXXX' scroll='{0}'>" +
			"<customer id='user1' pin='12345' name='Erika Muster' {1}/>" +
			"<account number='1234567' customer='user1' iban='DE02123456780001234567' currency='EUR' name='Girokonto' type='1' opening='100.00'>" +
			"<booking date='2026-11-02' amount='-12.50' name='Baeckerei Korn' account='9876543' bank='10020030' purpose='Brot' primaNota='4711' code='005' text='Lastschrift'/>" +
			"<booking date='2026-11-20' amount='1500.00' name='Arbeitgeber GmbH' account='1112223' bank='10020030' purpose='Gehalt November' primaNota='4712' code='051' text='Gutschrift'/>" +
			"<booking date='2026-12-01' amount='-700.00' name='Vermieter' account='5554443' bank='10020030' purpose='Miete Dezember' primaNota='4713' code='020' text='Dauerauftrag'/>" +
			"</account>" +
			"<account number='7654321' customer='user1' iban='DE02123456780007654321' currency='EUR' name='Tagesgeld' type='1' opening='50.00'/>" +
			"</bank>";

		/// <summary>
		/// The default scroll of 100000 is the row that expects a statement in one answer; an empty
		/// sCustAttrs leaves the customer element unchanged.
		/// </summary>
		private static BankFixture _Bank(int nScroll = 100000, string sCustAttrs = "")
		{
			return new BankFixture(String.Format(Data, nScroll, sCustAttrs));
		}

		private static FinContact _Contact(BankFixture aBank)
		{
			// The 300 passed here comes back as FinTSVersion in the folder test.
			return new FinContact(aBank.Address, 300, null, "12345678", "user1");
		}

		[Fact]
		public void ContactIsSavedAndLoadedInAFolder()
		{
			// A GUID makes the folder unique, so parallel or leftover runs cannot collide.
			string sFolder = Path.Combine(Path.GetTempPath(), "contacts-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(sFolder);
			try
			{
				// Nothing is sent, so the unreachable address only has to round-trip through the
				// folder.
				FinContact aContact = new FinContact("http://127.0.0.1:1/", 300, null, "12345678", "user1");
				aContact.ContactName = "Testbank";
				new FinContactFolder(sFolder, null).Add(aContact);

				// A second FinContactFolder on the same path does the lookup, by the ContactName
				// set above.
				FinContact aLoaded = new FinContactFolder(sFolder, null).FindContact("Testbank");
				Assert.NotNull(aLoaded);
				Assert.Equal("12345678", aLoaded.BankCode);
				Assert.Equal("user1", aLoaded.UserID);
				Assert.Equal("http://127.0.0.1:1/", aLoaded.CommAddress);
				Assert.Equal(300, aLoaded.FinTSVersion);
			}
			finally
			{
				// Runs even when an assertion fails, so no folder is left behind.
				Directory.Delete(sFolder, true);
			}
		}

		[Fact]
		public void SyncStoresBankParametersAccountsAndSystemID()
		{
			using (BankFixture aBank = _Bank())
			using (FinService aService = new FinService(_Contact(aBank), null, null, null))
			{
				Assert.True(aService.Synchronize("12345"));
				FinContact aContact = aService.Contact;
				Assert.True(aContact.IsSynchronised);
				Assert.Equal("Testbank", aContact.BPD.BankName);
				Assert.Equal(2, aContact.UPD.Count);
				Assert.NotNull(aContact.UPD.FindAccount("7654321"));
				// The system ID the service received must occur in the customer element's content
				// of the bank's data file.
				Assert.Contains(aContact.CustSysID, aBank.Load().SelectSingleNode("/bank/customer").InnerXml);
			}
		}

		[Fact]
		public void BalanceOfOneAndOfAllAccountsIsComputedFromBookings()
		{
			using (BankFixture aBank = _Bank())
			using (FinService aService = new FinService(_Contact(aBank), null, "7654321", "EUR"))
			{
				Assert.True(aService.LogOn("12345"));
				FinAcctBalResp[] vOne = aService.GetBalance(false).Balances;
				Assert.Single(vOne);
				// Only the account given to FinService, Tagesgeld, is reported: 50.00 opening, no
				// bookings.
				Assert.Equal(50.00m, vOne[0].CurrentBal.Value);

				FinAcctBalResp[] vAll = aService.GetBalance(true).Balances;
				Assert.Equal(2, vAll.Length);
				FinAcctBalResp aGiro = Array.Find(vAll, r => r.Account.AcctNo == "1234567");
				// 100.00 opening - 12.50 + 1500.00 - 700.00 = 887.50.
				Assert.Equal(887.50m, aGiro.CurrentBal.Value);
				Assert.Equal("EUR", aGiro.CurrentBal.Currency);
				aService.LogOff();
			}
		}

		[Theory]
		[InlineData(100000)]	// one answer
		[InlineData(200)]		// split over several answers with 3040 and a scroll reference
		public void StatementListsTheBookingsOfThePeriod(int nScroll)
		{
			using (BankFixture aBank = _Bank(nScroll))
			using (FinService aService = new FinService(_Contact(aBank), null, "1234567", "EUR"))
			{
				Assert.True(aService.LogOn("12345"));
				// From 2026-11-15 the booking of 2026-11-02 is left out, leaving the salary and
				// the rent in date order.
				FinAcctMvmtsSpecifiedPeriod aStatement = aService.DownloadStatement(new SwiftDate(new DateTime(2026, 11, 15)));
				Assert.NotNull(aStatement);

				System.Collections.Generic.List<SwiftStatementLine> vLines = new System.Collections.Generic.List<SwiftStatementLine>();
				SwiftStatementReader aReader = aStatement.BookedTrans;
				// Read returns null after the last statement; the lines of every statement are
				// collected, however the answer was split.
				for (SwiftStatement aStmt = aReader.Read(); aStmt != null; aStmt = aReader.Read())
					vLines.AddRange(aStmt.Lines);

				Assert.Equal(2, vLines.Count);
				Assert.Equal("Arbeitgeber GmbH", vLines[0].PayeePayerName1);
				Assert.Equal(1500.00m, vLines[0].Amount.Value);
				Assert.Equal("Miete Dezember", String.Join(" ", vLines[1].PaymtPurpose));
				Assert.Equal("5554443", vLines[1].PayeePayerAcctNo);
				Assert.EndsWith("D", vLines[1].DebitCredit);
				// With scroll 200 the answer is split and the trace shows 3040; with 100000 it
				// must not.
				Assert.Equal(nScroll < 1000, aService.Trace.Contains("3040"));
				aService.LogOff();
			}
		}

		[Fact]
		public void WrongPinIsReportedAsSuch()
		{
			using (BankFixture aBank = _Bank())
			using (FinService aService = new FinService(_Contact(aBank), null, null, null))
			{
				// The refused PIN shows as 9942 in the docket and leaves the service offline.
				Assert.False(aService.Synchronize("99999"));
				Assert.Contains("9942", aService.Docket);
				Assert.False(aService.Online);

				// The same service can still synchronise, and a refused LogOn does not block the
				// next one with the right PIN.
				Assert.True(aService.Synchronize("12345"));
				Assert.False(aService.LogOn("99999"));
				Assert.True(aService.LogOn("12345"));
				aService.LogOff();
			}
		}

		[Fact]
		public void DialogAbortEndsTheDialog()
		{
			// abortOn goes into the customer element and makes the bank abort when HKKAZ arrives,
			// which the statement download sends.
			using (BankFixture aBank = _Bank(100000, "abortOn='HKKAZ'"))
			using (FinService aService = new FinService(_Contact(aBank), null, "1234567", "EUR"))
			{
				Assert.True(aService.LogOn("12345"));
				Assert.Null(aService.DownloadStatement(SwiftDate.NullDate));
				Assert.Contains("9800", aService.Docket);
				// No LogOff follows, as the abort has already ended the dialog.
				Assert.False(aService.Online);
			}
		}
	}
}
