// Stand-in smart cards for pcscd's vsmartcard vpcd reader driver: starts the card named on the
// command line, keeping its state in the given file, or a card changer reading the card to insert
// from a slot file at each power-up.
//   mono cards.exe zka|ddv|vrn <state file> [port]
//   mono cards.exe changer <slot file> [port]      (slot file: "<kind> <state file>")
//   mono cards.exe zka|ddv|vrn <state file> init   (personalise: write the new card's state file, then exit)
// port: 35963 = reader "Virtual PCD 00 00" (default), 35964 = "Virtual PCD 00 01"
using System;

namespace Stubs.Cards
{
	public static class Program
	{
		public static int Main(string[] vsArgs)
		{
			if (vsArgs.Length < 2)
			{
				Console.Error.WriteLine("usage: cards.exe zka|ddv|vrn <state file> [port|init] | changer <slot file> [port]");
				return 2;
			}
			if (vsArgs.Length > 2 && vsArgs[2] == "init")
			{
				ChangerCard.Create(vsArgs[0], vsArgs[1]);
				return 0;
			}
			int nPort = vsArgs.Length > 2 ? Int32.Parse(vsArgs[2]) : 35963;
			VpcdCard aCard = vsArgs[0] == "changer" ? new ChangerCard(vsArgs[1]) : ChangerCard.Create(vsArgs[0], vsArgs[1]);
			aCard.Run("127.0.0.1", nPort);
			return 0;
		}
	}
}
