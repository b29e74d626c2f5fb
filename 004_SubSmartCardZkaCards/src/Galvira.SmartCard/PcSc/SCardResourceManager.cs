using System;
using System.Collections;
using System.Text;

namespace Galvira.SmartCard.PcSc
{
	/// <summary>
	/// A context of the PC/SC resource manager: lists the readers and is the base of card connections.
	/// </summary>
	public class SCardResourceManager : IDisposable
	{
		private IntPtr m_hContext;
		private bool m_fEstablished;

		/// <summary>
		/// Opens a context with the resource manager; <c>false</c> if the PC/SC service does not answer.
		/// </summary>
		public bool EstablishContext(SCardContextScope nScope)
		{
			if (m_fEstablished)
				return true;
			IntPtr hContext;
			if (SCardNative.EstablishContext((int)nScope, out hContext) != SCardNative.SCARD_S_SUCCESS)
				return false;
			m_hContext = hContext;
			m_fEstablished = true;
			return true;
		}

		/// <summary>
		/// Closes the context.
		/// </summary>
		public void ReleaseContext()
		{
			if (!m_fEstablished)
				return;
			SCardNative.ReleaseContext(m_hContext);
			m_hContext = IntPtr.Zero;
			m_fEstablished = false;
		}

		/// <summary>
		/// Adds the names of the readers to <paramref name="vReaders"/>, returns their number
		/// (0 if no reader is there).
		/// </summary>
		/// <exception cref="SCardException">The resource manager failed.</exception>
		public int ListReaders(IList vReaders)
		{
			byte[] vbReaders;
			int nResult = SCardNative.ListReaders(Context, out vbReaders);
			if (nResult == SCardNative.SCARD_E_NO_READERS_AVAILABLE)
				return 0;
			if (nResult != SCardNative.SCARD_S_SUCCESS)
				throw new SCardException(nResult, "SCardListReaders");

			// multi-string: names ending with NUL, the list ending with an empty name
			int nCount = 0;
			int nStart = 0;
			for (int n = 0; n < vbReaders.Length; n++)
			{
				if (vbReaders[n] != 0)
					continue;
				if (n == nStart)
					break;
				vReaders.Add(Encoding.Default.GetString(vbReaders, nStart, n - nStart));
				nCount++;
				nStart = n + 1;
			}
			return nCount;
		}

		/// <summary>
		/// Releases the context.
		/// </summary>
		public void Dispose()
		{
			ReleaseContext();
			GC.SuppressFinalize(this);
		}

		internal IntPtr Context
		{
			get
			{
				if (!m_fEstablished)
					throw new InvalidOperationException("no resource manager context");
				return m_hContext;
			}
		}
	}

	/// <summary>
	/// A PC/SC call failed.
	/// </summary>
	public class SCardException : Exception
	{
		internal SCardException(int nResult, string sCall)
			: base(sCall + " failed: 0x" + nResult.ToString("X8"))
		{
		}
	}
}
