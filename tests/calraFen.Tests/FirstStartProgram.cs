using System;

namespace calraFen.Tests
{
	/// <summary>
	/// The program's first start in a process of its own (program folder = this folder, with the default categories
	/// beside the exe): data folder under the application data folder given as argument
	/// </summary>
	public static class FirstStartProgram
	{
		public static int Main(string[] args)
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", args[0]);
			AppData.LoadDataFolder();
			AppData.LoadSettings();
			AppData.LoadCategories();
			AppData.LoadObjects();
			AppData.LoadColumns();
			AppData.LoadRules();
			AppData.LoadData();
			AppData.SaveAll();
			AppData.SaveSettings();
			return 0;
		}
	}
}
