using System;
using System.Runtime.InteropServices;

namespace Galvira.SmartCard.PcSc
{
	/// <summary>
	/// The PC/SC calls of winscard.dll. Under Mono the assembly's dll map points winscard.dll at
	/// pcsc-lite's libpcsclite.so.1 (and the ANSI entry points at pcsc-lite's names). DWORD and LONG
	/// are unsigned long / long there, 8 bytes on 64-bit Linux, so every DWORD, LONG and handle is
	/// passed as <see cref="IntPtr"/>: by value and through pointers this matches both libraries
	/// (on 64-bit Windows the callee uses the low 4 bytes).
	/// </summary>
	internal static class SCardNative
	{
		private const string WINSCARD = "winscard.dll";

		internal const int SCARD_S_SUCCESS = 0;
		internal const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008);
		internal const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E);

		internal const int SCARD_PROTOCOL_T0 = 1;
		internal const int SCARD_PROTOCOL_T1 = 2;

		[DllImport(WINSCARD)]
		private static extern IntPtr SCardEstablishContext(IntPtr dwScope, IntPtr pvReserved1, IntPtr pvReserved2, ref IntPtr phContext);

		[DllImport(WINSCARD)]
		private static extern IntPtr SCardReleaseContext(IntPtr hContext);

		[DllImport(WINSCARD, EntryPoint = "SCardListReadersA")]
		private static extern IntPtr SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref IntPtr pcchReaders);

		[DllImport(WINSCARD, EntryPoint = "SCardConnectA", CharSet = CharSet.Ansi)]
		private static extern IntPtr SCardConnect(IntPtr hContext, string szReader, IntPtr dwShareMode, IntPtr dwPreferredProtocols, ref IntPtr phCard, ref IntPtr pdwActiveProtocol);

		[DllImport(WINSCARD)]
		private static extern IntPtr SCardReconnect(IntPtr hCard, IntPtr dwShareMode, IntPtr dwPreferredProtocols, IntPtr dwInitialization, ref IntPtr pdwActiveProtocol);

		[DllImport(WINSCARD)]
		private static extern IntPtr SCardDisconnect(IntPtr hCard, IntPtr dwDisposition);

		[DllImport(WINSCARD)]
		private static extern IntPtr SCardTransmit(IntPtr hCard, IntPtr pioSendPci, byte[] pbSendBuffer, IntPtr cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref IntPtr pcbRecvLength);

		[DllImport(WINSCARD)]
		private static extern IntPtr SCardControl(IntPtr hCard, IntPtr dwControlCode, byte[] pbSendBuffer, IntPtr cbSendLength, byte[] pbRecvBuffer, IntPtr cbRecvLength, ref IntPtr lpBytesReturned);

		// pcsc-lite (any Unix) uses its own control code scheme and unsigned long DWORDs
		private static readonly bool s_fPcscLite = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;

		internal static int EstablishContext(int nScope, out IntPtr hContext)
		{
			IntPtr h = IntPtr.Zero;
			int nResult = _Result(SCardEstablishContext((IntPtr)nScope, IntPtr.Zero, IntPtr.Zero, ref h));
			hContext = h;
			return nResult;
		}

		internal static int ReleaseContext(IntPtr hContext)
		{
			return _Result(SCardReleaseContext(hContext));
		}

		internal static int ListReaders(IntPtr hContext, out byte[] vbReaders)
		{
			vbReaders = null;
			IntPtr nLength = IntPtr.Zero;
			int nResult = _Result(SCardListReaders(hContext, null, null, ref nLength));
			if (nResult != SCARD_S_SUCCESS)
				return nResult;
			vbReaders = new byte[(long)nLength];
			return _Result(SCardListReaders(hContext, null, vbReaders, ref nLength));
		}

		internal static int Connect(IntPtr hContext, string sReader, int nShareMode, int nProtocols, out IntPtr hCard, out int nActiveProtocol)
		{
			IntPtr h = IntPtr.Zero;
			IntPtr nActive = IntPtr.Zero;
			int nResult = _Result(SCardConnect(hContext, sReader, (IntPtr)nShareMode, (IntPtr)nProtocols, ref h, ref nActive));
			hCard = h;
			nActiveProtocol = (int)(long)nActive;
			return nResult;
		}

		internal static int Reconnect(IntPtr hCard, int nShareMode, int nProtocols, int nInitialization, out int nActiveProtocol)
		{
			IntPtr nActive = IntPtr.Zero;
			int nResult = _Result(SCardReconnect(hCard, (IntPtr)nShareMode, (IntPtr)nProtocols, (IntPtr)nInitialization, ref nActive));
			nActiveProtocol = (int)(long)nActive;
			return nResult;
		}

		internal static int Disconnect(IntPtr hCard, int nDisposition)
		{
			return _Result(SCardDisconnect(hCard, (IntPtr)nDisposition));
		}

		/// <summary>
		/// Sends the APDU; <paramref name="nReceived"/> gets the length of the response.
		/// </summary>
		internal static int Transmit(IntPtr hCard, int nProtocol, byte[] vbSend, byte[] vbReceive, out int nReceived)
		{
			// SCARD_IO_REQUEST { DWORD dwProtocol; DWORD cbPciLength; } with the platform's DWORD size
			int nDword = s_fPcscLite ? IntPtr.Size : 4;
			IntPtr pPci = Marshal.AllocHGlobal(2 * nDword);
			try
			{
				_WriteDword(pPci, 0, nDword, nProtocol);
				_WriteDword(pPci, nDword, nDword, 2 * nDword);
				IntPtr nLength = (IntPtr)vbReceive.Length;
				int nResult = _Result(SCardTransmit(hCard, pPci, vbSend, (IntPtr)vbSend.Length, IntPtr.Zero, vbReceive, ref nLength));
				nReceived = (int)(long)nLength;
				return nResult;
			}
			finally
			{
				Marshal.FreeHGlobal(pPci);
			}
		}

		/// <summary>
		/// The control code of function <paramref name="nFunction"/> (SCARD_CTL_CODE).
		/// </summary>
		internal static int CtlCode(int nFunction)
		{
			return s_fPcscLite ? 0x42000000 + nFunction : (0x31 << 16) | (nFunction << 2);
		}

		/// <summary>
		/// Sends a reader control code (PC/SC part 10); <paramref name="nReceived"/> gets the length of the answer.
		/// </summary>
		internal static int Control(IntPtr hCard, int nCode, byte[] vbSend, byte[] vbReceive, out int nReceived)
		{
			IntPtr nReturned = IntPtr.Zero;
			int nResult = _Result(SCardControl(hCard, (IntPtr)nCode, vbSend, (IntPtr)(vbSend == null ? 0 : vbSend.Length),
				vbReceive, (IntPtr)vbReceive.Length, ref nReturned));
			nReceived = (int)(long)nReturned;
			return nResult;
		}

		private static void _WriteDword(IntPtr p, int nOffset, int nSize, int nValue)
		{
			if (nSize == 8)
				Marshal.WriteInt64(p, nOffset, nValue);
			else
				Marshal.WriteInt32(p, nOffset, nValue);
		}

		// LONG results: 32 bits on Windows, 64 bits on pcsc-lite; the code is in the low 32 bits
		private static int _Result(IntPtr nResult)
		{
			return unchecked((int)(long)nResult);
		}
	}
}
