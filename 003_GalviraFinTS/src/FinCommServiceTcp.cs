using System;
using System.IO;
using System.Net; // DNS, IPAddress
using System.Net.Sockets; // TcpClient

using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{
	/// <summary>
	/// Implements a simple TCP bidirectional commication onto
	/// the defined socket.
	/// <para/>
	/// Create an instance via <see cref="FinCommService.Create"/> static method
	/// specifying <see cref="FinCommService.TcpIp"/>.
	/// <para/>
	/// The used <see cref="FinUserAgent"/> implements no multi-threading algorithm.
	/// If you need asynchrounous capabilities either use your own
	/// thread management and synchronize calls to <see cref="FinUserAgent.ProcessRequest"/>
	/// or use the <see cref="AsyncUserAgent"/> class instead.
	/// </summary>
	/// <seealso cref="IFinCommService"/>
	/// <seealso cref="IFinFilter"/>
	/// <seealso cref="AsyncUserAgent"/>
	[RenameSymbol(false)]
	public class FinCommServiceTcp : IFinCommService
	{
		[EntryPoint]
		public FinCommServiceTcp()
		{
		}
		
#region methods
		
		/// <summary>
		/// Returns the current state.
		/// </summary>
		public FinCommServiceState State
		{
			// Starts at the enum's default value; Connect moves it to Connected only after the
			// stream is open.
			get { return m_nState; }
		}
		
		/// <summary>
		/// Returns the communication address after <see cref="Connect"/> has been called.
		/// <para/>
		/// For derived types overrides.
		/// </summary>
		public String CommAddress
		{
			get { return m_sCommAddress; }
		}
		
		/// <summary>
		/// Returns the communication address suffix after <see cref="Connect"/> has been called.
		/// <para/>
		/// For derived types overrides.
		/// </summary>
		public String CommAddressSuffix
		{
			get { return m_sCommAddressSuffix; }
		}
		
		/// <summary>
		/// Connects to a server.
		/// <para/>
		/// Throws an exception if connect could not be established.
		/// </summary>
		/// <param name="sCommAddress">Target address.</param>
		/// <param name="sCommAddressSuffix">Target address suffix.</param>
		/// <param name="aFilter">Communication filter to be used.</param>
		/// <exception cref="FinCommServiceException">Thrown if connect failed.</exception>
		public void Connect(String sCommAddress, String sCommAddressSuffix, IFinFilter aFilter)
		{
			if(sCommAddress == null)
			{
				throw new ArgumentNullException();
			}
			if(sCommAddress.Length == 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			
			// Only a live connection blocks a new Connect, so reconnecting after Disconnect is
			// allowed.
			if(m_nState == FinCommServiceState.Connected)
			{
				throw new InvalidOperationException("CommService instance is already connected.");
			}
			
			// Stored before parsing, so CommAddress keeps the full text, including any ":port",
			// even if connecting then fails.
			m_sCommAddress = sCommAddress;
			m_sCommAddressSuffix = sCommAddressSuffix;
			m_aFilter = aFilter;
			
			int nPort = 3000;
			// A trailing ":nnnn" sets the port, as in "host:3001". If the text after the last
			// colon is not an integer, Parse throws before the address is cut, so the whole string
			// is kept and port 3000 is used.
			int nPortIndex = sCommAddress.LastIndexOf(':');
			if(nPortIndex >= 0)
			{
				try
				{
					nPort = Int32.Parse(sCommAddress.Substring(nPortIndex+1));
					sCommAddress = sCommAddress.Substring(0, nPortIndex);
				}
				catch
				{
					// invalid port number string... => use default
				}
			}
			
			// extract the IPAddress from the address-string
			
			IPAddress aAddress;
			// Basic and Unknown host types fall to the default case and raise BadCommAddress.
			UriHostNameType nUriHostNameType = Uri.CheckHostName(sCommAddress);
			
			switch(nUriHostNameType)
			{
				case UriHostNameType.IPv4:
				case UriHostNameType.IPv6:
				aAddress = IPAddress.Parse(sCommAddress);
				break;
				case UriHostNameType.Dns:
				aAddress = _ResolveDns(sCommAddress);
				break;
				default:
				throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress);
			}
			
			// create a connection
			
			try
			{
				// State becomes Connected only after the stream is obtained, so a failed connect
				// leaves the instance unconnected.
				m_aTcpClient = new TcpClient();
				m_aTcpClient.Connect(aAddress, nPort);
				m_aNetStream = m_aTcpClient.GetStream();
				m_nState = FinCommServiceState.Connected;
			}
			catch(SocketException xSocket)
			{
				// _RethrowSocketException always throws, so this method never returns normally
				// after a socket failure.
				_RethrowSocketException(xSocket);
			}
		}
		
		/// <summary>
		/// Disconnects from the server.
		/// Throws an exception if disconnect failed.
		/// </summary>
		public void Disconnect()
		{
			// The state is reset even if closing throws, so a broken socket is never closed twice.
			// The filter is always dropped.
			if(m_nState == FinCommServiceState.Connected)
			{
				try
				{
					m_aNetStream.Close();
					m_aTcpClient.Close();
					m_aTcpClient = null;
				}
				catch(SocketException)
				{
				}
				// don't try to repeat...
				m_nState = FinCommServiceState.Disconnected;
			}
			m_aFilter = null;
		}
		
		/// <summary>
		/// Writes a message onto the connected line and reads
		/// the response from the server.
		/// <para/>
		/// The timeout parameter defines the maximum time between
		/// sent out request message and 'first' byte of response
		/// message.
		/// Whenever a response message has arrived, the timeout
		/// parameter will be neglectable.
		/// <see cref="FinCommService.TcpIp"/>
		/// <para/>
		/// Throws a <see cref="FinCommServiceException"/>
		/// exception if operation failed.
		/// </summary>
		/// <param name="aReqBuf">Request buffer.</param>
		/// <param name="nTimeout">Timeout in milliseconds.</param>
		/// <returns>Response message.</returns>
		public FinMessageBuffer SendReceive(FinMessageBuffer aReqBuf, int nTimeout)
		{
			if(aReqBuf == null)
			{
				throw new ArgumentNullException();
			}
			if(nTimeout < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			
			if(m_nState == FinCommServiceState.Disconnected)
			{
				throw new InvalidOperationException("There is no established connection.");
			}
			
			FinMessageBuffer aRspBuf = null;
			Stream aOut = null;
			Stream aIn = null;
			
			try
			{
				// A value of 0 means no timeout. It is set on every call because the value stays
				// on the socket.
				m_aTcpClient.ReceiveTimeout = nTimeout;
				
				aOut = m_aNetStream;
				// The filter wraps the raw stream anew on each call and applies in both
				// directions.
				if(m_aFilter != null)
				{
					aOut = m_aFilter.OutputFilter(aOut);
				}
				aReqBuf.Write(aOut);
				
				// Without the flush, filtered or buffered bytes might not reach the server before
				// the response read starts.
				aOut.Flush();
				
				aIn = m_aNetStream;
				if(m_aFilter != null)
				{
					aIn = m_aFilter.InputFilter(aIn);
				}
				aRspBuf = FinMessageBuffer.Read(aIn);
			}
			catch(IOException x)
			{
				// NetworkStream reports socket errors, including receive timeouts, as an
				// IOException wrapping the SocketException. Unwrapping it gives the same code
				// mapping as a direct socket error.
				if(x.InnerException is SocketException)
				{
					_RethrowSocketException((SocketException)x.InnerException);
				}
				else
				{
					throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, "I/O Error", x);
				}
			}
			catch(SocketException xSocket)
			{
				_RethrowSocketException(xSocket);
			}
			
			return aRspBuf;
		}
#endregion
		
#region helpers
		/// <summary>
		/// Maps address to IP address.
		/// Uses the <see cref="Dns"/> services.
		/// </summary>
		/// <param name="sCommAddress">Target address.</param>
		/// <returns>Mapped IP address.</returns>
		/// <exception cref="FinCommServiceException">Encapsulates underlying exceptions.</exception>
		private IPAddress _ResolveDns(String sCommAddress)
		{
			try 
			{
				IPHostEntry hostEntry = Dns.GetHostEntry(sCommAddress);
				
				// The first entry of the list is used, whatever its address family.
				IPAddress ipAddress = hostEntry.AddressList[0];
				return ipAddress;
			}
			catch(SocketException xSocket) 
			{
				throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, "Socket Error", xSocket);
			}
		}
		
		/// <summary>
		/// Throw an <see cref="FinCommService"/> exception encapsulating
		/// the raw socket exception which is rethrown.
		/// Maps certain socket fault codes into CommServiceException codes.
		/// </summary>
		/// <param name="xSocket">The encapsulated exception.</param>
		private void _RethrowSocketException(SocketException xSocket)
		{
			FinCommServiceExceptionCode nExceptionCode;
			
			// ErrorCode carries the Winsock numbers listed here. Any code not listed maps to
			// ProtocolError.
			switch(xSocket.ErrorCode)
			{
				case 10052:	// WSAENETRESET: Network dropped connection on reset.
				case 10050:	// WSAENETDOWN: Network is down.
				nExceptionCode = FinCommServiceExceptionCode.ProtocolError;
				break;
				
				case 10051:	// WSAENETUNREACH: Network is unreachable.
				
				case 10064:	// WSAEHOSTDOWN: Host is down.
				case 10065:	// WSAEHOSTUNREACH: No route to host.
				
				case 10060:	// WSAETIMEDOUT: Connection timed out.
				case 10061:	// WSAECONNREFUSED: Connection refused.
				
				case 11004:	// WSANO_DATA: Valid name, no data record of requested type.
				
				case 11001:	// WSAHOST_NOT_FOUND:
				case 11002:	// WSATRY_AGAIN: 
				nExceptionCode = FinCommServiceExceptionCode.ConnectFailure;
				break;
				
				case 10053:	// WSAECONNABORTED: Software caused connection abort.
				case 10054:	// WSAECONNRESET: Connection reset by peer.
				nExceptionCode = FinCommServiceExceptionCode.ConnectionClosed;
				break;
				
				case 10062:	// WSAETOOMANYREFS: Too many references: cannot splice.
				
				case 10055:	// WSAENOBUFS: No buffer space available.
				case 10057:	// WSAENOTCONN: Socket is not connected.
				case 10058:	// WSAESHUTDOWN: Cannot send after socket shutdown.
				case 10063:	// WSAENAMETOOLONG
				
				case 10059:	// WSAELOOP
				
				case 11003:	// WSANO_RECOVERY:
				default:
				nExceptionCode = FinCommServiceExceptionCode.ProtocolError;
				break;
			}
			
			// Always throws. Callers rely on this and place no code after the call.
			throw new FinCommServiceException(nExceptionCode, "Socket Error", xSocket);
		}
#endregion
		
#region private data
		private FinCommServiceState	m_nState;
		private String			m_sCommAddress;
		private String			m_sCommAddressSuffix;
		private IFinFilter		m_aFilter;
		private TcpClient		m_aTcpClient;
		private NetworkStream		m_aNetStream;
#endregion
	}
	
}
