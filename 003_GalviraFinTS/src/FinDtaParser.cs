using System;
using System.Collections;
using System.IO;
using System.Text;
using Galvira.Swift;


namespace Galvira.FinTS
{
    /// <summary>
    /// This class parses a DTAUS0 buffer and creates the corresponding remittances.
    /// DTAUS is the obsolete bulk file format used by German banks until 2008.
    /// A "DTAUS0" buffer contains one or more "Auftragsdatei", one each per destination bank account.
    /// The "Auftragsdatei" formats are described in chapter 4 of the obsolete DFÜ Abkommen 2001.
    /// </summary>
    /// <seealso cref="FinDtaBuilder"/>

    public class FinDtaParser : FinDtaBase
    {
        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <exception cref="ArgumentNullException">aDtausBuffer is null</exception>
        /// <exception cref="ArgumentException">Wrong buffer length</exception>

        public FinDtaParser ( FinByteBuffer aDtausBuffer, int nHandbookVersion )
            : base ( nHandbookVersion )
        {
            if ( aDtausBuffer == null ) throw new ArgumentNullException();
            // The buffer must hold whole 128-byte segments. For example, 256 bytes pass and 300
            // bytes fail. A zero-length buffer also passes, and the parser then reports end of
            // data at once.
            if ( ( aDtausBuffer.Length & 127 ) != 0 ) throw new ArgumentException();

            m_vbDtausData = aDtausBuffer.Bytes;
            m_nCurrentOffset = aDtausBuffer.Offset;
            // m_nFinalOffset is exclusive. Every read and skip is bounded by it rather than by the
            // array length, so the parser stays inside the slice given by Offset and Length.
            m_nFinalOffset = m_nCurrentOffset + aDtausBuffer.Length;
        }


        /// <summary>
        /// Return the record type of the next data record to be parsed.
        /// </summary>
        /// <remarks>
        /// Will return <see cref="char.MinValue"/> if all buffer data have been parsed.
        /// </remarks>

        public char RecordType
        {
            get
            {
                // The first four bytes of every record hold its length, so the type letter is the
                // fifth byte.
                return ( m_nCurrentOffset == m_nFinalOffset ) ? char.MinValue
                    : (char) m_vbDtausData [ m_nCurrentOffset + 4 ];
            }
        }


        /// <summary>
        /// Return the record size (number of bytes) of the next data record to be parsed.
        /// </summary>
        /// <remarks>
        /// Will return zero if all buffer data have been parsed.
        /// </remarks>

        public int RecordSize
        {
            get
            {
                // Parses the four-digit length field without moving the position. Non-digit bytes
                // raise BadFormat even from this getter.
                return ( m_nCurrentOffset == m_nFinalOffset ) ? 0 : (int) _GetNum ( m_nCurrentOffset, 4 );
            }
        }

            
        /// <summary>
        /// Return the ordering customer account of the DTAUS record last A record read.
        /// </summary>
        /// <remarks>
        /// Will return null until <see cref="ReadRecordA"/> has been called.
        /// </remarks>

        public FinAcct OrderingCustAcct
        {
            get { return (FinAcct) m_aOrderingCustAcct; }
        }


        /// <summary>
        /// Return the DTAUS type of the DTAUS record last A record read.
        /// </summary>

        public DtausType Type
        {
            get { return m_nDtausType; }
        }


        /// <summary>
        /// Return the build date from the DTAUS record last A record read.
        /// </summary>

        public DateTime BuildDate
        {
            get { return (DateTime) m_tBuildDate; }
        }


        /// <summary>
        /// Return the reference number from the DTAUS record last A record read.
        /// </summary>

        public string ReferenceNo
        {
            get { return m_sReferenceNo; }
        }

        /// <summary>
        /// Stays DateTime.MinValue unless the last A record carried an execution date.
        /// </summary>
        public DateTime ScheduleDate
        {
            get { return (DateTime) m_tScheduleDate; }
        }

        /// <summary>
        /// Parse the next A record.
        /// </summary>
        /// <returns>
        /// true if record was parsed successfully;
        /// false if all buffer data have been parsed.
        /// </returns>
        /// <exception cref="FinDtaException">A formatting error has been detected.</exception>
        
        public bool ReadRecordA ()
        {
            if ( m_nCurrentOffset == m_nFinalOffset ) return false;
            // Clears the previous logical file's header values and running counts. This way the
            // E-record check covers only the C records that follow this A record.
            Reset();

            // An A record is fixed at 128 bytes: the fields read below are
            // 4+1+2+8+8+27+6+4+10+10+15+8+24+1. This leaves the position on the next segment
            // boundary.
            if ( _ReadNum ( 4 ) != 128 ) throw new FinDtaException ( FinDtaExceptionCode.BadRecordLength );

            if ( _ReadChar() != 'A' ) throw new FinDtaException ( FinDtaExceptionCode.WrongRecord );

            switch ( _ReadAlpha ( 2 ) )
            {
            case "GK":  m_nDtausType = DtausType.CustomerCredit; break;
            case "LK":  m_nDtausType = DtausType.CustomerDebit; break;
            case "GB":  m_nDtausType = DtausType.BankCredit; break;
            case "LB":  m_nDtausType = DtausType.BankDebit; break;
            default:    throw new FinDtaException ( FinDtaExceptionCode.BadFormat );
            }

            string sCustomerBankCode = _ReadNumString ( 8 );        // Bankleitzahl des Auftraggebers

            // Skipped without checking that the bytes are digits.
            _SkipNum ( 8 );

            string sCustomerName = _ReadAlpha ( 27 );               // Name des Auftraggebers

            // Two-digit years are taken as 20YY. For example, "311207" gives 31 Dec 2007 and
            // "000000" gives DateTime.MinValue.
            m_tBuildDate = _ReadDate ( DateFormat.DDMMYY );         // Datum der Erstellung

            _SkipAlpha ( 4 );                                       // reserviert

            string sCustomerAcctNo2 = _ReadNumString ( 10 );        // Nummer des Kontos des Auftraggebers

            m_sReferenceNo = _ReadNumString ( 10 );                 // Referenznummer

            _SkipAlpha ( 15 );                                      // reserviert

            // The blank test below reads a byte directly, so all eight bytes must be confirmed
            // present first.
            if ( m_nCurrentOffset + 8 > m_nFinalOffset ) throw new FinDtaException ( FinDtaExceptionCode.Truncated );

            // A blank first byte means no execution date, and m_tScheduleDate keeps the MinValue
            // set by Reset.
            if ( m_vbDtausData[ m_nCurrentOffset ] == (byte) ' ' )
            {
                _SkipAlpha(8);
            }
            else
            {
                // Optional: SEPA only
                // DDMMYYYY
                m_tScheduleDate = _ReadDate ( DateFormat.DDMMYYYY ); 
            }

            _SkipAlpha ( 24 );                                      // reserviert

            // Only '1' is accepted here, and the account built below always gets currency EUR.
            if ( _ReadChar() != '1' ) throw new FinDtaException ( FinDtaExceptionCode.BadFormat );

            m_aOrderingCustAcct = new FinAcct ( sCustomerAcctNo2, "280", sCustomerBankCode );
            m_aOrderingCustAcct.HolderName = sCustomerName;
            m_aOrderingCustAcct.Currency = "EUR";
            
            return true;
        }


        /// <summary>
        /// Parse the next C record.
        /// </summary>
        /// <returns>
        /// The next <see cref="FinRemitt"/> or null if all buffer data have been parsed.
        /// </returns>
        /// <exception cref="FinDtaException">A formatting error has been detected.</exception>
        
        public FinRemitt ReadRecordC ( out string sCustNumber )
        {
            sCustNumber = null;
            if ( m_nCurrentOffset == m_nFinalOffset ) return (FinRemitt) null;

            // Only an upper bound is enforced here. 622 is the base part of 187 bytes plus 15
            // extensions of 29 bytes each. The bytes actually consumed follow from the extension
            // count and the segment padding below.
            int nRecordLength = (int) _ReadNum ( 4 );
            if ( nRecordLength > 622 ) throw new FinDtaException ( FinDtaExceptionCode.BadRecordLength );

            if ( _ReadChar() != 'C' ) throw new FinDtaException ( FinDtaExceptionCode.WrongRecord );

            FinRemitt aResult = new FinRemitt();
            // The C record overwrites bank code, account number and holder name below, so it works
            // on a copy and leaves the A-record account intact for later records. This throws
            // NullReferenceException unless ReadRecordA has run since construction or Reset.
            aResult.OrderingCustAcct = (FinAcct) m_aOrderingCustAcct.Clone();
            aResult.PayeePayerAcct = new FinAcct ( null, "280", null );
            aResult.DtausReferenceNumber = m_sReferenceNo;

            ArrayList aPaymtPurpose = new ArrayList();
            
            // Read only so that the field is checked for digits and blanks; the value is
            // discarded.
            _ReadNumString ( 8 );

            aResult.PayeePayerAcct.BankCode = _ReadNumString ( 8 );     // Bankleitzahl des Zahlungsempfängers für die Gutschrift / des Zahlungspflichtigen für die Lastschrift (Zahlstelle)
            aResult.PayeePayerAcct.AcctNo = _ReadNumString ( 10 );      // Nr. des Kontos des Zahlungsempfängers für die Gutschrift / des Zahlungspflichtigen für die Lastschrift (Zahlstelle)

            // Eindeutige Identifikation des Zahlungsempfängers / -pflichtigen
            sCustNumber = _ReadNumString ( 13 );

            // Re-reads the 13-byte field just consumed, minus its first and last byte: it starts
            // 12 bytes back and takes 11. For example, "0123456789012" yields "12345678901".
            aResult.DtausCustNumber = Encoding.ASCII.GetString ( m_vbDtausData, m_nCurrentOffset - 12, 11 ).Trim();

            aResult.TextKey = _ReadNumString ( 2 );                     // Datei-Interner Datenbehälter / Schlüsselnummer
            aResult.TextKeyExt = _ReadNumString ( 3 );                  // Schlüsselergänzung

            _SkipAlpha ( 1 );                                           // reserviert

            _SkipNum ( 11 );                                            // reserviert

            // These replace the cloned A-record values. ReadDTAUS rejects the remittance if they
            // differ from the A record.
            aResult.OrderingCustAcct.BankCode = _ReadNumString ( 8 );   // Bankleitzahl des Zahlungsträgers (Zahlstelle)
            aResult.OrderingCustAcct.AcctNo = _ReadNumString ( 10 );    // Nr. des Kontos des Zahlungsträgers (Zahlstelle)

            long nAmount = _ReadNum ( 11 );                             // Betrag in Cent
            // The field holds cents, so 00000012345 becomes 123.45 EUR. The division is done in
            // decimal, so nothing is rounded.
            aResult.Amount = new SwiftAmt ( (decimal) nAmount / 100, "EUR" );

            _SkipAlpha ( 3 );                                           // reserviert

            aResult.PayeePayerName1 = _ReadAlpha ( 27 );           // Name des Kontoinhabers des Zahlungsempfängers für die Gutschrift / des Zahlungspflichtigen für die Lastschrift (Zahlstelle)

            _SkipAlpha ( 8 );                                      // Freifeld

            aResult.OrderingCustAcct.HolderName = _ReadAlpha ( 27 );    // Name des Zahlungsträgers (Zahlstelle)

            string sPaymtPurpose1 = _ReadAlpha ( 27 );
            // A blank purpose line trims to "" and is left out.
            if ( sPaymtPurpose1 != "" ) aPaymtPurpose.Add ( sPaymtPurpose1 );

            if ( _ReadChar() != '1' ) throw new FinDtaException ( FinDtaExceptionCode.BadFormat );

            _SkipAlpha ( 2 );                                           // reserviert

            // The base part ends here at byte 187, with 128 bytes in the first segment and 59 in
            // the second.
            int nTextCount = (int) _ReadNum ( 2 );                      // Anzahl der Ergänzungssatzteile (max. 15)
            if ( nTextCount > 15 ) throw new FinDtaException ( FinDtaExceptionCode.BadFormat );

            // Each extension is a 2-digit key followed by 27 bytes of text, 29 bytes in all.
            while ( nTextCount > 0 )
            {
                string sTextKey = _ReadNumString ( 2 );
                string sTextData = _ReadAlpha ( 27 );

                switch ( sTextKey )
                {
                case "01":
                    aResult.PayeePayerName2 = sTextData;
                    break;
                case "02":
                    aPaymtPurpose.Add ( sTextData );
                    break;
                case "03":
                    aResult.OrderingCustAcct.HolderName += sTextData;
                    break;
                default:
                    throw new FinDtaException ( FinDtaExceptionCode.BadFormat );
                }
                
                // An extension never straddles a segment boundary. When fewer than 29 bytes remain
                // in the current 128-byte segment, they are padding. After the base part 69 bytes
                // remain: two extensions fit and the last 11 bytes are skipped.
                int nLenTemp = 128 - ( m_nCurrentOffset & 127 );
                if ( nLenTemp < 29 ) _SkipAlpha ( nLenTemp );

                nTextCount--;
            }

            // Pads to the next 128-byte boundary so that RecordType finds the following record's
            // length and type where it expects them.
            if ( ( m_nCurrentOffset & 127 ) != 0 ) _SkipAlpha ( 128 - ( m_nCurrentOffset & 127 ) );

            aResult.PaymtPurpose = (string[]) aPaymtPurpose.ToArray ( typeof(string) );

            // The A record's execution date is copied onto every remittance, but only when one was
            // given.
            if ( m_tScheduleDate > DateTime.MinValue ) aResult.ScheduledDate = new SwiftDate ( m_tScheduleDate );

            // Feeds the totals that ReadRecordE checks. A blank payee account number or bank code
            // trims to "", which long.Parse rejects with FormatException rather than
            // FinDtaException.
            AddCount ( aResult.Amount.Value, long.Parse ( aResult.PayeePayerAcct.AcctNo ), long.Parse ( aResult.PayeePayerAcct.BankCode ) );
            return aResult;
       }


        /// <summary>
        /// Parse the next E record.
        /// </summary>
        /// <returns>
        /// true if record was parsed successfully;
        /// false if all buffer data have been parsed.
        /// </returns>
        /// <exception cref="FinDtaException">A formatting error has been detected.</exception>
        
        public bool ReadRecordE ()
        {
            if ( m_nCurrentOffset == m_nFinalOffset ) return false;
            // The E record is also fixed at 128 bytes: 4+1+5+7+13+17+17+13+51.
            if ( _ReadNum ( 4 ) != 128 ) throw new FinDtaException ( FinDtaExceptionCode.BadRecordLength );

            if ( _ReadChar() != 'E' ) throw new FinDtaException ( FinDtaExceptionCode.WrongRecord );

            _SkipAlpha ( 5 );                       // reserviert

            int nCount = (int) _ReadNum ( 7 );      // Anzahl der Datensätze A, C, D
            _SkipNum ( 13 );                        // reserviert
            // At most seventeen digits, so the sums stay well below long.MaxValue.
            long nAcctNoSum = _ReadNum ( 17 );
            long nBankCodeSum = _ReadNum ( 17 );
            long nAmount = _ReadNum ( 13 );
            _SkipAlpha ( 51 );                      // reserviert

            // The amount total is compared in cents: a TotalValue of 123.45 must appear as
            // 0000000012345.
            if ( nCount != TotalCount || nAcctNoSum != AcctNoSum || nBankCodeSum != BankCodeSum
                || nAmount != (long) ( TotalValue * 100 ) ) throw new FinDtaException ( FinDtaExceptionCode.BadChecksum );

            return true;
        }


        /// <summary>
        /// Create a COD style array of remittances from a DTAUS0 buffer.
        /// </summary>
        /// <param name="aDtaBuffer">The buffer to be parsed</param>
        /// <exception cref="ArgumentNullException">aDtaBuffer is null</exception>
        /// <exception cref="FinDtaException">A formatting error has been detected.</exception>

        public static FinRemitt[] ReadDTAUS ( FinByteBuffer aDtaBuffer )
        {
            if ( aDtaBuffer == null ) throw new ArgumentNullException();

            FinDtaParser aParser = new FinDtaParser ( aDtaBuffer, 2002 );
            ArrayList aResultList = new ArrayList();

            // Each logical file is an A record, any number of C records, then an E record. Parsing
            // stops at the first record not typed 'A', so a buffer that does not start with an A
            // record yields an empty array.
            while ( aParser.RecordType == 'A' )
            {
                // A records
                aParser.ReadRecordA();

                while ( aParser.RecordType == 'C' )
                {
                    // C records
                    string sCustNumber;
                    FinRemitt aNextRemitt = aParser.ReadRecordC ( out sCustNumber );

                    // Every C record must carry the same ordering bank code and account number as
                    // its A record.
                    if ( aNextRemitt.OrderingCustAcct.AcctNo != aParser.OrderingCustAcct.AcctNo
                        || aNextRemitt.OrderingCustAcct.BankCode != aParser.OrderingCustAcct.BankCode )
                            throw new FinDtaException ( FinDtaExceptionCode.BadFormat );

                    aResultList.Add ( aNextRemitt );
                }

                // E record
                aParser.ReadRecordE();
            }

            return (FinRemitt[]) aResultList.ToArray ( typeof(FinRemitt) );
        }


        /// <summary>
        /// Create a COD style array of remittances from a DTAUS0 file.
        /// </summary>
        /// <param name="sFileName">The file's path name</param>
        /// <exception cref="ArgumentNullException">sFileName is null</exception>
        /// <exception cref="ArgumentException">sFileName is an empty string</exception>
        /// <exception cref="IOException">An IO error occurred</exception>
        /// <exception cref="FinDtaException">A formatting error has been detected.</exception>

        public static FinRemitt[] ReadDTAUS ( string sFileName )
        {
            if ( sFileName == null ) throw new ArgumentNullException();
            if ( sFileName == "" ) throw new ArgumentException();

            // NOTE: FileStream.ReadByte is much too slow!
            FinByteBuffer aDtausBuffer = new FinByteBuffer();
            // 16384 is 128 × 128, so a full read keeps the 128-byte alignment. The check below
            // demands that alignment of every chunk, the last one included.
            byte[] vbInBuffer = new byte [ 16384 ];

            using ( FileStream aFile = File.OpenRead( sFileName ) )
            {
                while ( true )
                {
                    int nLength = aFile.Read ( vbInBuffer, 0, vbInBuffer.Length );
                    if ( nLength == 0 ) break;

                    if ( ( nLength & 127 ) != 0 ) throw new FinDtaException(FinDtaExceptionCode.BadFormat );

                    // Only the first chunk is checked for length "0128" and type 'A'. Such a chunk
                    // holds at least 128 bytes, so the five-byte read is in range. An empty file
                    // never reaches this check and yields an empty array.
                    if ( aDtausBuffer.Length == 0 )
                    {
                        string sPrefix = Encoding.ASCII.GetString ( vbInBuffer, 0, 5 );
                        if ( sPrefix != "0128A" ) throw new FinDtaException ( FinDtaExceptionCode.BadFormat );
                    }

                    aDtausBuffer.AppendByteArray ( vbInBuffer, 0, nLength );
                }
            }

            return ReadDTAUS ( aDtausBuffer );
        }


        /// <summary>
        /// Reset the current object state.
        /// </summary>
        public void Reset ()
        {
            m_aOrderingCustAcct = (FinAcct) null;
            m_nDtausType = DtausType.Null;
            m_tBuildDate = DateTime.MinValue;
            m_sReferenceNo = null;
            m_tScheduleDate = DateTime.MinValue;
            // Also clears the running counts that ReadRecordE compares against.
            ResetCount ();
        }



        //////// PRIVATE MEMBERS ////////


        private FinAcct m_aOrderingCustAcct = (FinAcct) null;
        private DtausType m_nDtausType = DtausType.Null;
        private DateTime m_tBuildDate = DateTime.MinValue;
        private string m_sReferenceNo = null;
        private DateTime m_tScheduleDate = DateTime.MinValue;

        private byte[] m_vbDtausData;               // DATUS0 Buffer
        private int m_nCurrentOffset;
        private int m_nFinalOffset;


        // All _ReadXxx() functions will throw FinDtaException ( Truncated ) if no data available


        private char _ReadChar()
        {
            if ( m_nCurrentOffset == m_nFinalOffset ) throw new FinDtaException ( FinDtaExceptionCode.Truncated );
            return (char) m_vbDtausData [ m_nCurrentOffset++ ];     // Return next data byte
        }


        private string _ReadAlpha ( int nLength )
        {
            if ( m_nCurrentOffset + nLength > m_nFinalOffset ) throw new FinDtaException ( FinDtaExceptionCode.Truncated );

            // Text fields are decoded as code page 1252, one character per byte.
            Encoding aDtaEncoding = Encoding.GetEncoding ( 1252 );
            string sResult = aDtaEncoding.GetString ( m_vbDtausData, m_nCurrentOffset, nLength );
            m_nCurrentOffset += nLength;

            // Leading and trailing blanks are padding, so an all-blank field comes back as "".
            sResult = sResult.Trim();
            return FinConvert.FromDta ( sResult );
        }


        private long _ReadNum ( int nLength )
        {
            // No bounds check is needed here because _GetNum performs it before reading.
            long nResult = _GetNum ( m_nCurrentOffset, nLength );           // Get value from buffer
            m_nCurrentOffset += nLength;                                    // Advance buffer position
            return nResult;
        }


        /// <summary>
        /// Accepts digits and blanks anywhere but trims only the ends: "  1234" gives "1234", while
        /// "12 34" stays as is. The position advances byte by byte, so after a BadFormat it is left
        /// inside the field.
        /// </summary>
        private string _ReadNumString ( int nLength )
        {
            if ( m_nCurrentOffset + nLength > m_nFinalOffset ) throw new FinDtaException ( FinDtaExceptionCode.Truncated );

            char[] vResultBuffer = new char [ nLength ];
            for ( int i = 0; i < nLength; i++ )
            {
                char ch = (char) m_vbDtausData [ m_nCurrentOffset++ ];      // Get next buffer byte & advance buffer pointer

                if ( ch != ' ' )
                    if ( ch < '0' || ch > '9' ) throw new FinDtaException(FinDtaExceptionCode.BadFormat );

                vResultBuffer [ i ] = ch;                                   // Copy buffer byte to intermediate buffer
            }
            
            string sResult = new string ( vResultBuffer );                  // Create string
            return sResult.Trim();                                          // Trim & return
        }


        /// <summary>
        /// The parts are read in place with _GetNum, which allows no blanks. The position moves
        /// only after all parts have parsed.
        /// </summary>
        private DateTime _ReadDate ( DateFormat nFormat )
        {
            int nLength, nBase, nYear, nMonth, nDay;

            switch ( nFormat )
            {
            case DateFormat.DDMMYY:                                         // ddmmyy
                nLength = 6;
                nBase = 2000;
                nYear = (int) _GetNum ( m_nCurrentOffset + 4, 2 );
                nMonth = (int) _GetNum ( m_nCurrentOffset + 2, 2 );
                nDay = (int) _GetNum ( m_nCurrentOffset, 2 );
                break;

            case DateFormat.YYMMDD:                                         // yymmdd
                nLength = 6;
                nBase = 2000;
                nYear = (int) _GetNum ( m_nCurrentOffset, 2 );
                nMonth = (int) _GetNum ( m_nCurrentOffset + 2, 2 );
                nDay = (int) _GetNum ( m_nCurrentOffset + 4, 2 );
                break;

            case DateFormat.DDMMYYYY:                                       // ddmmyyyy
                nLength = 8;
                nBase = 0;
                nYear = (int) _GetNum ( m_nCurrentOffset + 4, 4 );
                nMonth = (int) _GetNum ( m_nCurrentOffset + 2, 2 );
                nDay = (int) _GetNum ( m_nCurrentOffset, 2 );
                break;

            default:
                throw new ArgumentException();
            }

            m_nCurrentOffset += nLength;                                    // Advance buffer position

            // An all-zero field means no date. This check also keeps year 0 of DDMMYYYY away from
            // the DateTime constructor.
            if ( nDay == 0 && nMonth == 0 && nYear == 0 ) return DateTime.MinValue;

            DateTime aResult;
            try
            {
                // An impossible date such as "310299" (31 Feb 2099) throws from DateTime and is
                // reported as BadFormat.
                aResult = new DateTime ( nBase + nYear, nMonth, nDay );
            }
            catch
            {
                throw new FinDtaException ( FinDtaExceptionCode.BadFormat );
            }

            return aResult;
        }


        /// <summary>
        /// Skips do not inspect the skipped bytes.
        /// </summary>
        private void _SkipAlpha ( int nLength )
        {
            if ( m_nCurrentOffset + nLength > m_nFinalOffset ) throw new FinDtaException ( FinDtaExceptionCode.Truncated );
            m_nCurrentOffset += nLength;
        }


        private void _SkipNum ( int nLength )
        {
            if ( m_nCurrentOffset + nLength > m_nFinalOffset ) throw new FinDtaException ( FinDtaExceptionCode.Truncated );
            m_nCurrentOffset += nLength;
        }


        /// <summary>
        /// Reads digits at an absolute offset without moving the position. Only '0' to '9' pass; a
        /// blank raises BadFormat.
        /// </summary>
        private long _GetNum ( int nNumOffset, int nNumLength )
        {
            long nResult = 0;

            if ( nNumOffset + nNumLength > m_nFinalOffset ) throw new FinDtaException ( FinDtaExceptionCode.Truncated );

            while ( nNumLength > 0 )
            {
                char ch = (char) m_vbDtausData [ nNumOffset ];          // Get next buffer byte

                if ( ch < '0' || ch > '9' ) throw new FinDtaException ( FinDtaExceptionCode.BadFormat );

                nResult *= 10;
                nResult += ch - '0';

                nNumOffset++;
                nNumLength--;
            }

            return nResult;
        }
    }

    /// <summary>
    /// This class represents a bank message order builder.
    /// </summary>
    /// <remarks>
    /// The FinCustMsgBuilder class is used to build a FinOrder from bank business parameter data (BPD)
    /// and user specific parameter data (UPD) for a bank custom message ("Bankindividuelle Nachricht").
    /// Typically, your application would create an instance of this class with the constructor
    /// and use its <see cref="FinCustMsgBuilder.Build"/> method to build the order.
    /// <seealso cref="FinOrderBuilder"/>
    /// </remarks>

    public class FinCustMsgBuilder : FinOrderBuilder
    {
        /// <summary>
        /// Construct a new instance from bank's BPD set.
        /// </summary>
        /// <param name="aContact">Contact object for the PIN/TAN user or FinTS intermediary.</param>
        /// <exception cref="InvalidOperationException">Processing is not supported or missing resource.</exception>
        /// <exception cref="FinOrderBuilderException">
        /// The bank does not offer its bank custom message processing or the required bank parameter data are missing or invalid.
        /// </exception>

        public FinCustMsgBuilder ( FinContact aContact )
            : base ( aContact, FinAcctTypeClass.Giro )
        {
            FinOrderSegmentInfo[] vSegInfo = new FinOrderSegmentInfo[4];
            vSegInfo [ 0 ] = new FinOrderSegmentInfo ( "HKKDM", "HIKDMS", 5, 300 );
            vSegInfo [ 1 ] = new FinOrderSegmentInfo ( "HKKDM", "HIKDMS", 4, 220 );
            vSegInfo [ 2 ] = new FinOrderSegmentInfo ( "HKKDM", "HIKDMS", 3, 210 );
            vSegInfo [ 3 ] = new FinOrderSegmentInfo ( "HKKDM", "HIKDMS", 2, 201 );

            Init ( vSegInfo );
        }


        /// <summary>
        /// Return the maximum length of the message text.
        /// </summary>
        
        public int MaxLen
        {
            get { return GetIntegerParameter ( 1 ); }
        }


        /// <summary>
        /// Build an approved order for bank custom message processing.
        /// </summary>
        /// <param name="aOrderingCustAcct">The customer account with which the order will be approved.</param>
        /// <param name="sPlainTextMsg">Actual text of custom message.</param>
        /// <param name="sSubject">Subject of the custom message or null.</param>
        /// <param name="sRecipient">Recipient of the custom message or null.</param>
        /// <returns>An approved FinOrder object for the custom message.></returns>
        /// <exception cref="ArgumentNullException">sPlainTextMsg is null.</exception>
        /// <exception cref="ArgumentException">
        /// an argument in sPlainTextMsg, sSubject or sRecipient is invalid.
        /// </exception>
        /// <remarks>
        /// If sSubject is null, no subject will be sent.
        /// If sRecipient is null, no recipient will be sent.

        /// Typically, the order will then be passed to <see cref="FinContext.CurrentSession"/>.<see cref="FinSession.SendOrder"/>
        /// for transmission and the response returned by the bank will be parsed (ID-holder side)
        /// or approved (ID-grantor side).
        /// <seealso cref="FinOrder"/>
        /// <seealso cref="FinContext.CurrentSession"/>
        /// <seealso cref="FinSession.SendOrder"/>
        /// </remarks>
        
        public FinOrder Build ( FinAcct aOrderingCustAcct, string sPlainTextMsg, string sSubject, string sRecipient )
        {
            // A null text throws ArgumentNullException. Empty text, text over 2048 characters, and
            // a subject or recipient over 35 characters throw ArgumentException.
            if ( sPlainTextMsg == null ) throw new ArgumentNullException();
            
            // Use sPlainTextMsg.Length <= 2048 instead of "<= MaxLen"
            if ( sPlainTextMsg == "" || sPlainTextMsg.Length > 2048 || sSubject != null && sSubject.Length > 35 || sRecipient != null && sRecipient.Length > 35 ) throw new ArgumentException();

            FinSegment aOrderSegment = BuildOrderSegment ( aOrderingCustAcct );
            // Element positions shift with the segment version. Versions 4 and 5 put text at 3,
            // subject at 4 and recipient at 5. Version 3 puts currency at 3, text at 4, subject at
            // 5 and recipient at 6. Version 2 sends no recipient.
            int nDataElemIndex = 3;

            if ( aOrderSegment.Version < 4 )
                aOrderSegment.SetStringElement ( nDataElemIndex++, 1, aOrderingCustAcct.Currency );   // Currency Code

            aOrderSegment.SetStringElement( nDataElemIndex++, 1, sPlainTextMsg );        // Text

            if ( sSubject != null ) aOrderSegment.SetStringElement( nDataElemIndex, 1, sSubject );          // Betreff

            // The subject slot is counted even when no subject is sent, so the recipient keeps its
            // position.
            nDataElemIndex++;

            if ( aOrderSegment.Version >= 3 )
            {
                if ( sRecipient != null ) aOrderSegment.SetStringElement( nDataElemIndex, 1, sRecipient ); // Empfänger
                nDataElemIndex++;
            }

            FinOrder aOrder = new FinOrder ( aOrderSegment );
            return aOrder;
        }
    }

    /// <summary>
    /// This class represents a PIN change order builder.
    /// </summary>
    /// <remarks>
    /// The FinChangePinBuilder class is used to build a FinOrder from bank business parameter data (BPD)
    /// and user specific parameter data (UPD) for a change PIN/TAN form ("Erfassung der Persönlichen Geheimzahl").
    /// Typically, your application would create an instance of this class with the constructor
    /// and use its <see cref="FinChangePinBuilder.Build"/> method to build the order.
    /// <seealso cref="FinOrderBuilder"/>
    /// </remarks>

    public class FinChangePinBuilder : FinOrderBuilder
    {
        /// <summary>
        /// Build an approved order for PIN/TAN form processing.
        /// </summary>
        /// <param name="sNewPin">The requested new PIN to be set.</param>
        /// <returns>An approved FinOrder object for the PIN/TAN form.</returns>
        /// <remarks>
        /// Typically, the order will then be passed to <see cref="FinContext.CurrentSession"/>.<see cref="FinSession.SendOrder"/>
        /// for transmission and the response returned by the bank will be parsed (ID-holder side)
        /// or approved (ID-grantor side).
        /// <seealso cref="FinOrder"/>
        /// <seealso cref="FinContext.CurrentSession"/>
        /// <seealso cref="FinSession.SendOrder"/>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="sNewPin"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="sNewPin"/> is of wrong length.</exception>

        public FinOrder Build ( string sNewPin )
        {
            if ( sNewPin == null ) throw new ArgumentNullException();

            // The PIN must be 1 to 99 characters long.
            if ( sNewPin.Length == 0 || sNewPin.Length > 99 ) throw new ArgumentException();

            FinSegment aOrderSegment = BuildOrderSegment();

            aOrderSegment.SetStringElement ( 2, 1, sNewPin );
            return new FinOrder ( aOrderSegment );
        }


        /// <summary>
        /// Construct a new instance from bank's BPD set.
        /// </summary>
        /// <param name="aContact">Contact object for the PIN/TAN user or FinTS intermediary.</param>
        /// <exception cref="InvalidOperationException">aContact is not for PIN/TAN processing.</exception>
        /// <exception cref="FinOrderBuilderException">
        /// The bank does not offer its PIN/TAN form processing or the required bank parameter data are missing or invalid.
        /// </exception>

        public FinChangePinBuilder ( FinContact aContact )
            : base ( aContact, FinAcctTypeClass.Giro )
        {
            // This runs after the base constructor, so any exception from the base constructor
            // comes first.
            if ( ! aContact.IsPinTan ) throw new InvalidOperationException();

            FinOrderSegmentInfo[] vSegInfo = new FinOrderSegmentInfo[2];
            vSegInfo [ 0 ] = new FinOrderSegmentInfo ( "HKPAE", "HIPAES", 1, 300 );
            vSegInfo [ 1 ] = new FinOrderSegmentInfo ( "DKPAE", "DIPAES", 1, 220 );

            Init ( vSegInfo );
        }
    }

    /// <summary>
    /// This class represents a standing order builder.
    /// </summary>
    /// <remarks>
    /// The FinCancelStoBuilder class is used to build a FinOrder from bank business parameter data (BPD)
    /// and user specific parameter data (UPD) for a cancel a standing order.
    /// Typically, your application would create an instance of this class with the constructor.
    /// <seealso cref="FinOrderBuilder"/>
    /// <seealso cref="FinStandingOrder"/>
    /// </remarks>

    public class FinCancelStoBuilder : FinStoBuilder
    {
        /// <summary>
        /// Construct a new instance from bank's BPD set.
        /// </summary>
        /// <param name="aContact">Contact object for the PIN/TAN user or FinTS intermediary.</param>
        /// <exception cref="FinOrderBuilderException">
        /// The bank does not offer its standing order processing or the required bank parameter data are missing or invalid.
        /// </exception>

        public FinCancelStoBuilder ( FinContact aContact )
            : base ( aContact )
        {
            FinOrderSegmentInfo[] vSegInfo = new FinOrderSegmentInfo[4];
            vSegInfo [ 0 ] = new FinOrderSegmentInfo ( "HKDAL", "HIDALS", 4, 300 );
            vSegInfo [ 1 ] = new FinOrderSegmentInfo ( "HKDAL", "HIDALS", 3, 220 );
            vSegInfo [ 2 ] = new FinOrderSegmentInfo ( "HKDAL", "HIDALS", 2, 210 );
            vSegInfo [ 3 ] = new FinOrderSegmentInfo ( "HKDAL", "HIDALS", 1, 201 );

            Init ( vSegInfo );
        }


        /// <summary>
        /// Return min lead time (days from build date to execution date of standing order)
        /// </summary>
        
        public int MinLeadTime
        {
            get { return GetIntegerParameter ( 1 ); }
        }


        /// <summary>
        /// Return max lead time (days from build date to  date of standing order)
        /// </summary>
        
        public int MaxLeadTime
        {
            get { return GetIntegerParameter ( 2 ); }
        }


        /// <summary>
        /// Return if changing order will be possible with postdates to cancel date or non-trading days 
        /// </summary>
        
        public bool PostdatedCancelPossible
        {
            get { return GetBoolParameter ( 3 ); }
        }
    }
}
