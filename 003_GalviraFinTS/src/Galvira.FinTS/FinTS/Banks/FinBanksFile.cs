using System;
using System.IO;
using System.Text;
using System.Collections;

namespace Galvira.FinTS.Banks
{
  /// <summary>
  /// A complete list of bank institutes in Germany.
  /// </summary>
  /// <remarks>
  /// <para>This class serves as a container for bank institute information in a compact 
  /// in-memory data format. You can load a binary file version from disk via the <see cref="Load"/> 
  /// method. You can save a binary version to disk via the <see cref="SaveAs"/> method. 
  /// In addition, you can convert a Bundesbank data file via the <see cref="LoadBundesbankFile"/> 
  /// method. You can access the information via the <see cref="FindBank"/> and FindServer methods.</para>
  /// </remarks>
  public class FinBanksFile : ICollection
  {
    #region Construction

    /// <summary>
    /// Constructor.
    /// </summary>
    public FinBanksFile()
    {
    }
    #endregion

    #region Properties

    /// <summary>
    /// Returns the (total) number of bank institutes.
    /// </summary>
    public int Count
    {
      get
      {
        return m_vBanks.Count;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Clears all information from this instance.
    /// </summary>
    public void Clear()
    {
      m_vBanks.Clear();
      m_vStrings.Clear();
      m_vServers.Clear();
      m_nMaxStringID = 0;
      m_nMaxServerID = 0;
    }


    public void CopyTo( Array vArray, int nIndex )
    {
      m_vBanks.CopyTo( vArray, nIndex );
    }


    public IEnumerator GetEnumerator()
    {
      return m_vBanks.GetEnumerator();
    }


    bool ICollection.IsSynchronized
    {
      get
      {
        return m_vBanks.IsSynchronized;
      }
    }


    object ICollection.SyncRoot
    {
      get
      {
        return m_vBanks.SyncRoot;
      }
    }


    /// <summary>
    /// Inserts a bank institute to the list.
    /// </summary>
    /// <param name="aBank">Bank institute information to insert.</param>
    public void AddBank( FinBanksInfo aBank )
    {
      if ( aBank == null )
        throw new ArgumentNullException();

      // Only a bank created for this file and carrying a bank code may be added. The code is the
      // sort key every lookup depends on.
      if (aBank.BanksFile != this || aBank.BankCode == null)
        throw new ArgumentException();

      // The WasAdded flag stops the same instance from being inserted twice.
      if (aBank.WasAdded)
        throw new InvalidOperationException();

      // m_vBanks stays sorted by bank code, and all lookups binary-search it with the code string
      // as key. Every insertion must therefore keep that order.
      int iPos = m_vBanks.BinarySearch( 0, m_vBanks.Count, aBank.BankCode, null );
      // A bank with an existing code replaces the stored entry, so the list never holds two
      // entries for one code.
      if (iPos >= 0)
        m_vBanks[iPos] = aBank;
      else
        m_vBanks.Insert(~iPos, aBank);
      aBank.WasAdded = true;
    }


    /// <summary>
    /// Finds a bank institute.
    /// </summary>
    /// <param name="sBankCode">The bank code of the bank institute to find.</param>
    /// <returns>Returns the bank institute, or returns <b>null</b> if no bank institute was found
    /// with the specified bank code.</returns>
    public FinBanksInfo FindBank( string sBankCode )
    {
      // Null or empty codes return null without searching.
      if ( sBankCode == null || sBankCode == String.Empty )
        return null;

      int iPos = m_vBanks.BinarySearch(0, m_vBanks.Count, sBankCode, null);
      return iPos >= 0 ? ((FinBanksInfo) m_vBanks[iPos]) : null;
    }


    /// <summary>
    /// Removes a bank institute.
    /// </summary>
    /// <param name="sBankCode">The bank code of the the bank institute to remove.</param>
    public void RemoveBank( string sBankCode )
    {
      // Only the bank entry is removed. Strings and servers it referenced stay in their tables.
      if ( sBankCode == null || sBankCode == String.Empty )
        return;

      int i = m_vBanks.BinarySearch( 0, m_vBanks.Count, sBankCode, null );
      if (i >= 0)
        m_vBanks.RemoveAt( i );
    }


    /// <summary>
    /// Finds the server of a bank institute.
    /// </summary>
    /// <param name="sBankCode">The bank code of the bank institute
    /// to find the server element of.</param>
    /// <returns>Returns the server of a bank institute, 
    /// or returns <b>null</b> if no bank institute with the specified bank code was found.</returns>
    public FinBanksServer FindServer( string sBankCode )
    {
      FinBanksInfo aBank = this.FindBank( sBankCode );
      return aBank != null ? aBank.Server : null;
    }


    /// <summary>
    /// Loads data of the German Bundesbank bank code text file.
    /// </summary>
    /// <param name="sFilename">The name of the Bundesbank file to load bank information from.</param>
    /// <remarks>
    /// <para>Only main office lines are read. Returns false if the file does not exist or 
    /// does not have the expected format.</para>
    /// </remarks>
    public bool LoadBundesbankFile( string sFilename )
    {
      if ( sFilename == null )
        throw new ArgumentNullException();
      if ( sFilename == String.Empty )
        throw new ArgumentException();

      // A missing file returns false rather than throwing. Null or empty names still throw.
      if ( !File.Exists( sFilename ) )
        return false;

      TextReader aReader = null;
      try
      {
        // The file is read as code page 1252, the same encoding used for the binary format.
        aReader = new StreamReader( sFilename, g_aEncoding );

        for ( ;; )
        {
          string sLine = aReader.ReadLine();
          if ( sLine == null )
            break;

          // Every record line must be exactly 168 characters. Any other length ends the load with
          // false, and banks already merged from earlier lines remain.
          if ( sLine.Length != 168 )
            return false;

          // A '1' at index 8 marks a main office line. Other lines are skipped.
          if ( sLine[ 8 ] == '1' )
          {
            // only main offices are taken

            FinBanksInfo aBank = null;

            // The first 8 characters are the bank code and the sort key.
            string sBankCode = sLine.Substring( 0, 8 );

            // A bank that is already known is updated in place. Loading a newer file therefore
            // overwrites name and BIC without creating duplicates.
            int iPos = m_vBanks.BinarySearch( 0, m_vBanks.Count, sBankCode, null );
            if ( iPos >= 0 )
              aBank = (FinBanksInfo)m_vBanks[ iPos ];
            else
            {
              aBank = new FinBanksInfo( this );
              aBank.BankCode = sBankCode;
              this.AddBank( aBank );
            }

            // The name is read from a 27-character field at index 107 and the BIC from an
            // 11-character field at index 139. TrimEnd with an empty array strips trailing
            // whitespace.
            aBank.BankName = sLine.Substring( 107, 27 ).TrimEnd( new char[0] );
            aBank.BIC = sLine.Substring( 139, 11 ).TrimEnd( new char[0] );
          }
        }
      }
      catch
      {
        // Any exception, including I/O errors and errors from AddBank, is reported as false.
        return false;
      }
      finally
      {
        if ( aReader != null )
          aReader.Close();
      }

      return true;
    }


    /// <summary>
    /// Loads binary data into memory.
    /// </summary>
    /// <param name="sFilename">The name of the binary FinBanksFile instance to load.</param>
    public void Load( string sFilename ) 
    {
      if ( sFilename == null ) throw new ArgumentNullException();
      if ( sFilename == String.Empty ) throw new ArgumentException();

      // Load does not call Clear first. Records are merged into whatever this instance already
      // holds.
      using ( FileStream aFile = File.OpenRead( sFilename  ) )
      {
        byte[] vbBuffer = new byte[4096];

        if ( aFile.Read( vbBuffer, 0, FILEPREAMBLE.Length ) != FILEPREAMBLE.Length )
          throw new ApplicationException();

        if ( Encoding.ASCII.GetString( vbBuffer, 0, FILEPREAMBLE.Length ) != FILEPREAMBLE )
          throw new ApplicationException();

        // Each record starts with a big-endian word. The top 4 bits are the tag, and the low 12
        // bits are the total record length including these 2 bytes. Example: 0x1234 gives tag
        // 0x1000 and length 0x234 = 564. The maximum of 4095 fits the 4096-byte buffer.
        while ( aFile.Read( vbBuffer, 0, 2 ) == 2 )
        {
          // decode 2 byte record tag + length
          ushort nWord = FinBanksFile.DecodeWord( vbBuffer, 0 );
          FinBanksRecordTag aTag = (FinBanksRecordTag)( nWord & 0xf000 );
          int nLength = (int)( nWord & 0x0FFF );

          // read rest of record
          aFile.Read( vbBuffer, 2, nLength - 2 );

          switch ( aTag )
          {
          case FinBanksRecordTag.String:
            {
              // String record layout: the ID word at offset 2, then the text bytes from offset 4
              // up to the record length.
              ushort nID = FinBanksFile.DecodeWord( vbBuffer, 2 );
              string sValue = g_aEncoding.GetString( vbBuffer, 4, nLength - 4 );
              // new string instance
              m_vStrings.Add( nID, sValue );
              // Tracking the highest loaded ID makes later AddString calls allocate IDs above
              // every loaded one.
              if ( nID > m_nMaxStringID ) m_nMaxStringID = nID;
              break;
            }

          case FinBanksRecordTag.Bank:
            {
              FinBanksInfo aBank = new FinBanksInfo( this );
              aBank.Decode( vbBuffer, 0, nLength );
              // Bank records go through AddBank, so a later record with the same code replaces an
              // earlier one.
              this.AddBank( aBank );
                          
              break;
            }
          case FinBanksRecordTag.Server:
            {
              FinBanksServer aServer = new FinBanksServer( this );
              aServer.Decode( vbBuffer, 0, nLength );
              m_vServers.Add( aServer.ServerID, aServer );
              if ( aServer.ServerID > m_nMaxServerID ) m_nMaxServerID = aServer.ServerID;
              break;
            }

          default:
            // An unknown tag aborts the load. Records read before it stay in memory.
            throw new ApplicationException();
          }
        }
      }
    }


    /// <summary>
    /// Saves binary data of this instance to a file on disk.
    /// </summary>
    /// <param name="sFilename">The name of the binary FinBanksFile instance to save to.</param>
    public void SaveAs( string sFilename ) 
    {
      if ( sFilename == null ) throw new ArgumentNullException();
      if ( sFilename == String.Empty ) throw new ArgumentException();

      using ( FileStream aFile = File.Create( sFilename ) )
      {
        byte[] vbBuffer = new byte[4096];
        int nLength;

        byte[] vbPreamble = Encoding.ASCII.GetBytes( FILEPREAMBLE );
        aFile.Write( vbPreamble, 0, vbPreamble.Length );

        // Records are written strings first, then banks, then servers. The file starts with the
        // same preamble Load checks.
        foreach ( DictionaryEntry aEntry in m_vStrings )
        {
          ushort nID = (ushort)aEntry.Key;
          string sValue = (string)aEntry.Value;

          byte[] vbValue = g_aEncoding.GetBytes( sValue );
          int nValue = vbValue.Length;

          // The length counts the text bytes plus the 4 header bytes. Example: 6 text bytes give a
          // length of 10.
          nLength = nValue + 4;
          FinBanksFile.EncodeWord( (ushort)nLength, vbBuffer, 0 );
          FinBanksFile.EncodeWord( nID, vbBuffer, 2 );

          Buffer.BlockCopy( vbValue, 0, vbBuffer, 4, nValue );
          
          aFile.Write( vbBuffer, 0, nLength );
        }

        foreach ( FinBanksInfo aBank in m_vBanks )
        {
          nLength = aBank.Encode( vbBuffer, 0 );
          aFile.Write( vbBuffer, 0, nLength );
        }

        foreach ( FinBanksServer aServer in m_vServers.Values )
        {
          nLength = aServer.Encode( vbBuffer, 0 );
          aFile.Write( vbBuffer, 0, nLength );
        }
      }
    }
    #endregion

    #region Internal

    /// <summary>
    /// ID 0 means "no string". An unknown ID also yields null, because the Hashtable indexer
    /// returns null for missing keys.
    /// </summary>
    internal String FindString( ushort nStringID )
    {
      if ( nStringID == 0 )
        return null;

      return (string)m_vStrings[ nStringID ];
    }


    /// <summary>
    /// Null or empty strings map to ID 0. Equal text reuses its existing ID through a linear scan,
    /// so each distinct string is stored once.
    /// </summary>
    internal ushort AddString( String sString )
    {
      if ( sString == null || sString == String.Empty )
        return 0;

      foreach ( DictionaryEntry aEntry in m_vStrings )
      {
        if ( (string)aEntry.Value == sString )
        {
          return (ushort)aEntry.Key;
        }
      }

      ushort nID = ++m_nMaxStringID;
      m_vStrings.Add( nID, sString );

      return nID;
    }


    internal FinBanksServer FindServer( ushort nServerID )
    {
      if ( nServerID == 0 )
        return null;

      return (FinBanksServer)m_vServers[ nServerID ];
    }


    /// <summary>
    /// A server matching an existing one per IsSameServerAs gets that server's ID. Otherwise the
    /// next ID is assigned and written into the server.
    /// </summary>
    internal ushort AddServer( FinBanksServer aServer )
    {
      if ( aServer == null )
        return 0;

      foreach ( DictionaryEntry aEntry in m_vServers )
      {
        if ( aServer.IsSameServerAs( (FinBanksServer)aEntry.Value ) )
        {
          return (ushort)aEntry.Key;
        }
      }

      ushort nID = ++m_nMaxServerID;
      aServer.ServerID = nID;

      m_vServers.Add( nID, aServer );

      return nID;
    }


    /// <summary>
    /// Big-endian: bytes 0x12, 0x34 give 0x1234 = 4660. EncodeWord writes the same order.
    /// </summary>
    static internal ushort DecodeWord( Byte[] vbBuffer, int nOffset )
    {
      return (ushort)( ( vbBuffer[ nOffset ] << 8 ) + vbBuffer[ nOffset + 1 ] );
    }


    static internal void EncodeWord( ushort n, Byte[] vbBuffer, int nOffset )
    {
      vbBuffer[ nOffset ] = (Byte)( n >> 8 );
      vbBuffer[ nOffset + 1 ] = (Byte)( n & 0xff );            
    }
    #endregion

    #region Data members

    /// <summary>
    /// The list is preallocated for a few thousand entries to avoid repeated growth while loading.
    /// </summary>
    private ArrayList    m_vBanks = new ArrayList(4000);
    private Hashtable    m_vStrings = new Hashtable();
    private Hashtable m_vServers = new Hashtable();

    const string          FILEPREAMBLE = "Galvira.FinBanks.dat\r\n";

    static Encoding g_aEncoding = Encoding.GetEncoding( 1252 );

    private ushort m_nMaxStringID = 0;
    private ushort m_nMaxServerID = 0;
    #endregion
  }
}
