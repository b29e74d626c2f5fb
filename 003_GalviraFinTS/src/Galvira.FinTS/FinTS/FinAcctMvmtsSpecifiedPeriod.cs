using System;
using System.IO;

using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// A query to list the account transactions of a specified period.
  /// </summary>
  public class FinAcctMvmtsSpecifiedPeriod : FinOrder
  {
    #region FinAcctMvmtsSpecifiedPeriod construction and properties

    internal FinAcctMvmtsSpecifiedPeriod( FinSegment aOrderSegment )
      : base( aOrderSegment ) 
    {
    }


    /// <summary>
    /// Returns a reader of booked transactions after execution.
    /// </summary>
    public SwiftStatementReader BookedTrans
    {
      // Each call builds a new reader over the same bytes, starting from the beginning. The
      // MemoryStream is read-only, so reading never alters the buffer.
      get
      {
        if ( m_aBookedTransBuffer == null )
          return null;

        MemoryStream aStream = new MemoryStream( m_aBookedTransBuffer.Bytes, 
          m_aBookedTransBuffer.Offset, m_aBookedTransBuffer.Length, false );
        SwiftReader aReader = new SwiftReader( aStream, SwiftOptions.Default );

        // Booked data is read with type 0, and non-booked data with 942 as described in the
        // remarks.
        return new SwiftStatementReader( aReader, 0 );
      }
    }


    /// <summary>
    /// The buffer that contains booked transactions.
    /// </summary>
    /// <remarks>
    /// <para>FinByteBuffer.Bytes contains the byte data.</para>
    /// </remarks>
    public FinByteBuffer BookedTransBuffer
    {
      get
      {
        return m_aBookedTransBuffer;
      }
    }


    /// <summary>
    /// Returns a reader of non-booked transactions after execution.
    /// </summary>
    /// <remarks>
    /// <para>The data is read as a SWIFT MT942 statement.</para>
    /// </remarks>
    public SwiftStatementReader NonbookedTrans
    {
      get
      {
        if ( m_aNonbookedTransBuffer == null )
          return null;

        MemoryStream s = new MemoryStream( m_aNonbookedTransBuffer.Bytes, 
          m_aNonbookedTransBuffer.Offset, m_aNonbookedTransBuffer.Length, false );
        SwiftReader r = new SwiftReader( s, SwiftOptions.Default );

        return new SwiftStatementReader( r, 942 );
      }
    }


    /// <summary>
    /// The buffer that contains non-booked transactions.
    /// </summary>
    /// <remarks>
    /// <para>FinByteBuffer.Bytes contains the byte data.</para>
    /// </remarks>
    public FinByteBuffer NonbookedTransBuffer
    {
      get
      {
        return m_aNonbookedTransBuffer;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Appends data to be returned after execution.
    /// </summary>
    protected override void OnExecuteComplete()
    {
      // The response may span several segments. Their data is concatenated in segment order. The
      // buffer of the first segment becomes the accumulator and is extended in place.
      foreach ( FinSegment s in this.ResponseSegments )
      {
        // Element 2 carries booked transactions and element 3 non-booked ones. Either may be
        // absent in a segment.
        FinByteBuffer aBookedTransBuffer = s.GetBinaryElement( 2, 1 );
        if ( aBookedTransBuffer != null )
        {
          if ( m_aBookedTransBuffer == null )
            m_aBookedTransBuffer = aBookedTransBuffer;
          else
            m_aBookedTransBuffer.AppendByteBuffer( aBookedTransBuffer );
        }

        FinByteBuffer aNonbookedTransBuffer = s.GetBinaryElement( 3, 1 );
        if ( aNonbookedTransBuffer != null )
        {
          if ( m_aNonbookedTransBuffer == null )
            m_aNonbookedTransBuffer = aNonbookedTransBuffer;
          else
            m_aNonbookedTransBuffer.AppendByteBuffer( aNonbookedTransBuffer );
        }
      }
    }


    protected override bool InsertScrollRef( string sScrollRef )
    {
      if ( sScrollRef == null )
        throw new ArgumentNullException();

      // A scroll reference must be 1 to 35 characters. It goes into element 7 of the order
      // segment.
      if ( sScrollRef.Length == 0 || sScrollRef.Length > 35 )
        throw new ArgumentOutOfRangeException();

	    OrderSegment.SetStringElement( 7, 1, sScrollRef );
      return true;
    }

    private FinByteBuffer m_aBookedTransBuffer;
    private FinByteBuffer m_aNonbookedTransBuffer;
    #endregion
  }
}
