/*
 * Holds one non-notify international remittance order, checks its fields, converts country codes
 * between two-letter and three-digit forms, and saves itself to XML and reads itself back. An
 * order is filled either by the value constructor, which checks every argument and throws on the
 * first bad one, or by ReadXml, which first wipes all fields with _Clear. IsValid checks the
 * general rules, and IsValidEuStdRemitt adds the EU standard rules that
 * FinEuroSTPPaymtBuilder.Build requires before it builds an HKSTP segment. Both constructors
 * create the four SwiftTextLines containers, and no code replaces them afterwards, so the XML
 * methods and _Clear can use them without null checks. WriteXml and ReadXml must handle the
 * elements in the same order, because the reader only looks at the current element.
 */
using System;
using System.Xml;

using Galvira.Swift;
#pragma warning disable 0618

namespace Galvira.FinTS
{
	/// <summary>
	/// A non-notify international remittance order.
	/// </summary>
	public
	class FinIntRemitt
		: FinPersist
	{
		/// <summary>
		/// MaxTextLength is MaxTextLines times MaxLineLength (4 × 35 = 140); the constructor
		/// rejects longer names or purposes before they are split into lines of at most 35
		/// characters.
		/// </summary>
		public const int MaxTextLines = 4;
		public const int MaxLineLength = 35;
		public const int MaxTextLength = 140; 

		/// <summary>
		/// Supported EU country codes
		/// </summary>
		public static readonly string[]
		AlphaCountryCodes
		= new string[] {
			"BE", "DK", "EE", "FI", "FR", "GF", "GI", "GR", "GP", "IE",
			"IS", "IT", "LV", "LI", "LT", "LU", "MT", "MQ", "NL", "NO",
			"AT", "PL", "PT", "RE", "SE", "SK", "SI", "ES", "CZ", "HU",
			"GB", "CY", "BG", "RO", "DE", "CH"
		};

		/// <summary>
		/// Parallel to AlphaCountryCodes: the entry at index i in one array matches the entry at
		/// index i in the other, and both hold 36 entries. A new country must be added to both
		/// arrays at the same position, or the lookups return the wrong partner.
		/// </summary>
		public static readonly string[]
		NumericCountryCodes
		= new string[] {
			"056", "208", "233", "246", "250", "254", "292", "300", "312", "372",
			"352", "380", "428", "438", "440", "442", "470", "474", "528", "578",
			"040", "616", "620", "638", "752", "703", "705", "724", "203", "348",
			"826", "196", "100", "642", "280", "756"
		};

		
		/// <summary>
		/// Order Account 
		///     (of the account holder who signed this Remittance order)
		/// </summary>
		private FinAcct m_aOrderingCustAcct;
		/// <summary>
		/// Order Name 
		///     (name of the account holder who signed this Remittance order)
		/// </summary>
		private SwiftTextLines m_aOrderingCustName;

		/// <summary>
		/// Payee Account 
		///     (IBAN and BIC of the beneficiary account)
		/// </summary>
		private FinAcct m_aPayeeAcct;
		/// <summary>
		/// Payee Institution 
		/// </summary>
		private SwiftTextLines m_aPayeeInstName;
		/// <summary>
		/// Null means "not set": the PayeeInstCountry getter then works the country out from the
		/// payee account.
		/// </summary>
		private string m_sPayeeInstCountry;
		/// <summary>
		/// Beneficiary Name & Address
		/// </summary>
		private SwiftTextLines m_aPayeeName;
		/// <summary>
		/// Same rule as m_sPayeeInstCountry, but used by the PayeeCountry getter.
		/// </summary>
		private string m_sPayeeCountry;
		/// <summary>
		/// Cost bearer of the remittance.
		/// </summary>
		private FinIntRemittCostBearer
		m_nCostBearer;
		/// <summary>
		/// Account to be charged with the costs.
		/// </summary>
		private FinAcct m_aCostBearerAcct;
		/// <summary>
		/// Remittance amount.
		/// </summary>
		private SwiftAmt m_tAmount;
		/// <summary>
		/// Usage Information to the Recipient
		/// </summary>
		private SwiftTextLines m_aPaymtPurpose;
		/// <summary>
		/// Payment type (two digits).
		/// </summary>
		private string m_sPaymtType;

		private string
		m_sInstructionCodes,
		m_sInstructionAdditionalInfo;
		private string
		m_sNameAndPhoneForInquiries;


		/// <summary>
		/// Construct an empty non-notify international remittance order.
		/// </summary>
		public
        FinIntRemitt()
			: base("InternationalRemittNonNotify")
		{
			// Creates the text containers even for an empty order, because WriteXml, ReadXml and
			// _Clear call members on them without checking for null.
			m_aOrderingCustName = new SwiftTextLines();
			m_aPayeeInstName = new SwiftTextLines();
			m_aPayeeName = new SwiftTextLines();
			m_aPaymtPurpose = new SwiftTextLines();
		}

		/// <summary>
		/// Construct a non-notify international remittance order initialized with given values.
		/// </summary>
		public
		FinIntRemitt(
			FinAcct			aOrderingCustAcct,
			string			sPayeeBIC,
			SwiftIBAN		tPayeeIBAN,
			string			sPayeeName,
			SwiftAmt		tAmount,
			string			sPaymtPurpose
			)
			: base("InternationalRemittNonNotify")
		{
			// The casts to object force a reference comparison with null, so no overloaded ==
			// operator is involved.
			if (((object) aOrderingCustAcct == null)
				|| ((object) sPayeeBIC == null) || ( sPayeeName == null))
			{
				throw new ArgumentNullException();
			}
			// The checks run in this order: nulls, BIC, IBAN, text lengths, currency, amount; the
			// first failure throws and no field has been set yet.
			if (!SwiftBIC.IsValid(sPayeeBIC))
				throw new ArgumentException("BIC");
			if (tPayeeIBAN.IsNull)
				throw new ArgumentException("IBAN");
			// The payee name must have 1 to 140 characters; the purpose may be null, but if it is
			// given it may have at most 140 characters.
			if ( ( sPayeeName.Length == 0 ) || (sPayeeName.Length > MaxTextLength)
				|| ( (sPaymtPurpose != null) && (sPaymtPurpose.Length > MaxTextLength)  )
				)
			{
				throw new ArgumentException();
			}
			if (tAmount.Currency != "EUR")
				throw new ArgumentException();
			// The amount must lie in the range (0, 50000], so 50000.00 EUR is accepted here, while
			// 0 and negative values throw.
			if ( (tAmount.Value <= 0) || (tAmount.Value > 50000M) )
			{
				throw new ArgumentOutOfRangeException();
			}

			m_aOrderingCustName = new SwiftTextLines();
			m_aPayeeInstName = new SwiftTextLines();
			m_aPayeeName = new SwiftTextLines();
			m_aPaymtPurpose = new SwiftTextLines();

			m_aOrderingCustAcct = aOrderingCustAcct;
			//the name of the ordering cust
			string sci = aOrderingCustAcct.HolderName;
			// An empty or missing holder name is replaced by the same placeholder that ReadXml
			// uses when no name element is present.
			if ( (sci == null) || (sci == "") )
			{
				sci = "Unbekannt";
			}
			m_aOrderingCustName.AddText( sci ,
				"\r\n" , MaxLineLength , false );
			m_aPayeeAcct = new FinAcct();
			// Turns the IBAN's two-letter country code into the three-digit form; a country
			// missing from the table gives null, and a country code that is not two letters throws
			// ArgumentException.
			m_aPayeeAcct.CountryCode = GetNumericCountryCode(tPayeeIBAN.CountryCode);
			m_aPayeeAcct.BankCode = sPayeeBIC;

			m_aPayeeAcct.BIC = sPayeeBIC;
			string sIban = tPayeeIBAN.IBAN;
			// For an IBAN longer than 30 characters, the account number drops the first four
			// characters (the country code and the check digits). For example, a 32-character IBAN
			// gives a 28-character AcctNo, while an IBAN of 30 characters or fewer is stored
			// whole.
			if (sIban.Length > 30)
			{
				m_aPayeeAcct.AcctNo = sIban.Substring(4);
			}
			else
			{
				m_aPayeeAcct.AcctNo = sIban;
			}
			m_aPayeeAcct.IBAN = sIban;

			// The payee institution name is a fixed placeholder; ReadXml uses the same default
			// when the element is missing.
			m_aPayeeInstName.AddLine( "Bank" );
			m_aPayeeName.AddText( sPayeeName , "\r\n" , MaxLineLength  , false );

			// SHA is the only cost bearer that IsValidEuStdRemitt accepts.
			m_nCostBearer = FinIntRemittCostBearer.SHA;
			m_tAmount = tAmount;

			m_aPaymtPurpose.AddText( sPaymtPurpose , "\r\n" , MaxLineLength , false );
		}

		/// <summary>
		/// Order Account - see documentation of the corresponding field.
		/// It should not be null.
		/// </summary>
		public
	 FinAcct OrderingCustAcct
	 {
		 get { return m_aOrderingCustAcct; }
		 set
		 {
			 if ((object) value == null)
				 throw new ArgumentNullException();
			 m_aOrderingCustAcct = value;
		 }
	 }

		/// <summary>
		/// Order Name - see documentation of the corresponding field.
		/// </summary>
		public
		SwiftTextLines OrderingCustName
		{ get { return m_aOrderingCustName; } }

		/// <summary>
		/// Payee Account
		/// </summary>
		public 
		FinAcct PayeeAcct
		{
			get { return m_aPayeeAcct; }
			set
			{
				if ((object) value == null)
					throw new ArgumentNullException();
				m_aPayeeAcct = value;
			}
		}

		/// <summary>
		/// Payee Name - see documentation of the corresponding field.
		/// </summary>
		public
		SwiftTextLines PayeeName
		{ get { return m_aPayeeName; } }


		/// <summary>
		/// Returns the explicitly set value if there is one. Otherwise it takes the country from
		/// the payee BIC, or, if there is no BIC, maps the numeric CountryCode back to two letters,
		/// which gives null for codes not in the table. With no payee account it returns null.
		/// </summary>
		public
		string PayeeCountry
		{
			get
			{
				if (m_sPayeeCountry != null)
					return m_sPayeeCountry;

				if (m_aPayeeAcct != null)
				{
					if (m_aPayeeAcct.BIC != null)
						return SwiftBIC.GetCountryCode(m_aPayeeAcct.BIC);
					else if (m_aPayeeAcct.CountryCode != null)
						return FinIntRemitt.GetAlphaCountryCode(m_aPayeeAcct.CountryCode);
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					// Accepts null, which brings back the derived value, or exactly two letters.
					if ((value.Length != 2 ) || !SwiftCharset.IsAlpha(value))
						throw new ArgumentException();
				}
				m_sPayeeCountry = value;
			}
		}

		/// <summary>
		/// Payee's Institution Name
		/// </summary>
		public
		SwiftTextLines PayeeInstName
		{ get { return m_aPayeeInstName; } }


		/// <summary>
		/// Uses the same fallback as PayeeCountry, so both return the same value until one of them
		/// is set explicitly.
		/// </summary>
		public
		string PayeeInstCountry
		{
			get
			{
				if (m_sPayeeInstCountry != null)
					return m_sPayeeInstCountry;

				if (m_aPayeeAcct != null)
				{
					if (m_aPayeeAcct.BIC != null)
						return SwiftBIC.GetCountryCode(m_aPayeeAcct.BIC);
					else if (m_aPayeeAcct.CountryCode != null)
						return FinIntRemitt.GetAlphaCountryCode(m_aPayeeAcct.CountryCode);
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					if ((value.Length != 2 ) || !SwiftCharset.IsAlpha(value))
						throw new ArgumentException();
				}
				m_sPayeeInstCountry = value;
			}
		}

		/// <summary>
		/// Cost Bearer -
		///       see documentation of the corresponding field.
		/// </summary>
		public
		FinIntRemittCostBearer CostBearer
		{
			get { return m_nCostBearer;  }
			set { m_nCostBearer = value;  }
		}

		/// <summary>
		/// Cost Bearer's Account
		/// </summary>
		public
		FinAcct CostBearerAcct
		{
			get { return m_aCostBearerAcct; }
			set { m_aCostBearerAcct = value; }
		}


		/// <summary>
		/// Payment Type (two digits)
		/// </summary>
		public
		string PaymtType
		{
			get { return m_sPaymtType; }
			set
			{
				if (value != null)
				{
					// The value must be exactly two digits; null clears it.
					if ((value.Length != 2 ) || !SwiftCharset.IsNumeric(value))
						throw new ArgumentException();
				}
				m_sPaymtType = value;
			}
		}

		/// <summary>
		/// Instruction Codes
		/// </summary>
		public
		string InstructionCodes
		{
			get { return m_sInstructionCodes; }
			set
			{
				if (value != null)
				{
					// Accepts 2, 4, 6 or 8 digits. For example, "1234" passes, while "123" (odd
					// length), "" and "1234567890" (too long) throw.
					if (((value.Length & 1) ==1) || (value.Length == 0)
						|| (value.Length > 8) || !SwiftCharset.IsNumeric(value))
					{
						throw new ArgumentException();
					}
				}
				m_sInstructionCodes = value;
			}
		}

		/// <summary>
		/// Additional Instruction Info
		/// </summary>
		public
		string InstructionAdditionalInfo
		{
			get { return m_sInstructionAdditionalInfo; }
			set
			{
				// The text may have at most 25 characters.
				if ( (value != null) && (value.Length > 25) )
					throw new ArgumentException();
				m_sInstructionAdditionalInfo = value;
			}
		}

		/// <summary>
		/// Name and Telephone for inquiries
		/// </summary>
		public
		string NameAndPhoneForInquiries
		{
			get { return m_sNameAndPhoneForInquiries; }
			set
			{
				// The text may have at most one line's width, 35 characters.
				if ( (value != null) && (value.Length > MaxLineLength) )
					throw new ArgumentException();
				m_sNameAndPhoneForInquiries = value;
			}
		}


		/// <summary>
		/// Amount - see documentation of the corresponding field.
		/// </summary>
		public
		SwiftAmt Amount
		{
			get { return m_tAmount;  }
			set { m_tAmount = value;  }
		}
		
		/// <summary>
		/// Payment Purpose
		/// </summary>
		public
		SwiftTextLines PaymtPurpose
		{ get { return m_aPaymtPurpose;  } }

		/// <summary>
		/// Checks for all the necessary elements.
		/// </summary>
		public
		bool IsValid
		{
			get
			{
				// The ordering account needs a bank code of exactly 8 characters and an account
				// number of 2 to 10 characters. The payee needs an account number or an IBAN, and
				// the amount must be positive with a three-letter currency.
				if ( (m_aOrderingCustAcct != null) && (m_aOrderingCustAcct.BankCode != null)
					&& (m_aOrderingCustAcct.BankCode.Length == 8)
					&& (m_aOrderingCustAcct.AcctNo != null)
					&& (m_aOrderingCustAcct.AcctNo.Length >= 2) && (m_aOrderingCustAcct.AcctNo.Length <= 10)
					&& (m_aPayeeAcct != null) && ( (m_aPayeeAcct.AcctNo != null)
								|| (m_aPayeeAcct.IBAN != null) )
					&& (m_tAmount.Value > 0) && (m_tAmount.Currency != null)
					&& (m_tAmount.Currency.Length == 3) )
				{
					// Only OUR, SHA and BEN pass; the Null value set by _Clear fails.
					return (m_nCostBearer == FinIntRemittCostBearer.OUR
								|| m_nCostBearer == FinIntRemittCostBearer.SHA
								|| m_nCostBearer == FinIntRemittCostBearer.BEN);
				}
				return false;
			}
		}

		public
		bool IsValidEuStdRemitt
		{
			get
			{
				// On top of IsValid, this needs a valid BIC whose country is in AlphaCountryCodes,
				// an IBAN of 6 to 34 characters, cost bearer SHA and a EUR amount strictly below
				// 50000. For example, 49999.99 EUR passes and 50000.00 EUR fails.
				return IsValid
					&& (m_aPayeeAcct.BIC != null) 
					&& SwiftBIC.IsValid(m_aPayeeAcct.BIC)
					&& FinIntRemitt.IsEuAlphaCountryCode(  SwiftBIC.GetCountryCode(m_aPayeeAcct.BIC) )
					&& (m_aPayeeAcct.IBAN != null)
					&& (m_aPayeeAcct.IBAN.Length>=6) && (m_aPayeeAcct.IBAN.Length<=34)
					&& (m_nCostBearer == FinIntRemittCostBearer.SHA)
					&& (m_tAmount.Value < 50000M)
					&& (m_tAmount.Currency == "EUR");
			}
		}


		/// <summary>
		/// Serialize contents according to the DTD of this class
		/// </summary>
		/// <param name="aXmlWriter">XML writer</param>
		public override void WriteXml(XmlWriter aXmlWriter)
		{
			if ((object) aXmlWriter == null)
				throw new ArgumentNullException();

			// Each element is written only when it has a value, in the exact order that ReadXml
			// expects.
			if ((object) m_aOrderingCustAcct != null)
			{
				aXmlWriter.WriteStartElement( "OrderingCustAcct" );
				m_aOrderingCustAcct.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
			if (m_aOrderingCustName.Count > 0)
			{
				aXmlWriter.WriteElementString( "OrderingCustName_AZV",
					m_aOrderingCustName.Pack(MaxLineLength) );
			}
			if ((object) m_aPayeeAcct != null)
			{
				aXmlWriter.WriteStartElement( "PayeeAcct" );
				m_aPayeeAcct.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();

				// Payee_IBAN follows right after the PayeeAcct element, because that is the only
				// place where ReadXml looks for it.
				if ( m_aPayeeAcct.IBAN != null)
					aXmlWriter.WriteElementString( "Payee_IBAN", m_aPayeeAcct.IBAN );
			}
			if (m_aPayeeInstName.Count > 0)
			{
				aXmlWriter.WriteElementString( "Payee_InstName_AZV",
					m_aPayeeInstName.Pack(MaxLineLength) );
			}
			if (m_aPayeeName.Count > 0)
			{
				aXmlWriter.WriteElementString( "PayeeName_AZV",
					m_aPayeeName.Pack(MaxLineLength) );
			}
			if (!m_tAmount.IsNull)
			{
				aXmlWriter.WriteStartElement( "Amount" );
				aXmlWriter.WriteElementString( "Value",
					SwiftAmt.Format(m_tAmount.Value, '.' , -1) );
				aXmlWriter.WriteElementString( "Currency", m_tAmount.Currency );
				aXmlWriter.WriteEndElement();
			}
			if (m_nCostBearer != FinIntRemittCostBearer.Null)
			{
				// Writes the cost bearer as the enum's integer value; ReadXml turns it back with
				// int.Parse and a cast.
				aXmlWriter.WriteElementString( "CostBearer",
					((int) m_nCostBearer ).ToString() );
			}
			if (m_sPaymtType != null)
			{
				aXmlWriter.WriteElementString( "PaymtType", m_sPaymtType );
			}
			if (m_aPaymtPurpose.Count > 0)
			{
				aXmlWriter.WriteElementString( "PaymtPurpose_AZV",
					m_aPaymtPurpose.Pack(MaxLineLength) );
			}
		}

		/// <summary>
		/// Read and parse serialized contents according to the DTD of this class
		/// </summary>
		/// <param name="aXmlReader">XML reader positioned at the start element</param>
		public override void ReadXml( XmlReader aXmlReader )
		{
			if ((object) aXmlReader == null)
				throw new ArgumentNullException();

			// Clearing first means that an element missing from the XML leaves its field empty
			// instead of keeping a value from an earlier read.
			this._Clear();

			if ( aXmlReader.IsStartElement( "OrderingCustAcct" ) )
			{
				aXmlReader.ReadStartElement();
				m_aOrderingCustAcct = new FinAcct();
				m_aOrderingCustAcct.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}
			// A missing name element gives the placeholder name, the same one the constructor
			// uses.
			if ( aXmlReader.IsStartElement( "OrderingCustName_AZV" ) )
			{
				m_aOrderingCustName.AddLine( aXmlReader.ReadElementString() ,
					MaxLineLength , false );
			}
			else
				m_aOrderingCustName.AddLine( "Unbekannt" );


			if ( aXmlReader.IsStartElement( "PayeeAcct" ) )
			{
				aXmlReader.ReadStartElement();
				m_aPayeeAcct = new FinAcct();
				m_aPayeeAcct.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();

				if ( aXmlReader.IsStartElement( "Payee_IBAN" ) )
					m_aPayeeAcct.IBAN = aXmlReader.ReadElementString();
			}
			if ( aXmlReader.IsStartElement( "Payee_InstName_AZV" ) )
			{
				m_aPayeeInstName.AddLine( aXmlReader.ReadElementString() ,
					MaxLineLength , false );
			}
			else
				m_aPayeeInstName.AddLine( "Bank"  );

			// Accepts both the "_AZV" tag that WriteXml writes and the plain PayeeName tag.
			if ( aXmlReader.IsStartElement( "PayeeName_AZV")
				|| aXmlReader.IsStartElement( "PayeeName" ) )
			{
				m_aPayeeName.AddLine( aXmlReader.ReadElementString() ,
					MaxLineLength , false );
			}
			if ( aXmlReader.IsStartElement( "Amount" ) )
			{
				aXmlReader.ReadStartElement();
				// Value must come before Currency; ReadElementString with a name throws
				// XmlException if the element found has a different name.
				string sValue = aXmlReader.ReadElementString( "Value" );
				string sCurrency = aXmlReader.ReadElementString( "Currency" );
				m_tAmount = new SwiftAmt( sValue , sCurrency );
				aXmlReader.ReadEndElement();
			}
			if ( aXmlReader.IsStartElement( "CostBearer" ) )
			{
				// int.Parse throws for text that is not an integer; a number outside the enum's
				// defined members is cast without any check.
				m_nCostBearer = (FinIntRemittCostBearer) int.Parse( aXmlReader.ReadElementString() );
			}
			if ( aXmlReader.IsStartElement( "PaymtType" ) )
			{
				m_sPaymtType = aXmlReader.ReadElementString();
			}
			// The packed "_AZV" form is added as one line; the other form, PaymtPurpose, holds one
			// PaymtPurposeLine child per line.
			if ( aXmlReader.IsStartElement( "PaymtPurpose_AZV" ) )
			{
				m_aPaymtPurpose.AddLine( aXmlReader.ReadElementString() ,
					MaxLineLength , false );
			}
			else if ( aXmlReader.IsStartElement( "PaymtPurpose" ) )
			{
				// IsEmptyElement must be read before ReadStartElement moves the reader on; an
				// empty <PaymtPurpose/> has no end tag, so ReadEndElement is skipped.
				bool fEmpty = aXmlReader.IsEmptyElement;
				aXmlReader.ReadStartElement();
				if ( !fEmpty )
				{
					while ( aXmlReader.IsStartElement( "PaymtPurposeLine" ) )
					{
						m_aPaymtPurpose.AddLine( aXmlReader.ReadElementString() );
					}
					aXmlReader.ReadEndElement();
				}
			}
		}

		public
		static
		string GetNumericCountryCode( string sAlphaCountryCode )
		{
			if ( (object) sAlphaCountryCode == null ) throw new ArgumentNullException();
			// Two letters are required, otherwise it throws; a code that is well-formed but not in
			// the table returns null instead of throwing.
			if ( (sAlphaCountryCode.Length != 2) || !SwiftCharset.IsAlpha(sAlphaCountryCode) )
				throw new ArgumentException();

			string sCode = null;
			int nCount = FinIntRemitt.AlphaCountryCodes.Length;
			// Linear search through the parallel arrays. For example, "BE" sits at index 0 and so
			// returns NumericCountryCodes[0], "056".
			for ( int i = 0 ; i < nCount ; i++ )
			{
				if (FinIntRemitt.AlphaCountryCodes[i] == sAlphaCountryCode)
				{
					sCode = FinIntRemitt.NumericCountryCodes[i];
					break;
				}
			}
			return sCode;
		}

		public
		static
		string GetAlphaCountryCode( string sNumericCountryCode )
		{
			if ( (object) sNumericCountryCode == null ) throw new ArgumentNullException();
			// Three digits are required, otherwise it throws; a code not in the table returns
			// null.
			if ( (sNumericCountryCode.Length != 3) || !SwiftCharset.IsNumeric(sNumericCountryCode) )
				throw new ArgumentException();

			string sCode = null;
			int nCount = FinIntRemitt.NumericCountryCodes.Length;
			for ( int i = 0 ; i < nCount ; i++ )
			{
				if (FinIntRemitt.NumericCountryCodes[i] == sNumericCountryCode)
				{
					sCode = FinIntRemitt.AlphaCountryCodes[i];
					break;
				}
			}
			return sCode;
		}

		public
		static
		bool IsEuAlphaCountryCode( string sAlphaCountryCode )
		{
			// Does no null check: null matches no entry and returns false. The comparison is
			// case-sensitive, so "de" returns false.
			int nCount = FinIntRemitt.AlphaCountryCodes.Length;
			for ( int i = 0 ; i < nCount ; i++ )
			{
				if (FinIntRemitt.AlphaCountryCodes[i] == sAlphaCountryCode)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reset all data members to null.
		/// </summary>
		private
		void _Clear()
		{
			m_aOrderingCustAcct = null;
			// The text containers are emptied but kept, so the references that the getters hand
			// out remain the same objects.
			m_aOrderingCustName.Clear();
			m_aPayeeAcct = null;
			m_aPayeeInstName.Clear();
			m_sPayeeInstCountry = null;
			m_aPayeeName.Clear();
			m_sPayeeCountry = null;
			m_nCostBearer = FinIntRemittCostBearer.Null;
			m_aCostBearerAcct = null;
			// Resets the amount to the library's null amount, the same state a default-built order
			// starts in.
			m_tAmount = SwiftAmt.NullAmt;
			m_aPaymtPurpose.Clear();
			m_sPaymtType = null;
			m_sInstructionCodes = null;
			m_sInstructionAdditionalInfo = null;
			m_sNameAndPhoneForInquiries = null;
		}

	} //end FinIntRemitt
}

#pragma warning restore 0618
