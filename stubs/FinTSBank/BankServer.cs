// Stands in for a FinTS bank server: listens on 127.0.0.1 at the given port and takes FinTS messages
// over HTTP (one POST a message, base64 bodies) and over plain TCP (raw FinTS bytes, one connection a dialog).
// Usage: mono FinTSBank.exe <port> <datafile>
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FinTSBank
{
	/// <summary>
	/// The network side of the stand-in bank. Both protocols share the one port: a connection that
	/// starts with an HTTP request line is served as HTTP, one that starts with HNHBK as raw FinTS.
	/// </summary>
	internal static class BankServer
	{
		private static BankHost m_aHost;

		/// <summary>
		/// Starts the bank: port and data file are the arguments.
		/// </summary>
		public static int Main(string[] vsArgs)
		{
			int nPort;
			if (vsArgs.Length != 2 || !Int32.TryParse(vsArgs[0], out nPort) || !File.Exists(vsArgs[1]))
			{
				Console.Error.WriteLine("usage: FinTSBank.exe <port> <datafile>");
				return 2;
			}

			m_aHost = new BankHost(new BankData(vsArgs[1]));
			TcpListener aListener = new TcpListener(IPAddress.Loopback, nPort);
			aListener.Start();
			Console.WriteLine("FinTSBank {0} listening on 127.0.0.1:{1} (HTTP and TCP)",
				m_aHost.Data.BankCode, ((IPEndPoint)aListener.LocalEndpoint).Port);
			Console.Out.Flush();

			while (true)
			{
				TcpClient aClient = aListener.AcceptTcpClient();
				Thread aThread = new Thread(() => _Serve(aClient));
				aThread.IsBackground = true;
				aThread.Start();
			}
		}

		private static void _Serve(TcpClient aClient)
		{
			try
			{
				using (aClient)
				{
					NetworkStream aStream = aClient.GetStream();
					int nFirst = aStream.ReadByte();
					if (nFirst < 0)
						return;
					if (nFirst == 'H')
						_ServeTcp(aStream, (byte)nFirst);
					else
						_ServeHttp(aStream, (byte)nFirst);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("connection failed: " + e.Message);
			}
		}

		private static void _ServeTcp(NetworkStream aStream, byte bFirst)
		{
			// one connection carries a whole dialog: read messages until the client closes it
			MemoryStream aHead = new MemoryStream();
			aHead.WriteByte(bFirst);
			while (true)
			{
				byte[] vbMsg = _ReadMessage(aStream, aHead);
				if (vbMsg == null)
					return;
				byte[] vbReply = m_aHost.Process(vbMsg);
				aStream.Write(vbReply, 0, vbReply.Length);
				aHead = new MemoryStream();
			}
		}

		private static byte[] _ReadMessage(Stream aStream, MemoryStream aHead)
		{
			// HNHBK:1:3+<12 digits size>+ ... ; read up to the size, then the rest
			int nPluses = 0;
			foreach (byte b in aHead.ToArray())
				if (b == '+') nPluses++;
			while (nPluses < 2)
			{
				int n = aStream.ReadByte();
				if (n < 0)
					return null;
				aHead.WriteByte((byte)n);
				if (n == '+') nPluses++;
			}
			string sHead = Encoding.ASCII.GetString(aHead.ToArray());
			string[] vsParts = sHead.Split('+');
			int nSize = Int32.Parse(vsParts[1], CultureInfo.InvariantCulture);
			byte[] vbMsg = new byte[nSize];
			int nHave = (int)aHead.Length;
			Buffer.BlockCopy(aHead.ToArray(), 0, vbMsg, 0, nHave);
			byte[] vbRest = _ReadBytes(aStream, nSize - nHave);
			Buffer.BlockCopy(vbRest, 0, vbMsg, nHave, vbRest.Length);
			return vbMsg;
		}

		private static void _ServeHttp(NetworkStream aStream, byte bFirst)
		{
			StringBuilder sbLine = new StringBuilder();
			sbLine.Append((char)bFirst);
			string sRequestLine = _ReadLine(aStream, sbLine);
			int nLength = -1;
			bool fContinue = false, fChunked = false;
			string sLine;
			while ((sLine = _ReadLine(aStream, new StringBuilder())).Length > 0)
			{
				int nColon = sLine.IndexOf(':');
				if (nColon < 0)
					continue;
				string sName = sLine.Substring(0, nColon).Trim().ToLowerInvariant();
				string sValue = sLine.Substring(nColon + 1).Trim();
				if (sName == "content-length")
					nLength = Int32.Parse(sValue, CultureInfo.InvariantCulture);
				else if (sName == "expect" && sValue.ToLowerInvariant() == "100-continue")
					fContinue = true;
				else if (sName == "transfer-encoding" && sValue.ToLowerInvariant().Contains("chunked"))
					fChunked = true;
			}

			if (!sRequestLine.StartsWith("POST ") || (nLength < 0 && !fChunked))
			{
				_WriteHttp(aStream, "405 Method Not Allowed", new byte[0]);
				return;
			}
			if (fContinue)
			{
				byte[] vbContinue = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
				aStream.Write(vbContinue, 0, vbContinue.Length);
			}

			byte[] vbBody;
			if (fChunked)
			{
				// chunks: hex size line, data, CRLF; a size of 0 ends the body
				MemoryStream aBody = new MemoryStream();
				int nChunk;
				while ((nChunk = Int32.Parse(_ReadLine(aStream, new StringBuilder()).Split(';')[0].Trim(), NumberStyles.HexNumber)) > 0)
				{
					aBody.Write(_ReadBytes(aStream, nChunk), 0, nChunk);
					_ReadLine(aStream, new StringBuilder());
				}
				while (_ReadLine(aStream, new StringBuilder()).Length > 0)
				{
				}
				vbBody = aBody.ToArray();
			}
			else
				vbBody = _ReadBytes(aStream, nLength);

			// the body is base64 (with line breaks); a raw FinTS body is taken as well
			string sBody = Encoding.ASCII.GetString(vbBody).Trim();
			byte[] vbMsg = sBody.StartsWith("HNHBK") ? vbBody : Convert.FromBase64String(sBody);
			byte[] vbReply = m_aHost.Process(vbMsg);
			string sReply = Convert.ToBase64String(vbReply, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
			_WriteHttp(aStream, "200 OK", Encoding.ASCII.GetBytes(sReply));
		}

		private static byte[] _ReadBytes(Stream aStream, int nLength)
		{
			byte[] vb = new byte[nLength];
			int nHave = 0;
			while (nHave < nLength)
			{
				int nRead = aStream.Read(vb, nHave, nLength - nHave);
				if (nRead <= 0)
					throw new IOException("Connection closed inside the body.");
				nHave += nRead;
			}
			return vb;
		}

		private static string _ReadLine(Stream aStream, StringBuilder sbLine)
		{
			int n;
			while ((n = aStream.ReadByte()) >= 0 && n != '\n')
				if (n != '\r')
					sbLine.Append((char)n);
			return sbLine.ToString();
		}

		private static void _WriteHttp(Stream aStream, string sStatus, byte[] vbBody)
		{
			string sHead = "HTTP/1.1 " + sStatus + "\r\nContent-Type: text/plain\r\nContent-Length: " +
				vbBody.Length + "\r\nConnection: close\r\n\r\n";
			byte[] vbHead = Encoding.ASCII.GetBytes(sHead);
			aStream.Write(vbHead, 0, vbHead.Length);
			aStream.Write(vbBody, 0, vbBody.Length);
			aStream.Flush();
		}
	}
}
