using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Exception raised by the communication service, carrying an error code.
	/// </summary>
	public class FinCommServiceException : ApplicationException
	{
		private FinCommServiceExceptionCode m_nCode;

		/// <summary>
		/// The error code of this exception.
		/// </summary>
		public FinCommServiceExceptionCode Code
		{
			get { return m_nCode; }
		}

		/// <summary>
		/// Every constructor stores the code. This one supplies no message, so ApplicationException
		/// uses its default text.
		/// </summary>
		public FinCommServiceException(FinCommServiceExceptionCode nCode)
		{
			m_nCode = nCode;
		}

		public FinCommServiceException(FinCommServiceExceptionCode nCode, string sMessage)
			: base(sMessage)
		{
			m_nCode = nCode;
		}

		public FinCommServiceException(FinCommServiceExceptionCode nCode, string sMessage,
			Exception aInnerException)
			: base(sMessage, aInnerException)
		{
			m_nCode = nCode;
		}
	}
}
