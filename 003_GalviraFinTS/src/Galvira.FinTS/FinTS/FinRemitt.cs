using System;
using System.Xml;

using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// A funds transfer order.
  /// </summary>
  /// <remarks>
  /// <para>You can also use this class as the core data type to define an intermediate 
  /// (XML-based) record format to collect and process funds transfer orders from various 
  /// other formats.</para>
  /// <para>You can serialize a FinRemitt instance to XML using the <see cref="WriteXml"/> 
  /// method. You can reconstruct it using the <see cref="ReadXml"/> method.</para>
  /// </remarks>
  public class FinRemitt : FinPersist
  {
    #region Construction

    /// <summary>
    /// Default constructor.
    /// </summary>
    public FinRemitt() 
      : base( "Remitt" ) 
    { 
    }


    /// <summary>
    /// Creates a funds transfer order and initializes some fields.
    /// </summary>
    /// <param name="aOrderingCustAcct">The account of the order originator.</param>
    /// <param name="aPayeePayerAcct">The account of the funds recipient or donor.</param>
    /// <param name="sPayeePayerName">The account owner of the funds recipient or donor.</param>
    /// <param name="aAmount">The amount to transfer.</param>
    /// <param name="sTextKey">
    /// <para>A SWIFT transaction type code accepted by the institute to complete the order with.</para>
    /// <para><b>EBICS Note:</b> Obsolete according to specification 3.0.1b (strongly recommended: 
    /// leave sTextKey null for EBICS).</para>
    /// </param>
    public FinRemitt( FinAcct aOrderingCustAcct, FinAcct aPayeePayerAcct,
      string sPayeePayerName, SwiftAmt aAmount, string sTextKey ) 
      : base( "Remitt" ) 
    {
      // These go through the property setters. A null account throws, and the name is only
      // trimmed, not split like PayeePayerName. A malformed text key throws ArgumentException.
      this.OrderingCustAcct = aOrderingCustAcct;
      this.PayeePayerAcct = aPayeePayerAcct;
      this.PayeePayerName1 = sPayeePayerName;
      this.Amount = aAmount;
      this.TextKey = sTextKey;
    }

    #endregion

    #region Static data

    /// <summary>
    /// The maximum length of <see cref="PaymtPurpose"/> lines.
    /// </summary>
    public const int MaxLineLength = 27;

    /// <summary>
    /// The maximum number of <see cref="PaymtPurpose"/> lines.
    /// </summary>
    public const int MaxPaymtPurposeLines = 14;

    #endregion

    #region Properties

    /// <summary>
    /// The originator's bank account (German 'Auftraggeberkonto') to be debited.
    /// </summary>
    /// <remarks>
    /// <para>This field <b>must</b> be set to a valid FinAcct instance before 
    /// the order is submitted to the Giro server.</para>
    /// </remarks>
    public FinAcct OrderingCustAcct 
    { 
      get
      {
        return m_aOrderingCustAcct;
      }
      set
      {
        if ( value == null )
          throw new ArgumentNullException();

        m_aOrderingCustAcct = value;
      }
    }
    private FinAcct m_aOrderingCustAcct;


    /// <summary>
    /// The funds recipient's or donor's bank account. 
    /// </summary>
    /// <remarks>
    /// <para>This field <b>must</b> be set to a valid FinAcct instance before 
    /// the order is submitted to the Giro server.</para>
    /// </remarks>
    public FinAcct PayeePayerAcct 
    { 
      get
      {
        return m_aPayeePayerAcct;
      }
      set
      {
        if ( value == null )
          throw new ArgumentNullException();

        m_aPayeePayerAcct = value;
      }
    }
    private FinAcct m_aPayeePayerAcct;


    /// <summary>
    /// The account owner of the funds recipient or donor.
    /// </summary>
    /// <remarks>
    /// <para>Set this field prior to submitting this order to the Giro server. If 
    /// you set this property to a string with more than <see cref="MaxLineLength"/> 
    /// characters, the string will be split into two substrings to conform to the 
    /// two-line FinTS 3.0 Giro format of account owners.</para>
    /// <para><b>Note:</b> To avoid rejection of your order by the Giro server, make sure 
    /// that the value of this field matches both bank account number and bank 
    /// code (of this FinRemitt's <see cref="PayeePayerAcct"/> element).</para>
    /// </remarks>
    public string PayeePayerName
    {
      get
      {
        string s;
        // A first line of exactly 27 characters came from a split inside a word, so both parts
        // join without a space. Otherwise a space separates them. With both lines null the result
        // is an empty string, not null.
        if ( m_sPayeePayerName1 != null && m_sPayeePayerName1.Length == MaxLineLength )
          s = m_sPayeePayerName1 + m_sPayeePayerName2;
        else
          s = m_sPayeePayerName1 + " " + m_sPayeePayerName2;

        return s.Trim();
      }
      set
      {
        if ( value != null )
        {
          string s = value.Trim(); 
          if ( s.Length <= MaxLineLength )
          {
            m_sPayeePayerName1 = s;
            m_sPayeePayerName2 = null;
          }
          else
          {
            m_sPayeePayerName1 = s.Substring( 0, MaxLineLength ).Trim();
            m_sPayeePayerName2 = s.Substring( MaxLineLength ).Trim();
          }
        }
        else
        {
          m_sPayeePayerName1 = null;
          m_sPayeePayerName2 = null;
        }
      }
    }
    private string m_sPayeePayerName1;
    private string m_sPayeePayerName2;


    /// <summary>
    /// Account owner of the funds recipient or donor.
    /// </summary>
    /// <remarks>
    /// <para><b>Note:</b> To avoid rejection of your order by the Giro server, make sure 
    /// that the value of this sub-property matches both bank account number and bank 
    /// code (of this FinRemitt's <see cref="PayeePayerAcct"/> element).</para>
    /// <para><b>EBICS Note:</b> Obsolete according to specification 3.0.1b.</para>
    /// </remarks>
    public string PayeePayerName1
    {
      get
      {
        return m_sPayeePayerName1;
      }
      set
      {
        if ( value != null )
          m_sPayeePayerName1 = value.Trim();
        else
          m_sPayeePayerName1 = null;
      }
    }


    /// <summary>
    /// Additional information regarding the <see cref="PayeePayerName1"/> of the funds 
    /// recipient or donor (optional).
    /// </summary>
    /// <remarks>
    /// <para>Set this field prior to submitting this order to the Giro server if you need 
    /// to convey information exceeding the maximum length of <see cref="PayeePayerName1"/>.</para>
    /// <para><b>Note:</b> To avoid rejection of your order by the Giro server, make sure 
    /// that the value of this field matches both bank account number and bank 
    /// code (of this FinRemitt's <see cref="PayeePayerAcct"/> element).</para>
    /// <para><b>EBICS Note:</b> Obsolete according to specification 3.0.1b.</para>
    /// </remarks>
    public string PayeePayerName2 
    { 
      get
      {
        return m_sPayeePayerName2;
      }
      set
      {
        if ( value != null )
          m_sPayeePayerName2 = value.Trim();
        else
          m_sPayeePayerName2 = null;
      }
    }


    /// <summary>
    /// The amount of the funds transferred.
    /// </summary>
    /// <remarks>
    /// <para>Set this field prior to submitting this order to the Giro server to specify a funds transfer amount 
    /// in the SWIFT amount format.</para>
    /// </remarks>
    public SwiftAmt Amount 
    { 
      get
      {
        return m_tAmount;
      }
      set
      {
        m_tAmount = value;
      }
    }
    private SwiftAmt m_tAmount;


    /// <summary>
    /// Transaction type code according to [DFUE] Anlage 5 ("Text-Schlüssel", based on SWIFT). 
    /// Optional.
    /// </summary>
    /// <remarks>
    /// <para>This string must be a two-digit decimal number to indicate a SWIFT 
    /// transaction type code to specify the type of transaction that is to be 
    /// initiated by the Giro server. Debit types range below 50; credit types 
    /// start with 50 and up. 'None' types must be passed as null.</para>
    /// <para><b>EBICS Note:</b> Obsolete according to specification 3.0.1b. Don't specify a text key 
    /// (simply leave this field null) to avoid rejection by the EBICS server.</para>
    /// </remarks>
    public string TextKey 
    { 
      get
      {
        return m_sTextKey;
      }
      set
      {
        if ( value != null )
        {
          // A text key must be exactly two digits. Null means none.
          if ( value.Length != 2 || !SwiftCharset.IsNumeric( value ) )
            throw new ArgumentException();
        }

        m_sTextKey = value;
      }
    }
    private string m_sTextKey;


    /// <summary>
    /// Supplemental transaction type code according to [DFUE] Anlage 6 
    /// ("Text-Schlüssel-Erweiterung"). Optional.
    /// </summary>
    /// <remarks>
    /// <para>It adds information that further categorizes the transaction type indicated by 
    /// <see cref="TextKey"/>.</para>
    /// <para><b>EBICS Note:</b> Obsolete according to specification 3.0.1b. Don't specify a supplemental text key 
    /// (simply leave this field null) to avoid rejection by the EBICS server.</para>
    /// </remarks>
    public string TextKeyExt 
    { 
      get
      {
        return m_sTextKeyExt;
      }
      set
      {
        if ( value != null )
        {
          // A supplemental key must be exactly three digits. Null means none.
          if ( value.Length != 3 || !SwiftCharset.IsNumeric( value ) )
            throw new ArgumentException();
        }

        m_sTextKeyExt = value;
      }
    }
    private string m_sTextKeyExt;


    /// <summary>
    /// Indicates whether this is a debit entry (as seen from the originator's bank account).
    /// </summary>
    public bool IsDebit
    {
      get
      {
        // Keys are always two digits, so comparing strings matches numeric order: "05" is below
        // "50", "51" is not. A null key counts as credit.
        return m_sTextKey != null && m_sTextKey.CompareTo( "50" ) < 0;
      }
    }

    /// <summary>
    /// Funds transfer purpose text lines.
    /// </summary>
    public string[] PaymtPurpose 
    { 
      get
      {
        return m_vsPaymtPurpose;
      }
      // The array is stored as given, not copied, so later changes to its elements show through.
      set
      {
        m_vsPaymtPurpose = value;
      }
    }
    private string[] m_vsPaymtPurpose;

    /// <summary>
    /// The scheduled date for this order to be executed.
    /// </summary>
    /// <remarks>
    /// <para>Set this property to the date the server has to execute this order, to submit 
    /// this as a dated order.</para>
    /// <para><b>Note:</b> If you use this property, you should also set the <see cref="OrderID"/> property to link this 
    /// dated order to a following optional cancel order to allow the user to cancel this dated order 
    /// before its scheduled date.</para>
    /// </remarks>
    public SwiftDate ScheduledDate 
    { 
      get
      {
        return m_tScheduledDate;
      }
      set
      {
        m_tScheduledDate = value;
      }
    }
    private SwiftDate m_tScheduledDate;


    /// <summary>
    /// The order ID of this dated order.
    /// </summary>
    /// <remarks>
    /// <para>Set this property to link a dated order with a following (dependent) 
    /// cancel order to let the user cancel this dated order before its scheduled date. 
    /// This property identifies the link.</para>
    /// </remarks>
    public string OrderID 
    { 
      get
      {
        return m_sOrderID;
      }
      set
      {
        m_sOrderID = value;
      }
    }
    private string m_sOrderID;


    /// <summary>
    /// The reference number to obtain an DTAUS funds transfer file for banking 
    /// institutes resp. Sparkassen.
    /// </summary>
    /// <remarks>
    /// <para>Set this property only if specified by your Bank Institute or Sparkasse.</para>
    /// <para><b>EBICS Note:</b> Obsolete according to specification 3.0.1b.</para>
    /// </remarks>
    public string DtausReferenceNumber
    {
      get
      {
        return m_sDtausReferenceNumber;
      }
      set
      {
        m_sDtausReferenceNumber = value;
      }
    }
    private string m_sDtausReferenceNumber;


    /// <summary>
    /// The customer reference number for banking institutes resp. Sparkassen.
    /// </summary>
    /// <remarks>
    /// <para>Set this property only if specified by your Bank Institute or Sparkasse.</para>
    /// <para><b>EBICS Note:</b> Obsolete according to specification 3.0.1b.</para>
    /// </remarks>
    public string DtausCustNumber
    {
      get
      {
        return m_sDtausCustNumber;
      }
      set
      {
        m_sDtausCustNumber = value;
      }
    }
    private string m_sDtausCustNumber;

    #endregion

    #region Methods

    /// <summary>
    /// Fills this FinRemitt instance from a segment instance.
    /// </summary>
    /// <param name="aSegment">The segment instance to read.</param>
    /// <param name="fWithSubAcct">Set to true if each account element of 
    /// the segment contains a sub-account, false otherwise.</param>
    /// <remarks>
    /// <para>Throws ArgumentNullException if aSegment is null.</para>
    /// </remarks>
    public void FromSegment( FinSegment aSegment, bool fWithSubAcct )
    {
      if ( aSegment == null )
        throw new ArgumentNullException();

      // Accounts are elements 2 and 3. If GetAccount yields null, the setters throw
      // ArgumentNullException.
      this.OrderingCustAcct = aSegment.GetAccount( 2, fWithSubAcct );
      this.PayeePayerAcct = aSegment.GetAccount( 3, fWithSubAcct );
      // Text from the segment is converted with FromDta before trimming.
      this.PayeePayerName1 = FinUtil.Trim( FinConvert.FromDta( 
        aSegment.GetStringElement( 4, 1 ) ) );
      this.PayeePayerName2 = FinUtil.Trim( FinConvert.FromDta( 
        aSegment.GetStringElement( 5, 1 ) ) );
      this.Amount = aSegment.GetAmount( 6, 1 );
      // TextKey and TextKeyExt are validated by their setters, so malformed segment values throw
      // ArgumentException.
      this.TextKey = aSegment.GetStringElement( 7, 1 );
      this.TextKeyExt = aSegment.GetStringElement( 8, 1 );
      // MaxGD(9) gives the number of purpose lines in group 9. With none, PaymtPurpose keeps its
      // current value.
      int iMax = aSegment.MaxGD( 9 );
      if ( iMax > 0 )
      {
        string[] vs = new string[ iMax ];
        for ( int i=0; i<iMax; i++ )
        {
          vs[i] = FinUtil.Trim( FinConvert.FromDta( 
            aSegment.GetStringElement( 9, 1+i ) ) );
        }
        this.PaymtPurpose = vs;
      }
      this.ScheduledDate = aSegment.GetDateElement( 10, 1 );
      this.OrderID = aSegment.GetStringElement( 11, 1 );
    }


    /// <summary>
    /// Serializes this FinRemitt instance to XML.
    /// </summary>
    public override void WriteXml( XmlWriter aXmlWriter )
    {
      if ( aXmlWriter == null )
        throw new ArgumentNullException();

      // Element names for the counterparty depend on IsDebit: "Payer…" for debits, "Payee…"
      // otherwise, including when no text key is set.
      bool fDebit = IsDebit;

      if ( m_aOrderingCustAcct != null )
      {
        aXmlWriter.WriteStartElement( "OrderingCustAcct" );
        m_aOrderingCustAcct.WriteXml( aXmlWriter );
        aXmlWriter.WriteEndElement();
      }

      if ( m_aPayeePayerAcct != null )
      {
        aXmlWriter.WriteStartElement( fDebit ? "PayerAcct" : "PayeeAcct" );
        m_aPayeePayerAcct.WriteXml( aXmlWriter );
        aXmlWriter.WriteEndElement();
      }

      if ( m_sPayeePayerName1 != null )
        aXmlWriter.WriteElementString( fDebit ? "PayerName_1" : "PayeeName_1", 
          m_sPayeePayerName1 );

      if ( m_sPayeePayerName2 != null )
        aXmlWriter.WriteElementString( fDebit ? "PayerName_2" : "PayeeName_2", 
          m_sPayeePayerName2 );

      // A null amount writes no Amount element. The value uses '.' as decimal separator.
      if ( !m_tAmount.IsNull )
      {
        aXmlWriter.WriteStartElement( "Amount" );
        aXmlWriter.WriteElementString( "Value", 
          SwiftAmt.Format( m_tAmount.Value, '.', -1 ) );
        aXmlWriter.WriteElementString( "Currency", m_tAmount.Currency );
        aXmlWriter.WriteEndElement();
      }

      if ( m_sTextKey != null )
        aXmlWriter.WriteElementString( "TextKey", m_sTextKey );

      if ( m_sTextKeyExt != null )
        aXmlWriter.WriteElementString( "TextKeyExt", m_sTextKeyExt );

      // Null lines are skipped, so reading back yields a shorter array without nulls. An empty
      // array writes an empty element.
      if ( m_vsPaymtPurpose != null )
      {
        aXmlWriter.WriteStartElement( "PaymtPurpose" );
        for ( int i=0; i<m_vsPaymtPurpose.Length; i++ )
        {
          if ( m_vsPaymtPurpose[i] != null )
            aXmlWriter.WriteElementString( "PaymtPurposeLine", m_vsPaymtPurpose[i] );
        }
        aXmlWriter.WriteEndElement();
      }

      // The date is written in Dta format. ReadXml parses the same format.
      if ( !m_tScheduledDate.IsNull )
        aXmlWriter.WriteElementString( "ScheduledDate", 
          m_tScheduledDate.ToString( SwiftDateFormat.Dta ) );

      if ( m_sOrderID != null )
        aXmlWriter.WriteElementString( "OrderID", m_sOrderID );
    }


    /// <summary>
    /// Deserializes the XML data of this FinRemitt instance from the specified XmlReader instance.
    /// </summary>
    public override void ReadXml( XmlReader aXmlReader )
    {
      if ( aXmlReader == null )
        throw new ArgumentNullException();

      // Elements are read only in the order WriteXml writes them. An element out of order is not
      // read. Fields whose element is absent keep their current values.
      if ( aXmlReader.IsStartElement( "OrderingCustAcct" ) )
      {
        aXmlReader.ReadStartElement();

        // The account fields are set directly, bypassing the setters' null checks.
        m_aOrderingCustAcct = new FinAcct();
        m_aOrderingCustAcct.ReadXml( aXmlReader );

        aXmlReader.ReadEndElement();
      }

      if ( aXmlReader.IsStartElement( "PayeeAcct" ) || 
        aXmlReader.IsStartElement( "PayerAcct" ) )
      {
        aXmlReader.ReadStartElement();

        m_aPayeePayerAcct = new FinAcct();
        m_aPayeePayerAcct.ReadXml( aXmlReader );

        aXmlReader.ReadEndElement();
      }

      // A combined name element is split through PayeePayerName. A following _1 or _2 element
      // overrides the matching line.
      if ( aXmlReader.IsStartElement( "PayeeName" ) || 
        aXmlReader.IsStartElement( "PayerName" ) )
      {
        this.PayeePayerName = aXmlReader.ReadElementString();
      }

      if ( aXmlReader.IsStartElement( "PayeeName_1" ) || 
        aXmlReader.IsStartElement( "PayerName_1" ) )
      {
        this.PayeePayerName1 = aXmlReader.ReadElementString();
      }

      if ( aXmlReader.IsStartElement( "PayeeName_2" ) || 
        aXmlReader.IsStartElement( "PayerName_2" ) )
      {
        this.PayeePayerName2 = aXmlReader.ReadElementString();
      }

      if ( aXmlReader.IsStartElement( "Amount" ) )
      {
        aXmlReader.ReadStartElement();

        // Value must precede Currency inside Amount.
        string sValue = aXmlReader.ReadElementString( "Value" );
        string sCurrency = aXmlReader.ReadElementString( "Currency" );
        m_tAmount = new SwiftAmt( sValue, sCurrency );

        aXmlReader.ReadEndElement();
      }

      if ( aXmlReader.IsStartElement( "TextKey" ) )
      {
        this.TextKey = aXmlReader.ReadElementString();
      }

      if ( aXmlReader.IsStartElement( "TextKeyExt" ) )
      {
        this.TextKeyExt = aXmlReader.ReadElementString();
      }

      if ( aXmlReader.IsStartElement( "PaymtPurpose" ) )
      {
        System.Collections.ArrayList vPaymtPurpose = new System.Collections.ArrayList();

        // IsEmptyElement must be read before ReadStartElement moves past the start tag. An empty
        // element has no end tag, so ReadEndElement is skipped, and the result is an empty array,
        // not null.
        bool fEmpty = aXmlReader.IsEmptyElement;
        aXmlReader.ReadStartElement();

        if ( !fEmpty )
        {
          while ( aXmlReader.IsStartElement( "PaymtPurposeLine" ) )
            vPaymtPurpose.Add( aXmlReader.ReadElementString() );

          aXmlReader.ReadEndElement();
        }

        this.PaymtPurpose = (string[])vPaymtPurpose.ToArray( typeof( string ) );
      }

      if ( aXmlReader.IsStartElement( "ScheduledDate" ) )
      {
        this.ScheduledDate = SwiftDate.Parse( 
          aXmlReader.ReadElementString(), SwiftDateFormat.Dta );
      }

      if ( aXmlReader.IsStartElement( "OrderID" ) )
      {
        this.OrderID = aXmlReader.ReadElementString();
      }
    }
    #endregion
  }
}
