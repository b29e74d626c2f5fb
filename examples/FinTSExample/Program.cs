/*
 * Fetches balances and booked transactions over FinTS with PIN/TAN, synchronizing and logging on
 * with the same PIN. For each account it prints the current balance and then the statement lines
 * since the given date, or since 30 days ago. Exit code 2 means bad usage, 1 a failed
 * synchronization or logon (the service's docket is printed), and 0 success.
 */
using System;
using Galvira.FinTS;
using Galvira.Swift;

namespace FinTSExample
{
	/// <summary>
	/// Online banking with FinService over a PIN/TAN contact:
	/// <c>FinTSExample.exe address bankcode user pin [yyyymmdd]</c>.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] vsArgs)
		{
			if (vsArgs.Length < 4)
			{
				Console.Error.WriteLine("usage: FinTSExample address bankcode user pin [yyyymmdd]");
				return 2;
			}
			string sPin = vsArgs[3];
			SwiftDate tFrom = vsArgs.Length > 4 ? SwiftDate.Parse(vsArgs[4], SwiftDateFormat.Yyyymmdd) : new SwiftDate(DateTime.Today.AddDays(-30));

			FinContact aContact = new FinContact(vsArgs[0], 300, null, vsArgs[1], vsArgs[2]);
			using (FinService aService = new FinService(aContact, null, null, null))
			{
				// Short-circuit: LogOn is attempted only after Synchronize succeeded.
				if (!aService.Synchronize(sPin) || !aService.LogOn(sPin))
				{
					Console.Error.WriteLine(aService.Docket);
					return 1;
				}

				FinAcctBal aBalance = aService.GetBalance(true);
				foreach (FinAcctBalResp aResp in aBalance.Balances)
				{
					SwiftBalance aBal = aResp.CurrentBal;
					Console.WriteLine("{0} {1}: {2} {3} ({4})", aResp.Account.AcctNo, aResp.AcctName,
						SwiftAmt.Format(aBal.Value, ',', 2), aBal.Currency, aBal.Date.ToString(SwiftDateFormat.Yyyymmdd));

					// The account just printed is made current before its statement download.
					aService.ChangeAcct(null, aResp.Account.AcctNo, aResp.AcctCcy);
					FinAcctMvmtsSpecifiedPeriod aStatement = aService.DownloadStatement(tFrom);
					// When there is no statement or no booked transactions, aReader stays null and
					// the loop below does not run.
					SwiftStatementReader aReader = aStatement != null ? aStatement.BookedTrans : null;
					for (SwiftStatement aStmt = aReader != null ? aReader.Read() : null; aStmt != null; aStmt = aReader.Read())
					{
						foreach (SwiftStatementLine aLine in aStmt.Lines)
							Console.WriteLine("  {0} {1}{2,12} {3} {4}", aLine.EntryDate.ToString(SwiftDateFormat.Yyyymmdd),
								aLine.DebitCredit.EndsWith("D") ? "-" : "+", SwiftAmt.Format(aLine.Amount.Value, ',', 2),
								aLine.PayeePayerName1, String.Join(" ", aLine.PaymtPurpose));
					}
				}
				aService.LogOff();
			}
			return 0;
		}
	}
}
