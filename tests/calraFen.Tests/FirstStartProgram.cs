using System;
using System.IO;

namespace calraFen.Tests
{
	/// <summary>
	/// The program's first start in a process of its own (program folder = this folder, with the default categories
	/// beside the exe): data folder under the application data folder given as first argument; the second, if not
	/// empty: an old-format account file to import (objects and categories from its folder) and save
	/// </summary>
	public static class FirstStartProgram
	{
		public static int Main(string[] args)
		{
			// Set before any load, so the data folder is found under the first argument.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", args[0]);
			AppData.LoadDataFolder();
			AppData.LoadSettings();
			AppData.LoadCategories();
			AppData.LoadObjects();
			AppData.LoadColumns();
			AppData.LoadRules();
			AppData.LoadData();
			// An empty second argument skips the import.
			if (args[1].Length > 0)
			{
				// The status handler answers with the import file's folder, where objects and
				// categories are read.
				AppData.AddStatusChanged((sender, e) => e.Message = Path.GetDirectoryName(args[1]));
				AppData.SaveAccount(AppData.Database.GetAccountsTable().FindByID(AppData.ImportFile(args[1])), false);
			}
			AppData.SaveAll();
			AppData.SaveSettings();
			return 0;
		}
	}
}
