using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Exception raised when collecting data from a MT940 message.
    /// </summary>
    public class FinDtaException : ApplicationException
    {
        /// <summary>
        /// Error code for the exception.
        /// </summary>
        public FinDtaExceptionCode Code
        {
            get
            {
                return m_nCode;
            }
        }

        ///
        /// Construct from code
        ///
        internal FinDtaException(FinDtaExceptionCode nCode)
        {
            // The base exception receives no message text. The text comes only from the Message
            // override below.
            m_nCode = nCode;
        }

        /// <summary>
        /// Retrieve error message for exception (empty if none).
        /// </summary>
        public override string Message
        {
            get
            {
                // Each defined code maps to one fixed text; no other state feeds the message.
                switch (m_nCode)
                {
                    case FinDtaExceptionCode.BadFormat:
                        return "FinDtaException: Bad DTAUS data format!";
                    case FinDtaExceptionCode.BadChecksum:
                        return "FinDtaException: DTAUS checksum mismatch!";
                    case FinDtaExceptionCode.BadRecordLength:
                        return "FinDtaException: Bad DTAUS record length!";
                    case FinDtaExceptionCode.WrongRecord:
                        return "FinDtaException: Unexpected DTAUS record type!";
                    case FinDtaExceptionCode.Truncated:
                        return "FinDtaException: Unexpected end of DTAUS data!";
                    // Reached only for a value outside the five FinDtaExceptionCode members, such
                    // as an integer cast to the enum.
                    default:
                        return "FinDtaException"; // should not happen
                }
            }
        }

        private FinDtaExceptionCode m_nCode;
    } // class FinDtaException
} // namespace Galvira.FinTS
