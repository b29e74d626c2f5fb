using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

using Galvira.FinTS;
using Xunit;

namespace FinTS.Tests.Orders
{
	/// <summary>
	/// The stand-in bank stubs/FinTSBank as a test starts it: its own process on a free port of
	/// 127.0.0.1, with a data file written into a temp folder.
	/// </summary>
	sealed class OrdersBank : IDisposable
	{
		public const string BankCode = "12345678";
		public const string User = "user1";
		public const string Pin = "97531";
		public const string Giro = "1234567";
		public const string Savings = "7654321";
		public const string Depot = "5555555";

		/// <summary>One customer with a giro, a savings and a portfolio account; sCustomer adds to the customer element.</summary>
		public const string Data =
			"<bank code='12345678' name='Testbank' bic='TESTDEFFXXX'>" +
			"<provider num='1' name='Prepaid Mobil' product='Guthaben' arbitrary='N' amounts='15;30' account='9900001' bank='12345678'/>" +
			"<customer id='user1' pin='97531' name='Erika Muster' tanList='1' {0}>" +
			"<tan value='111111' list='1'/><tan value='222222' list='1'/><tan value='333333' list='2'/>" +
			"<medium class='M' name='Handy Erika' phone='+49 170 ***123'/>" +
			"<medium class='G' card='5109972001' atc='10' name='Generator'/>{1}</customer>" +
			"<account number='1234567' customer='user1' iban='DE02123456780001234567' currency='EUR' name='Girokonto' type='1' opening='1000.00'>" +
			"<deposit ref='FG1' amount='2000.00' from='2026-11-01' to='2027-02-01' rate='2.5' min='1000' max='50000' terms='T3M' termsName='Festgeld 3 Monate'/>" +
			"</account>" +
			"<account number='7654321' customer='user1' iban='DE02123456780007654321' currency='EUR' name='Tagesgeld' type='1' opening='50.00'/>" +
			"<account number='5555555' customer='user1' currency='EUR' name='Depot' type='30'>" +
			"<holding isin='DE0005140008' wkn='514000' name='Deutsche Bank AG' quantity='100' price='15.23'/>" +
			"<holding isin='DE0007164600' wkn='716460' name='SAP SE' quantity='12.5' price='180.40'/>" +
			"</account></bank>";

		Process m_aProcess;
		string m_sFolder;

		/// <summary>The data file the bank keeps its state in.</summary>
		public string DataFile;

		/// <summary>The comm address of the bank (HTTP).</summary>
		public string Address;

		/// <summary>
		/// Writes the data file (customer attributes and extra elements inserted into <see cref="Data"/>) and starts the bank.
		/// </summary>
		public OrdersBank(string sCustAttrs = "", string sCustElems = "")
		{
			m_sFolder = Path.Combine(Path.GetTempPath(), "orders-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_sFolder);
			DataFile = Path.Combine(m_sFolder, "bank.xml");
			File.WriteAllText(DataFile, String.Format(Data, sCustAttrs, sCustElems));

			ProcessStartInfo aInfo = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FinTSBank.exe") + "\" 0 \"" + DataFile + "\"");
			aInfo.UseShellExecute = false;
			aInfo.RedirectStandardOutput = true;
			m_aProcess = Process.Start(aInfo);
			string sLine = m_aProcess.StandardOutput.ReadLine();
			Address = "http://" + sLine.Substring(sLine.IndexOf("127.0.0.1:")).Split(' ')[0] + "/";
		}

		/// <summary>
		/// The bank's state as it stands in its data file.
		/// </summary>
		public XmlElement Customer
		{
			get
			{
				XmlDocument aDoc = new XmlDocument();
				aDoc.Load(DataFile);
				return (XmlElement)aDoc.SelectSingleNode("/bank/customer[@id='user1']");
			}
		}

		/// <summary>
		/// A synchronized PIN/TAN contact (FinTS 3.0) and a FinService logged on with it.
		/// </summary>
		public FinService LogOn()
		{
			FinContact aContact = new FinContact(Address, 300, null, BankCode, User);
			FinService aService = new FinService(aContact, null, null, null);
			Assert.True(aService.LogOn(Pin), aService.Docket);
			return aService;
		}

		/// <summary>
		/// The account of the UPD.
		/// </summary>
		public static FinAcct Acct(FinService aService, string sAcctNo)
		{
			aService.ChangeAcct(null, sAcctNo, "EUR");
			return aService.GetAcct();
		}

		public void Dispose()
		{
			if (!m_aProcess.HasExited)
				m_aProcess.Kill();
			m_aProcess.Dispose();
			Directory.Delete(m_sFolder, true);
		}
	}
}
