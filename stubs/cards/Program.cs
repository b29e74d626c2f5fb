// Stand-in smart cards for pcscd's vsmartcard vpcd reader driver: starts the card named on the
// command line, keeping its state in the given file.
//   mono cards.exe zka <state file> [port]     (port: 35963 = reader "Virtual PCD 00 00", 35964 = "00 01")
using System;

namespace Stubs.Cards
{
	public static class Program
	{
		public static int Main(string[] vsArgs)
		{
			if (vsArgs.Length < 2)
			{
				Console.Error.WriteLine("usage: cards.exe zka <state file> [port]");
				return 2;
			}
			int nPort = vsArgs.Length > 2 ? Int32.Parse(vsArgs[2]) : 35963;
			CardState aState = new CardState(vsArgs[1]);
			VpcdCard aCard;
			switch (vsArgs[0])
			{
				case "zka":
					aCard = new ZkaCard(aState);
					break;
				default:
					Console.Error.WriteLine("unknown card: " + vsArgs[0]);
					return 2;
			}
			aCard.Run("127.0.0.1", nPort);
			return 0;
		}
	}
}
