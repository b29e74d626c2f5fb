/*
 * Signs a fixed text with a ZKA signature card in a PC/SC reader. It picks the reader, connects
 * exclusively, starts the signature application and verifies the PIN. It reads the public key and
 * the usage counter, signs a SHA-1 hash of the text, reads the counter again and, when asked,
 * changes the PIN. Exit code 2 means bad usage; 1 means no PC/SC service, no card, not a ZKA card
 * or a refused PIN; 0 means success.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Galvira.SmartCard;
using Galvira.SmartCard.PcSc;
using Galvira.SmartCard.Zka;

namespace ZkaExample
{
	/// <summary>
	/// Signs a text with a ZKA signature card:
	///		mono ZkaExample.exe [reader] PIN [new PIN]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] vsArgs)
		{
			if (vsArgs.Length < 1)
			{
				Console.Error.WriteLine("usage: ZkaExample.exe [reader] PIN [new PIN]");
				return 2;
			}
			SCardResourceManager aResMgr = new SCardResourceManager();
			if (!aResMgr.EstablishContext(SCardContextScope.User))
			{
				Console.Error.WriteLine("PC/SC service not running");
				return 1;
			}
			ArrayList vReaders = new ArrayList();
			// With no reader present, the list stays empty; other resource manager failures throw
			// SCardException, which is not caught here.
			aResMgr.ListReaders(vReaders);
			// The first argument counts as the reader only if there are at least two arguments and
			// it equals a listed name exactly; for example, "X 1234" with no reader named X makes
			// "X" the PIN.
			int nArg = vsArgs.Length > 1 && vReaders.Contains(vsArgs[0]) ? 1 : 0;
			// This is null when no reader is listed, and the connect check below reports that as
			// no card.
			string sReader = nArg == 1 ? vsArgs[0] : vReaders.Count > 0 ? (string)vReaders[0] : null;
			Console.WriteLine("Reader: " + sReader);

			CardExpress aCard = new CardExpress(aResMgr);
			try
			{
				if (sReader == null || !aCard.Connect(sReader, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1))
				{
					Console.Error.WriteLine("no card");
					return 1;
				}

				ZkaSigApi aApi = new ZkaSigApi();
				if (!aApi.ZkaInitSignatureApplication(aCard))
				{
					Console.Error.WriteLine("not a ZKA signature card");
					return 1;
				}
				Console.WriteLine("Card ID: " + CardHex.FromByteArray(aApi.EFID));

				int nSW = aApi.ZkaVerifySignaturePin(vsArgs[nArg]);
				Console.WriteLine("Verify PIN: " + nSW.ToString("X4"));
				// Only the normal ending 9000 lets the program go on to sign.
				if (nSW != 0x9000)
					return 1;

				byte[] vbKey = aApi.ZkaReadPublicKey(ZkaKeyID.PK_CH_DS);
				Console.WriteLine("Public key: " + vbKey.Length + " bytes");
				Console.WriteLine("Signatures so far: " + aApi.ZkaReadKeyUsageCounter(ZkaKeyID.PK_CH_DS));

				byte[] vbHash = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes("Überweisung 100,00 EUR"));
				byte[] vbSignature = aApi.ZkaDigitalSignature(ZkaAlgRef.SHA1_PKCS1, vbHash);
				Console.WriteLine("Signature: " + CardHex.FromByteArray(vbSignature));
				Console.WriteLine("Signatures now: " + aApi.ZkaReadKeyUsageCounter(ZkaKeyID.PK_CH_DS));

				// An argument after the PIN is the new PIN; the change uses the PIN verified above
				// as the old one.
				if (vsArgs.Length > nArg + 1)
					Console.WriteLine("Change PIN: " + aApi.ZkaChangeSignaturePin(vsArgs[nArg], vsArgs[nArg + 1]).ToString("X4"));

				aApi.ZkaFiniSignatureApplication();
				aCard.Disconnect(SCardDisposition.Unpower);
				return 0;
			}
			finally
			{
				// Runs on every return inside the try as well; the resource manager releases its
				// context only if one was established.
				aCard.Dispose();
				aResMgr.Dispose();
			}
		}
	}
}
