/*
 * Sends FinTS messages by HTTP or HTTPS POST. The static constructor sets process-wide
 * ServicePointManager options once. Connect opens no socket: it only validates and stores the URL,
 * the optional filter and the state. Each SendReceive builds a fresh request, writes the message
 * buffer through the filter, reads the reply back through it and maps transport failures to
 * FinCommServiceException codes. Disconnect clears the URL and filter, so SendReceive needs a
 * successful Connect first.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using IO = System.IO;
using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{
	/// <summary>
	/// Implements the communication protocol for the online banking service via FinTS.
	/// </summary>
	[RenameSymbol(false)]
	public class FinCommServiceHttp : IFinCommService
	{
		#region Construction

		static FinCommServiceHttp()
		{
			// Keep-alive is on by default; the static KeepAlive property changes it for all later
			// requests of every instance.
			g_fKeepAlive = true;
			// Each setting sits in its own try block so that a failure in one still lets the
			// following ones run.
			try
			{
				// Server certificates are accepted only when the platform's validation reports no
				// policy errors.
				ServicePointManager.ServerCertificateValidationCallback +=
					new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
			}
			catch {}
			try
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
			}
			catch {}
			try
			{
				Type aType = typeof(ServicePointManager);
				// Expect100Continue is looked up by name and set to false when present, so the
				// POST body is sent without waiting for a 100 Continue reply; if the property does
				// not exist the step is skipped.
				PropertyInfo aPropInfo = aType.GetProperty("Expect100Continue");
				if (aPropInfo != null)
					aPropInfo.SetValue(null, false, null);
			}
			catch {}
		}

		/// <summary>
		/// Controls whether the HTTP connection is kept alive (connection caching)
		/// between individual HTTP requests and replies.
		/// If the property value is "true" (default), HTTP keep-alive is turned on.
		/// </summary>
		public static bool KeepAlive
		{
			get
			{
				return g_fKeepAlive;
			}
			set
			{
				g_fKeepAlive = value;
			}
		}

		[EntryPoint]
		public FinCommServiceHttp()
		{
		}

		#endregion
		#region IFinCommService Members

		public FinCommServiceState State
		{
			get
			{
				return m_nState;
			}
		}

		public string CommAddress
		{
			get
			{
				return m_sCommAddress;
			}
		}

		public string CommAddressSuffix
		{
			get
			{
				return m_sCommAddressSuffix;
			}
		}

		public void Connect(string sCommAddress, string sCommAddressSuffix, IFinFilter aFilter)
		{
			if (sCommAddress == null)
				throw new ArgumentNullException();
			if (sCommAddress.Length == 0)
				throw new ArgumentOutOfRangeException();
			if (m_nState == FinCommServiceState.Connected)
				throw new InvalidOperationException("CommService instance is already connected.");
			// Any non-empty suffix is refused because the URL carries the whole address; null and
			// empty both pass.
			if (sCommAddressSuffix != null && sCommAddressSuffix.Length > 0)
				throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddressSuffix, "Communications address suffix must not be used.");

			try
			{
				m_aUrl = new Uri(sCommAddress);
			}
			catch (UriFormatException e)
			{
				throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, "Communications address is not a valid URL.", e);
			}
			// On a wrong scheme the parsed URL is discarded and the state stays unchanged, so
			// Connect can be tried again.
			if (m_aUrl.Scheme != Uri.UriSchemeHttp && m_aUrl.Scheme != Uri.UriSchemeHttps)
			{
				m_aUrl = null;
				throw new FinCommServiceException(FinCommServiceExceptionCode.BadCommAddress, "Only HTTP and HTTPS protocol schemes are allowed.");
			}

			m_sCommAddress = sCommAddress;
			m_sCommAddressSuffix = sCommAddressSuffix;
			m_aFilter = aFilter;
			m_nState = FinCommServiceState.Connected;
		}

		public void Disconnect()
		{
			// Only the URL and filter are cleared; the stored address strings stay readable after
			// disconnecting.
			m_nState = FinCommServiceState.Disconnected;
			m_aUrl = null;
			m_aFilter = null;
		}

		public FinMessageBuffer SendReceive(FinMessageBuffer aReqBuf, int nTimeout)
		{
			if (aReqBuf == null)
				throw new ArgumentNullException();
			if (nTimeout < 0)
				throw new ArgumentOutOfRangeException();
			if (m_nState == FinCommServiceState.Disconnected)
				throw new InvalidOperationException("There is no established connection.");


			// A new request object is built for every call; reuse of the underlying connection
			// across calls depends only on KeepAlive.
			HttpWebRequest aReq = (HttpWebRequest)WebRequest.Create(m_aUrl);
			aReq.Method = "POST";
			aReq.UserAgent = "Galvira.FinTS.FinCommServiceHttp";
			// Redirects are not followed automatically, so a 3xx reply comes back to the check
			// after GetResponse.
			aReq.AllowAutoRedirect = false;
			aReq.Pipelined = false;
			aReq.ProtocolVersion = HttpVersion.Version11;
			aReq.AllowWriteStreamBuffering = true;
			aReq.KeepAlive = g_fKeepAlive;

			// A timeout of zero keeps the request's default timeout instead of setting one.
			if (nTimeout != 0)
				aReq.Timeout = nTimeout;

			FinMessageBuffer aRspBuf = null;
			HttpWebResponse aRsp = null;
			try
			{
				IO.Stream aReqStm = aReq.GetRequestStream();
				// With a filter set, the message passes through its output filter on the way to
				// the wire.
				if (m_aFilter != null)
					aReqStm = m_aFilter.OutputFilter(aReqStm);
				try
				{
					aReqBuf.Write(aReqStm);
					aReqStm.Flush();
				}
				finally
				{
					// The request stream must be closed before GetResponse so the request body is
					// complete; the finally block closes it even when Write throws.
					aReqStm.Close();
					aReqStm = null;
				}

				aRsp = (HttpWebResponse)aReq.GetResponse();

				// debug output
				FinMonitor.Singleton.Trace(null, "---- HTTP request");
				FinMonitor.Singleton.Trace(null, string.Format("HTTP/{0} {1} {2}", aReq.ProtocolVersion, aReq.Method, aReq.RequestUri.ToString()));
				FinMonitor.Singleton.Trace(null, aReq.Headers.ToString());
				FinMonitor.Singleton.Trace(null, "---- HTTP response");
				FinMonitor.Singleton.Trace(null, string.Format("HTTP/{0} {1} {2}", aRsp.ProtocolVersion, (int)aRsp.StatusCode, aRsp.StatusDescription));
				FinMonitor.Singleton.Trace(null, aRsp.Headers.ToString());

				// throw custom exception for certain redirections
				if ((int)aRsp.StatusCode >= 300 && (int)aRsp.StatusCode <= 399)
				{
					// This exception is not a WebException, so it passes the catch below
					// unchanged, while the finally block still closes the response.
					throw new FinCommServiceException(FinCommServiceExceptionCode.ProtocolError, "HTTP redirection not allowed.");
				}

				IO.Stream aRspStm = aRsp.GetResponseStream();
				if (m_aFilter != null)
					aRspStm = m_aFilter.InputFilter(aRspStm);
				try
				{
					aRspBuf = FinMessageBuffer.Read(aRspStm);
				}
				finally
				{
					aRspStm.Close();
					aRspStm = null;
				}
			}
			catch (WebException e)
			{
				// debug output
				FinMonitor.Singleton.Trace(null, "---- HTTP request");
				FinMonitor.Singleton.Trace(null, string.Format("HTTP/{0} {1} {2}", aReq.ProtocolVersion, aReq.Method, aReq.RequestUri.ToString()));
				FinMonitor.Singleton.Trace(null, aReq.Headers.ToString());
				FinMonitor.Singleton.Trace(null, "---- WebException");
				FinMonitor.Singleton.Trace(null, e.ToString());

				// check for exception details
				if (e.InnerException != null)
				{
					FinMonitor.Singleton.Trace(null, "---- inner WebException");
					FinMonitor.Singleton.Trace(null, e.InnerException.ToString());
					SocketException eInner = e.InnerException as SocketException;
					if (eInner != null)
					{
						FinMonitor.Singleton.Trace(null, "---- inner SocketException");
						FinMonitor.Singleton.Trace(null, eInner.ErrorCode.ToString());
						FinMonitor.Singleton.Trace(null, eInner.NativeErrorCode.ToString());
					}
				}

				// map WebExceptionStatus to FinCommServiceExceptionCode code and info
				FinCommServiceExceptionCode nErrCode;
				string sErrInfo;
				// Name resolution and connect failures both map to ConnectFailure; any status not
				// listed becomes ProtocolError with the status name in its text, for example
				// "CommService failure (SendFailure).".
				string sStatus = e.Status.ToString();
				switch (e.Status)
				{
				case WebExceptionStatus.NameResolutionFailure:
				case WebExceptionStatus.ConnectFailure:
					nErrCode = FinCommServiceExceptionCode.ConnectFailure;
					sErrInfo = "Failed to connect to server (" + sStatus + ").";
					break;
				case WebExceptionStatus.ConnectionClosed:
					nErrCode = FinCommServiceExceptionCode.ConnectionClosed;
					sErrInfo = "Unexpected loss of connection (" + sStatus + ").";
					break;
				case WebExceptionStatus.Timeout:
					nErrCode = FinCommServiceExceptionCode.Timeout;
					sErrInfo = "No response within given timeout (" + sStatus + ").";
					break;
				case WebExceptionStatus.ProtocolError:
					nErrCode = FinCommServiceExceptionCode.ProtocolError;
					// For ProtocolError the server answered with an error status, and the message
					// text becomes code and description, such as "500 Internal Server Error".
					HttpWebResponse aRspErr = (HttpWebResponse)e.Response;
					sErrInfo = string.Format("{0} {1}", (int)aRspErr.StatusCode, aRspErr.StatusDescription);

					FinMonitor.Singleton.Trace(null, "---- HTTP error response");
					FinMonitor.Singleton.Trace(null, string.Format("HTTP/{0} {1} {2}", aRspErr.ProtocolVersion, (int)aRspErr.StatusCode, aRspErr.StatusDescription));
					FinMonitor.Singleton.Trace(null, aRspErr.Headers.ToString());

					break;
				default:
					nErrCode = FinCommServiceExceptionCode.ProtocolError;
					sErrInfo = "CommService failure (" + sStatus + ").";
					break;
				}
				throw new FinCommServiceException(nErrCode, sErrInfo, e);
			}
			finally
			{
				// Runs on success and on every exception path, including the redirect one, so a
				// received response is closed before leaving.
				if (aRsp != null)
				{
					aRsp.Close();
					aRsp = null;
				}
			}

			return aRspBuf;
		}

		#endregion

		internal static bool ValidateServerCertificate(
			object aSender,
			X509Certificate aCertificate,
			X509Chain aChain,
			System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// Returns true only when SslPolicyErrors reports no error of any kind.
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		private static bool g_fKeepAlive;
		private FinCommServiceState m_nState;
		private string m_sCommAddress;
		private string m_sCommAddressSuffix;
		private Uri m_aUrl;
		private IFinFilter m_aFilter;
	}
}
