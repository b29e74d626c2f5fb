/*
 * Exception that carries a FinTransmogrifierExceptionCode, either with an optional message and
 * inner exception or with DEG and GD position numbers. Only the (code, DEG, GD) constructor sets
 * those numbers; every other constructor leaves both at zero.
 */
using System;
using System.Text;
using System.Security.Permissions;

namespace Galvira.FinTS
{
  /// <summary>
  /// Exception class for errors occurring during parsing or composing FinTS messages.
  /// </summary>
  public class FinTransmogrifierException : ApplicationException
  {
    FinTransmogrifierExceptionCode m_nCode;
    int m_nDEG;
    int m_nGD;

    public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode)
    {
      m_nCode = nCode;
    }

    /// <summary>
    /// No message is passed to the base class here, so Message keeps the framework default.
    /// </summary>
    public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode, int nDEG, int nGD)
    {
      m_nCode = nCode;
      m_nDEG = nDEG;
      m_nGD = nGD;
    }

    public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode, string sMessage)
      : base(sMessage)
    {
      m_nCode = nCode;
    }

    public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode, string sMessage, Exception aInnerException)
      : base(sMessage, aInnerException)
    {
      m_nCode = nCode;
    }

    public FinTransmogrifierExceptionCode Code
    {
      get { return m_nCode; }
    }

    public int DEG
    {
      get { return m_nDEG; }
    }

    public int GD
    {
      get { return m_nGD; }
    }

    /// <summary>
    /// Writes the code and the DEG,GD pair first and then appends the base exception text; for
    /// example, DEG 3 and GD 2 produce the line "DEG,GD: 3,2".
    /// </summary>
    public override string ToString()
    {
      StringBuilder aBuilder = new StringBuilder(1000);
      aBuilder.Append("FinTransmogrifierException\r\n");
      aBuilder.Append("FinTransmogrifierExceptionCode: ");
      aBuilder.Append(m_nCode.ToString());
      aBuilder.Append("\r\n");
      aBuilder.Append(String.Format("DEG,GD: {0},{1}\r\n", m_nDEG, m_nGD));
      aBuilder.Append("\r\n");
      aBuilder.Append(base.ToString());
      return aBuilder.ToString();
    }


  } // FinTransmogrifierException
}
