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
		/// Opens <see cref="FinAdminMainForm"/> on the contact folder (created if missing; the default one if none is
		/// named) and the banks file named by the argument or the setting <c>BanksFile</c>.
		/// </summary>
		[STAThread]
		private static void Main(string[] vsArgs)
		{
			Application.EnableVisualStyles();

			if (vsArgs.Length > 0)
				Directory.CreateDirectory(vsArgs[0]);
			IFinContactFolder aContactFolder = vsArgs.Length > 0 ?
				new FinContactFolder(vsArgs[0], null) : FinContactFolder.Default;
			string sBanksFile = vsArgs.Length > 1 ? Path.GetFullPath(vsArgs[1]) :
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["BanksFile"]);
			FinBanksFile aBanksFile = new FinBanksFile();
			aBanksFile.Load(sBanksFile);

			Application.Run(new FinAdminMainForm(new FinAdmin(aContactFolder, aBanksFile)));
		}
	}
}
