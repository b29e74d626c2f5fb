/*
 * Runs the PIN change, TAN list activation, PIN block revocation and TAN generator sync of
 * FinOnlineBanking against a bank started from OrdersBank data, then reads the bank's data file to
 * see what it stored. Run synchronizes a new contact with its own FinOnlineBanking and a
 * one-answer Credentials, then hands the job a second FinOnlineBanking with the test's Credentials
 * and Docket. Credentials answers prompts strictly in queue order and records every heading, so
 * each test's answer pairs must match the order in which the prompts arrive.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Galvira.FinTS;
using Galvira.FinTS.Online;
using Xunit;

namespace FinTS.Tests.Orders
{
	/// <summary>
	/// The PIN/TAN administration of FinOnlineBanking against the stand-in bank, with a docket that
	/// keeps the text and a credential form that gives the answers a user would type.
	/// </summary>
	public class OnlineBankingAdminTests
	{
		/// <summary>Keeps docket and trace text.</summary>
		class Docket : IFinDocket
		{
			/// <summary>
			/// Each Append adds one line, the icon name, a space and the text, which the tests
			/// search with Contains.
			/// </summary>
			public StringBuilder Text = new StringBuilder();

			public void Append(FinDocketIcon nIcon, string sText) { Text.AppendLine(nIcon + " " + sText); }
			/// <summary>
			/// Trace output is dropped; only docket lines are kept.
			/// </summary>
			public void TraceAppend(string sText) { }
			public void TraceAppendLine(string sText) { }
		}

		/// <summary>Answers each prompt with the next input/secret pair, cancels when none is left.</summary>
		class Credentials : IFinCredentialForm
		{
			/// <summary>
			/// Pending answers as input/secret arrays, consumed one per prompt in constructor
			/// order.
			/// </summary>
			Queue<string[]> m_vAnswers = new Queue<string[]>();
			/// <summary>
			/// Records the heading of every prompt, including one answered with Cancel, so a test
			/// can compare the exact prompt sequence.
			/// </summary>
			public List<string> Headings = new List<string>();
			/// <summary>Gives the secret of an answer "?" when it is asked for (the TAN the bank has just issued).</summary>
			public Func<string> Issued;

			/// <summary>
			/// Arguments are read two at a time, so the count must be even; Credentials(null, Pin,
			/// "86420", "86420") yields two answers, the first with no input and the PIN as secret.
			/// </summary>
			public Credentials(params string[] vsPairs)
			{
				for (int i = 0; i < vsPairs.Length; i += 2)
					m_vAnswers.Enqueue(new string[] { vsPairs[i], vsPairs[i + 1] });
			}

			public DialogResult GetCredential(Form aOwner, FinContact aContact, FinCredential aCredential)
			{
				Headings.Add(aCredential.Heading);
				if (m_vAnswers.Count == 0)
					return DialogResult.Cancel;
				string[] vsAnswer = m_vAnswers.Dequeue();
				aCredential.InputValue = vsAnswer[0];
				// Issued is called only at the moment of the prompt, so it sees the TAN the bank
				// has just written, and it must be set whenever an answer uses "?".
				aCredential.SecretValue = vsAnswer[1] == "?" ? Issued() : vsAnswer[1];
				return DialogResult.OK;
			}

			public FinAuthenticateResult AuthenticateSecure(Form aOwner, FinContact aContact, string sHeading, string sPrompt)
			{
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			}

			public DialogResult ShowMessageBox(Form aOwner, MessageBoxIcon nIcon, string sMessage)
			{
				return DialogResult.OK;
			}
		}

		/// <summary>
		/// Synchronizes a new contact with FinOnlineBanking, then runs a job with the given answers.
		/// </summary>
		static FinOnlineBankingResult Run(OrdersBank aBank, Func<FinOnlineBanking, FinContact, FinOnlineBankingResult> aJob,
			Credentials aCredentials, Docket aDocket)
		{
			FinContact aContact = new FinContact(aBank.Address, 300, null, OrdersBank.BankCode, OrdersBank.User);
			Docket aSyncDocket = new Docket();
			// Synchronization uses its own docket and a single PIN answer, so the job's
			// Credentials and Docket only ever see the job's own prompts and messages.
			Assert.Equal(FinOnlineBankingResult.Success, new FinOnlineBanking(aSyncDocket, new Credentials(null, OrdersBank.Pin),
				null, null).SyncContact(aContact));
			// The job usually starts with a fresh PIN prompt, which is why most tests begin their
			// answers with (null, Pin).
			return aJob(new FinOnlineBanking(aDocket, aCredentials, null, null), aContact);
		}

		[Fact]
		public void ChangePinAsksTheNewPinTwiceAndTheBankTakesIt()
		{
			using (OrdersBank aBank = new OrdersBank())
			{
				// Current PIN for PIN-Eingabe, then "86420" as both input and secret for
				// PIN-Änderung, giving the new PIN twice.
				Credentials aCredentials = new Credentials(null, OrdersBank.Pin, "86420", "86420");
				Docket aDocket = new Docket();
				Assert.Equal(FinOnlineBankingResult.Success, Run(aBank, (b, c) => b.ChangePin(c), aCredentials, aDocket));

				Assert.Equal(new[] { "PIN-Eingabe", "PIN-Änderung" }, aCredentials.Headings);
				// Read from the bank's data file, so this shows the bank stored the PIN, not just
				// that the client reported success.
				Assert.Equal("86420", aBank.Customer.GetAttribute("pin"));
				Assert.Contains("PIN geändert.", aDocket.Text.ToString());
			}
		}

		[Fact]
		public void SyncAfterMustChangePinChangesThePinFirst()
		{
			using (OrdersBank aBank = new OrdersBank("mustChangePin='J'"))
			{
				FinContact aContact = new FinContact(aBank.Address, 300, null, OrdersBank.BankCode, OrdersBank.User);
				// Three answers: old PIN, new PIN twice, then the new PIN alone for the
				// PIN-Eingabe that follows the change.
				Credentials aCredentials = new Credentials(null, OrdersBank.Pin, "86420", "86420", null, "86420");
				FinOnlineBanking aBanking = new FinOnlineBanking(new Docket(), aCredentials, null, null);
				Assert.Equal(FinOnlineBankingResult.Success, aBanking.SyncContact(aContact));

				Assert.False(aBanking.MustChangePin);
				Assert.True(aContact.IsSynchronised);
				Assert.Equal(new[] { "PIN-Eingabe", "PIN-Änderung", "PIN-Eingabe" }, aCredentials.Headings);
				XmlElement aCust = aBank.Customer;
				Assert.Equal("86420", aCust.GetAttribute("pin"));
				// GetAttribute gives an empty string for a missing attribute, so this shows the
				// bank removed the flag.
				Assert.Equal("", aCust.GetAttribute("mustChangePin"));
			}
		}

		[Fact]
		public void TanListEnableSendsListNumberAndTan()
		{
			using (OrdersBank aBank = new OrdersBank())
			{
				// List "2" with "333333", which belongs to list 2 in the bank data, for the
				// activation; then "111111" of the current list 1 to authorize it.
				Credentials aCredentials = new Credentials(null, OrdersBank.Pin, "2", "333333", null, "111111");
				Assert.Equal(FinOnlineBankingResult.Success, Run(aBank, (b, c) => b.TanListEnable(c), aCredentials, new Docket()));

				Assert.Equal(new[] { "PIN-Eingabe", "TAN-Liste aktivieren", "TAN-Eingabe" }, aCredentials.Headings);
				XmlElement aCust = aBank.Customer;
				Assert.Equal("2", aCust.GetAttribute("tanList"));
				// The new list's TAN is marked used and the customer now points at list 2.
				Assert.Equal("J", ((XmlElement)aCust.SelectSingleNode("tan[@value='333333']")).GetAttribute("used"));
			}
		}

		[Fact]
		public void TanListEnableWithATwoStepProcedureSendsTheTanOfTheNewListInAFurtherStep()
		{
			using (OrdersBank aBank = new OrdersBank("tanProc='942'"))
			{
				// a TAN of the old list is refused, the TAN of the new list the bank asks for enables it
				foreach (string sNewTan in new[] { "222222", "333333" })
				{
					// The activation prompt gets list "2" and no TAN; the first SMS-TAN prompt
					// takes the bank-issued TAN via "?", the second the candidate TAN of the new
					// list.
					Credentials aCredentials = new Credentials(null, OrdersBank.Pin, "2", null, null, "?", null, sNewTan);
					// Picks the last tan element carrying a ref attribute.
					aCredentials.Issued = () => ((XmlElement)aBank.Customer.SelectSingleNode("tan[@ref][last()]")).GetAttribute("value");
					FinOnlineBankingResult nRes = Run(aBank, (b, c) => { c.TanProcedure = "smsTAN"; return b.TanListEnable(c); },
						aCredentials, new Docket());

					Assert.Equal(new[] { "PIN-Eingabe", "TAN-Liste aktivieren", "SMS-TAN (Stand-in)", "SMS-TAN (Stand-in)" }, aCredentials.Headings);
					// "222222" is from list 1 and fails, "333333" is from list 2 and succeeds; the
					// failing pass runs first, so the shared bank is still on list 1 when the
					// second pass starts.
					Assert.Equal(sNewTan == "333333" ? FinOnlineBankingResult.Success : FinOnlineBankingResult.Failed, nRes);
					Assert.Equal(sNewTan == "333333" ? "2" : "1", aBank.Customer.GetAttribute("tanList"));
				}
			}
		}

		[Fact]
		public void RevokePinBlockAsksForATan()
		{
			using (OrdersBank aBank = new OrdersBank("blocked='J' failed='3'"))
			{
				// PIN first, then "111111" of list 1 for TAN-Eingabe.
				Credentials aCredentials = new Credentials(null, OrdersBank.Pin, null, "111111");
				Assert.Equal(FinOnlineBankingResult.Success, Run(aBank, (b, c) => b.RevokePinBlock(c), aCredentials, new Docket()));

				Assert.Equal(new[] { "PIN-Eingabe", "TAN-Eingabe" }, aCredentials.Headings);
				XmlElement aCust = aBank.Customer;
				Assert.Equal("", aCust.GetAttribute("blocked"));
				Assert.Equal("J", ((XmlElement)aCust.SelectSingleNode("tan[@value='111111']")).GetAttribute("used"));
			}
		}

		[Fact]
		public void TanGeneratorSyncSendsCounterAndTan()
		{
			using (OrdersBank aBank = new OrdersBank())
			{
				// Here the generator prompt precedes the PIN prompt, so its pair, counter "57" and
				// TAN "804711", comes first.
				Credentials aCredentials = new Credentials("57", "804711", null, OrdersBank.Pin);
				Assert.Equal(FinOnlineBankingResult.Success, Run(aBank, (b, c) => b.TanGeneratorSync(c), aCredentials, new Docket()));

				Assert.Equal(new[] { "TAN-Generator synchronisieren", "PIN-Eingabe" }, aCredentials.Headings);
				// The G medium starts with atc='10'; afterwards it holds the sent counter 57.
				Assert.Equal("57", ((XmlElement)aBank.Customer.SelectSingleNode("medium[@class='G']")).GetAttribute("atc"));
			}
		}
	}
}
