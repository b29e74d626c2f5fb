using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Represents FinTS security exceptions
	/// </summary>
	public class FinSecurityException : ApplicationException
	{
		/// <summary>
		/// Every constructor sets this and nothing reassigns it, so Code always reports the value
		/// given at construction.
		/// </summary>
		private FinSecurityExceptionCode		m_nCode;

		/// <summary>
		/// Gets the exception code.
		/// </summary>
		public FinSecurityExceptionCode Code
		{
			get
			{
				return m_nCode;
			}
		}

		/// <summary>
		/// Creates a new exceptions.
		/// </summary>
		/// <param name="nCode">Exception code</param>
		public FinSecurityException(FinSecurityExceptionCode nCode)
		{
			// Without a message argument, the message text comes from the base class default.
			m_nCode = nCode;
		}

		/// <summary>
		/// Creates a new exceptions.
		/// </summary>
		/// <param name="nCode">Exception code</param>
		/// <param name="sMessage">Exception description</param>
		public FinSecurityException(FinSecurityExceptionCode nCode, string sMessage) 
			: base(sMessage)
		{
			m_nCode = nCode;
		}

		/// <summary>
		/// Creates a new exceptions.
		/// </summary>
		/// <param name="nCode">Exception code</param>
		/// <param name="sMessage">Exception description</param>
		/// <param name="aInnerException">Inner exception</param>
		public FinSecurityException(FinSecurityExceptionCode nCode, 
			string sMessage, Exception aInnerException) 
			: base(sMessage, aInnerException)
		{
			m_nCode = nCode;
		}
	}
}
