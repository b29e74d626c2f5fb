using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Galvira.FinTS.Banks;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Start of the HBCI/FinTS admin tool: <c>FinAdmin.exe [contact folder] [banks file]</c>.
	/// </summary>
	internal static class FinAdminProgram
	{
		/// <summary>
		/// Opens <see cref="FinAdminMainForm"/> on the contact folder (the default one if none is
		/// named) and the banks file named by the argument or the setting <c>BanksFile</c>.
		/// </summary>
		[STAThread]
		private static void Main(string[] vsArgs)
		{
			Application.EnableVisualStyles();

			IFinContactFolder aContactFolder = vsArgs.Length > 0 ?
				new FinContactFolder(vsArgs[0], null) : FinContactFolder.Default;
			string sBanksFile = vsArgs.Length > 1 ? vsArgs[1] : ConfigurationManager.AppSettings["BanksFile"];
			FinBanksFile aBanksFile = new FinBanksFile();
			aBanksFile.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sBanksFile));

			Application.Run(new FinAdminMainForm(new FinAdmin(aContactFolder, aBanksFile)));
		}
	}
}
