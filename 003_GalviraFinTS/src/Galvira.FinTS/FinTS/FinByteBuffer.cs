/*
 * Keeps a growable byte sequence as a window (offset plus length) over a backing array, used to
 * build and join raw data. Each append first calls _Ensure with the length it will need. When that
 * is larger than the capacity, _Realloc allocates the needed size plus Reserve, copies only the
 * live bytes and resets the offset to zero. The constructors that take an array share the caller's
 * array without copying until the first reallocation, so indexer writes reach the caller's array.
 * ToArray and Clone return separate copies.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.FinTS
{
  /// <summary>
  /// FinTS internal creation and concatenation buffer class.
  /// </summary>
  public class FinByteBuffer
  {
    public FinByteBuffer()
    {
      // Field initializers run before this body, so the starting capacity is the default reserve
      // of 512 bytes.
      m_nCapacity = m_nReserve;
      m_vbBytes = new byte[ m_nCapacity ];
    }


    public FinByteBuffer( int nInitialCapacity )
    {
      if ( nInitialCapacity < 0 )
        throw new ArgumentOutOfRangeException();

      m_nCapacity = nInitialCapacity;
      // A zero capacity leaves the array unallocated; the first append still works because any
      // positive required size exceeds zero and triggers a reallocation.
      if ( m_nCapacity > 0 )
      {
        m_vbBytes = new byte[ m_nCapacity ];
      }
    }


    public FinByteBuffer( byte[] vbBytes, int nOffset, int nLength )
    {
      if ( vbBytes == null )
        throw new ArgumentNullException();

      if ( nOffset < 0 || nLength < 0 || nOffset + nLength > vbBytes.Length )
        throw new ArgumentOutOfRangeException();

      m_vbBytes = vbBytes;
      m_nOffset = nOffset;
      m_nLength = nLength;
      // Capacity equals the window length, so the first append always reallocates and detaches
      // this buffer from vbBytes.
      m_nCapacity = nLength;
    }


    public FinByteBuffer( byte[] vbBytes )
    {
      if ( vbBytes == null )
        throw new ArgumentNullException();

      m_vbBytes = vbBytes;
      m_nOffset = 0;
      m_nLength = vbBytes.Length;
      m_nCapacity = m_nLength;
    }


    public byte[] Bytes
    {
      get
      {
        // This is the raw backing array: valid data begins at Offset, not necessarily at index 0,
        // and spans Length bytes.
        return m_vbBytes;
      }
    }


    public byte this[ int i ]
    {
      get
      {
        if ( i < 0 || i >= m_nLength )
          throw new ArgumentOutOfRangeException();

        return m_vbBytes[ m_nOffset + i ];
      }
      set
      {
        if ( i < 0 || i >= m_nLength )
          throw new ArgumentOutOfRangeException();

        m_vbBytes[ m_nOffset + i ] = value;
      }
    }


    public int Offset
    {
      get
      {
        return m_nOffset;
      }
    }


    public int Length
    {
      get
      {
        return m_nLength;
      }
      set
      {
        if ( value < 0 )
          throw new ArgumentOutOfRangeException();

        if ( value > m_nLength )
        {
          // Growth within the existing capacity exposes stale bytes from earlier content, which is
          // why the loop below zero-fills them.
          _Ensure( value );

          // clear the added bytes
          for ( int i=m_nLength; i<value; i++ )
          {
            m_vbBytes[ m_nOffset + i ] = 0;
          }
        }
        m_nLength = value;
      }
    }


    public int Capacity
    {
      get
      {
        return m_nCapacity;
      }
      set
      {
        if ( value < 0 )
          throw new ArgumentOutOfRangeException();

        // The capacity only grows: a value at or below the current capacity is ignored, and a
        // larger one ends up as value plus Reserve.
        _Ensure( value );
      }
    }


    public int Reserve
    {
      get
      {
        return m_nReserve;
      }
      set
      {
        if ( value <= 0 )
          throw new ArgumentOutOfRangeException();

        m_nReserve = value;
      }
    }


    public void AppendByte( byte b )
    {
      _Ensure( m_nLength + 1 );
      m_vbBytes[ m_nOffset + m_nLength++ ] = b;
    }


    public void AppendBytes( byte b, int nCount )
    {
      if ( nCount < 0 )
        throw new ArgumentOutOfRangeException();

      _Ensure( m_nLength + nCount );

      while ( nCount > 0 )
      {
        m_vbBytes[ m_nOffset + m_nLength++ ] = b;
        nCount--;
      }
    }


    public void AppendByteArray( byte[] vbBytes, int nOffset, int nLength )
    {
      if ( vbBytes == null )
        throw new ArgumentNullException();

      if ( nOffset < 0 || nLength < 0 || nOffset + nLength > vbBytes.Length )
        throw new ArgumentOutOfRangeException();

      _Ensure( m_nLength + nLength );

      Buffer.BlockCopy( vbBytes, nOffset, m_vbBytes, m_nOffset + m_nLength, 
        nLength );
      m_nLength += nLength;
    }


    public void AppendByteArray( byte[] vbBytes )
    {
      AppendByteArray( vbBytes, 0, vbBytes.Length );
    }


    public void AppendByteBuffer( FinByteBuffer aByteBuffer )
    {
      if ( aByteBuffer == null )
        throw new ArgumentNullException();

      _Ensure( m_nLength + aByteBuffer.m_nLength );

      Buffer.BlockCopy( aByteBuffer.m_vbBytes, aByteBuffer.m_nOffset,
        m_vbBytes, m_nOffset + m_nLength, aByteBuffer.m_nLength );
      m_nLength += aByteBuffer.m_nLength;
    }


    public void AppendString( string s )
    {
      if ( s == null )
        throw new ArgumentNullException();

      _Ensure( m_nLength + s.Length );

      for ( int i=0; i<s.Length; i++ )
        m_vbBytes[ m_nOffset + m_nLength++ ] = (byte)s[ i ];
    }


    public void AppendInteger( int i, int nLength )
    {
      if ( nLength < 0 )
        throw new ArgumentOutOfRangeException();

      _Ensure( m_nLength + nLength );

      // Writes the least significant byte first; for example i = 0x1234 with nLength 3 appends
      // 0x34, 0x12, 0x00.
      while ( nLength > 0 )
      {
        m_vbBytes[ m_nOffset + m_nLength++ ] = (byte)( i & 0xFF );
        i >>= 8;
        nLength--;
      }
    }


    public int AppendByteStream( Stream aStream, int nLength )
    {
      if ( aStream == null )
        throw new ArgumentNullException();

      if ( nLength < 0 || nLength == Int32.MaxValue )
        throw new ArgumentOutOfRangeException();

      _Ensure( m_nLength + nLength );

      int nRead, nLeft = nLength;

      while ( nLeft > 0 )
      {
        nRead = aStream.Read( m_vbBytes, m_nOffset + m_nLength, nLeft );
        // A zero read means the stream has ended, so the loop stops and the return value reports
        // the shorter count.
        if ( nRead == 0 )
          break;

        m_nLength += nRead;
        nLeft -= nRead;
      }

      // return actually read bytes
      return nLength - nLeft;
    }


    public byte[] ToArray()
    {
      byte[] vbArray = new byte[ m_nLength ];

      if ( m_nLength > 0 )
        Buffer.BlockCopy( m_vbBytes, m_nOffset, vbArray, 0, m_nLength );

      return vbArray;
    }


    public override string ToString()
    {
      StringBuilder s = new StringBuilder( m_nLength );

      for ( int i=0; i<m_nLength; i++ )
        s.Append( (char)m_vbBytes[ m_nOffset + i ] );

      return s.ToString();
    }


    public string ToString( Encoding aEncoding )
    {
      return aEncoding.GetString( m_vbBytes, m_nOffset, m_nLength );
    }


    public FinByteBuffer Clone()
    {
      byte[] vbBytes = ToArray();
      return new FinByteBuffer( vbBytes );
    }


    private int m_nReserve = 512;
    // reserve for dynamic reallocation


    private void _Ensure( int nCapacity )
    {
      if ( nCapacity > m_nCapacity )
        _Realloc( nCapacity );
    }


    private void _Realloc( int nCapacity )
    {
      int nNewCapacity;

      // Caps the new size so that adding the reserve cannot overflow Int32.
      if ( nCapacity >= Int32.MaxValue - m_nReserve )
        nNewCapacity = Int32.MaxValue;
      else
        nNewCapacity = nCapacity + m_nReserve;

      byte[] vbBytes = new byte[ nNewCapacity ];
      if ( m_nLength > 0 )
        Buffer.BlockCopy( m_vbBytes, m_nOffset, vbBytes, 0, m_nLength );

      m_nCapacity = nNewCapacity;
      m_vbBytes = vbBytes;
      // The copy places the data at index 0, so the offset must reset to keep indexing consistent.
      m_nOffset = 0;
    }


    private int m_nCapacity;
    private byte[] m_vbBytes;
    private int m_nOffset;
    private int m_nLength;
  }
}
