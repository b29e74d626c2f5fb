// Stand-in for a smart card in a PC/SC reader: the vsmartcard "vpcd" reader driver of pcscd
// (Debian vsmartcard-vpcd, readers "Virtual PCD 00 00") waits on 127.0.0.1:35963 for a card
// program; this base class is that card's side of the socket. Framing: 2-byte big-endian length,
// then either one control byte (0 power off, 1 power on, 2 reset, 4 get ATR: answered with the
// ATR) or a command APDU (answered with the response APDU).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Cards
{
	/// <summary>
	/// A card speaking vpcd's framing; subclasses answer the APDUs.
	/// </summary>
	public abstract class VpcdCard
	{
		protected const int SW_OK = 0x9000;

		/// <summary>The answer to reset (the same for every stand-in card).</summary>
		protected internal virtual byte[] Atr
		{
			get { return new byte[] { 0x3B, 0x80, 0x80, 0x01, 0x01 }; }
		}

		/// <summary>Power on or reset: forget the volatile state (selection, security status).</summary>
		protected internal abstract void Reset();

		/// <summary>Answers a command APDU (the last two bytes are SW1 SW2).</summary>
		protected internal abstract byte[] Process(byte[] vbAPDU);

		/// <summary>
		/// Connects to vpcd and serves until the process ends; reconnects when vpcd goes away.
		/// </summary>
		public void Run(string sHost, int nPort)
		{
			while (true)
			{
				try
				{
					using (TcpClient aClient = new TcpClient(sHost, nPort))
					{
						Console.WriteLine("card inserted at " + sHost + ":" + nPort);
						_Serve(aClient.GetStream());
					}
				}
				catch (IOException)
				{
				}
				catch (SocketException)
				{
				}
				Thread.Sleep(500);
			}
		}

		private void _Serve(NetworkStream aStream)
		{
			while (true)
			{
				byte[] vbLength = _Read(aStream, 2);
				byte[] vbMessage = _Read(aStream, (vbLength[0] << 8) | vbLength[1]);
				byte[] vbAnswer = null;
				try
				{
					if (vbMessage.Length != 1)
						vbAnswer = Process(vbMessage);
					else if (vbMessage[0] == 1 || vbMessage[0] == 2)
						Reset();
					else if (vbMessage[0] == 4)
						vbAnswer = Atr;
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("card error: " + ex);
					if (vbMessage.Length != 1)
						vbAnswer = Sw(0x6F00);
				}
				if (vbAnswer != null)
				{
					aStream.Write(new byte[] { (byte)(vbAnswer.Length >> 8), (byte)vbAnswer.Length }, 0, 2);
					aStream.Write(vbAnswer, 0, vbAnswer.Length);
				}
			}
		}

		private static byte[] _Read(NetworkStream aStream, int nLength)
		{
			byte[] vb = new byte[nLength];
			for (int n = 0; n < nLength; )
			{
				int nRead = aStream.Read(vb, n, nLength - n);
				if (nRead <= 0)
					throw new IOException("vpcd closed the connection");
				n += nRead;
			}
			return vb;
		}

		/// <summary>
		/// Compares a secret with the one the state keeps under <paramref name="sName"/> and counts its retry
		/// counter (<c>sName_TRIES</c>) down, or back to the maximum: 9000, or 63Cx with the tries left.
		/// </summary>
		protected static int Compare(CardState aState, string sName, string sGiven, int nMaxTries)
		{
			int nTries = aState.GetInt(sName + "_TRIES");
			if (sGiven != aState.Get(sName))
			{
				aState.Set(sName + "_TRIES", --nTries);
				return 0x63C0 | nTries;
			}
			aState.Set(sName + "_TRIES", nMaxTries);
			return SW_OK;
		}

		/// <summary>A response of data and status word.</summary>
		protected static byte[] Sw(int nSW, byte[] vbData = null)
		{
			int nLength = vbData == null ? 0 : vbData.Length;
			byte[] vb = new byte[nLength + 2];
			if (nLength > 0)
				Buffer.BlockCopy(vbData, 0, vb, 0, nLength);
			vb[nLength] = (byte)(nSW >> 8);
			vb[nLength + 1] = (byte)nSW;
			return vb;
		}

		/// <summary>
		/// Returns the data field (maybe empty) of a command APDU, short or extended length, and Le
		/// (-1 none; 00 means 256, extended 0000 65536).
		/// </summary>
		protected static byte[] Data(byte[] vbAPDU, out int nLe)
		{
			nLe = -1;
			if (vbAPDU.Length == 4)
				return new byte[0];
			if (vbAPDU.Length > 5 && vbAPDU[4] == 0)
			{
				int nExtLc = (vbAPDU[5] << 8) | vbAPDU[6];
				if (vbAPDU.Length == 7)
				{
					nLe = nExtLc == 0 ? 65536 : nExtLc;
					return new byte[0];
				}
				if (vbAPDU.Length != 7 + nExtLc && vbAPDU.Length != 9 + nExtLc)
					throw new ArgumentException("bad APDU length");
				if (vbAPDU.Length == 9 + nExtLc)
				{
					nLe = (vbAPDU[7 + nExtLc] << 8) | vbAPDU[8 + nExtLc];
					nLe = nLe == 0 ? 65536 : nLe;
				}
				byte[] vbExt = new byte[nExtLc];
				Buffer.BlockCopy(vbAPDU, 7, vbExt, 0, nExtLc);
				return vbExt;
			}
			if (vbAPDU.Length == 5)
			{
				nLe = vbAPDU[4] == 0 ? 256 : vbAPDU[4];
				return new byte[0];
			}
			int nLc = vbAPDU[4];
			if (vbAPDU.Length != 5 + nLc && vbAPDU.Length != 6 + nLc)
				throw new ArgumentException("bad APDU length");
			if (vbAPDU.Length == 6 + nLc)
				nLe = vbAPDU[5 + nLc] == 0 ? 256 : vbAPDU[5 + nLc];
			byte[] vbData = new byte[nLc];
			Buffer.BlockCopy(vbAPDU, 5, vbData, 0, nLc);
			return vbData;
		}
	}
}
