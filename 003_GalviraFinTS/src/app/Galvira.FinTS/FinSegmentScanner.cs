using System;

namespace Galvira.FinTS
{
	#region FinTanMediaList

	/// <summary>
	/// Retrieve a list of TAN media from the banking server.
	/// </summary>
	/// <seealso cref="FinTanMedia"/>

	public class FinTanMediaList : FinOrder
	{
		/// <summary>
		/// Retrieve TAN medium use option.
		/// </summary>

		public int				TanMediaUseOption
		{
			get { return m_nTanMediaUseOption; }
		}

		/// <summary>
		/// Retrieve list of TAN media.
		/// </summary>

		public FinTanMedia[]	TanMedias
		{
			get { return m_vTanMedias; }
		}

		/// <summary>
		/// Internal constructor.
		/// </summary>
		/// <param name="aHKTAB">The <c>HKTAB</c> order segment.</param>

		internal
		FinTanMediaList(FinSegment aHKTAB) : base(aHKTAB)
		{
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Called after all communication is complete, to collect the
		/// TAN media from the response segments.
		/// </summary>

		protected override void
		OnExecuteComplete()
		{
			System.Collections.ArrayList		aList = new System.Collections.ArrayList();
			foreach( FinSegment aSeg in ResponseSegments ) {
				// Skip any segments we don't understand.

				if( aSeg.Type == "HITAB" ) {
					// Look for use option
					m_nTanMediaUseOption = aSeg.GetIntegerElement(2, 1);
					// Each following data element group is a TAN medium
					int			nMax = aSeg.MaxDEG - 2;
					// Groups 3 through MaxDEG each hold one medium, and group 2 holds the use
					// option. If several HITAB segments arrive, media accumulate and the last use
					// option wins.
					for( int n = 0; n < nMax; n++ ) {
						var		aMedia = _GetTanMedia(aSeg, 3 + n);
						aList.Add(aMedia);
					}
				}
			}
			// Always an array, empty when no HITAB segment was received.
			m_vTanMedias = (FinTanMedia[])aList.ToArray(typeof(FinTanMedia));
		}

		//------------------------------------------------------------------

		private static FinTanMedia
		_GetTanMedia(FinSegment aHITAB, int nDEG)
		{
			FinTanMedia		aMedia = new FinTanMedia();

			// Elements are read strictly in wire order. Each version-dependent block advances nGD,
			// so later fields shift with the segment version.
			int nGD = 1;

			aMedia.TanMediaClass = aHITAB.GetStringElement(nDEG, nGD++);
			aMedia.TanMediaStatus = (FinTanMediaStatus)aHITAB.GetIntegerElement(nDEG, nGD++);
			aMedia.CardNumber = aHITAB.GetStringElement(nDEG, nGD++);
			aMedia.CardSequenceNumber = aHITAB.GetStringElement(nDEG, nGD++);
			if( aHITAB.Version >= 2 ) {
				aMedia.CardType = aHITAB.GetIntegerElement(nDEG, nGD++);
				FinAcct	aAcct = new FinAcct();
				aAcct.AcctNo = aHITAB.GetStringElement(nDEG, nGD++);
				aAcct.SubAcctCharacteristic = aHITAB.GetStringElement(nDEG, nGD++);
				aAcct.CountryCode = aHITAB.GetStringElement(nDEG, nGD++);
				aAcct.BankCode = aHITAB.GetStringElement(nDEG, nGD++);
				// Note: It is possible for aAcct to be half null, so
				// only store it if something was seen in AcctNo
				if( aAcct.AcctNo != null ) {
					aMedia.OrderingCustAcct = aAcct;
				}
				aMedia.ValidFrom = aHITAB.GetDateElement(nDEG, nGD++);
				aMedia.ValidTo = aHITAB.GetDateElement(nDEG, nGD++);
			}
			aMedia.TanListNumber = aHITAB.GetStringElement(nDEG, nGD++);
			if( aHITAB.Version >= 2 ) {
				aMedia.TanMediaName = aHITAB.GetStringElement(nDEG, nGD++);
				if( aHITAB.Version >= 3 ) {
					aMedia.MobilePhoneNumberMasked = aHITAB.GetStringElement(nDEG, nGD++);
				}
				// The SMS charging account spans six elements of the group.
				aMedia.SmsChargingAcct = aHITAB.GetIntlAccount(nDEG, nGD);
				nGD += 6;
			}
			aMedia.AvailableTANCount = aHITAB.GetIntegerElement(nDEG, nGD++);
			aMedia.LastUseDate = aHITAB.GetDateElement(nDEG, nGD++);
			aMedia.ActivationDate = aHITAB.GetDateElement(nDEG, nGD++);
			return aMedia;
		}

		private	int							m_nTanMediaUseOption;
		private	FinTanMedia[]				m_vTanMedias;
	}

	#endregion

	#region FinSegmentScanner

	/// <summary>
	/// State machine that scans the delimiters of a FinTS segment character
	/// by character and thereby computes the length of the segment and the
	/// position of its data elements.
	/// </summary>

	public class FinSegmentScanner
	{
		/// <summary>
		/// Retrieve scanner state.
		/// </summary>
		/// <remarks>
		/// <p>
		/// For example, if <c>State</c> is <see cref="FinSegmentScannerState.ParseError"/>,
		/// then the most recent character scanned with <see cref="Scan"/>
		/// terminated the scanning, and there is no longer any interesting information
		/// in the other fields.
		/// </p>
		/// </remarks>

		public FinSegmentScannerState	State			{get { return m_nState; } }

		/// <summary>
		/// Retrieve if at the end of segment.
		/// </summary>
		/// <remarks>
		/// This property is merely a shortcut for
		/// <c>State == FinSegmentScannerState.EndOfSegment</c>
		/// </remarks>

		public bool						EndOfSegment	{get { return m_nState == FinSegmentScannerState.EndOfSegment; } }

		/// <summary>
		/// Retrieve segment length.
		/// </summary>
		/// <remarks>
		/// This is the number of characters scanned so far, including the
		/// final end-of-segment character (<c>\'</c>, i.e. 0x27) and the
		/// length of any binary blocks.
		/// </remarks>

		public int						Length			{get {return m_nLength;} }

		/// <summary>
		/// Retrieve length of the most recently scanned binary block.
		/// </summary>
		/// <seealso cref="Scan"/>

		public int						BinLength		{get {return m_nBinLength;} }

		/// <summary>
		/// Retrieve number of the current data element group.
		/// </summary>

		public int						DEG				{get {return m_nDEG;} }

		/// <summary>
		/// Retrieve number of the current data element within its group.
		/// </summary>

		public int						GD				{get {return m_nGD;} }

		/// <summary>
		/// Retrieve previous data element group number.
		/// </summary>
		/// <remarks>
		/// <p>
		/// Retrieves the data element group number of the most recently
		/// scanned data element.
		/// </p>
		/// </remarks>

		public int						PrevDEG			{get { return m_nPrevDEG; } }

		/// <summary>
		/// Retrieve previous data element number.
		/// </summary>
		/// <remarks>
		/// <p>
		/// Retrieves the data element number of the most recently
		/// scanned data element.
		/// </p>
		/// </remarks>

		public int						PrevGD			{get { return m_nPrevGD; } }

		/// <summary>
		/// Start over at the initial state of scanning a segment.
		/// </summary>
		/// <seealso cref="State"/>
		/// <seealso cref="DEG"/>
		/// <seealso cref="GD"/>
		/// <seealso cref="Length"/>
		/// <seealso cref="BinLength"/>
		/// <seealso cref="Scan"/>

		public void
		Restart()
		{
			m_nState = FinSegmentScannerState.StartElement;
			m_nBinLength = 0;
			m_nDEG = 1;
			m_nGD = 1;
			m_nPrevDEG = 0;
			m_nPrevGD = 0;
			m_nLength = 0;
		}

		/// <summary>
		/// Scan the delimiters of the next character of a FinTS segment and
		/// return the current state.
		/// </summary>
		/// <param name="ch">The next character of the FinTS segment</param>
		/// <returns>The current state.
		/// </returns>
		/// <seealso cref="Restart"/>

		public FinSegmentScannerState
		Scan(byte ch)
		{
			// Every scanned character counts, delimiters included. The bytes of a binary block are
			// added separately in AfterBinLength.
			++m_nLength;
			switch(m_nState) {
				case FinSegmentScannerState.StartElement:
					// '@' opens a binary length only at the start of an element. Inside an element
					// it is ordinary text.
					if( ch == 0x40 ) {
						// '@'
						m_nState = FinSegmentScannerState.BinLength;
						m_nBinLength = 0;
					} else if( ch == 0x27 ) {
						// '\''
						m_nState = FinSegmentScannerState.EndOfSegment;
					} else if( ch == 0x2B ) {
						// '+'
						_StartDEG();
					} else if( ch == 0x3A ) {
						// ':'
						_StartGD();
					} else if( ch == 0x3F ) {
						// '?'
						m_nState = FinSegmentScannerState.Quote;
					} else {
						m_nState = FinSegmentScannerState.Vanilla;
					}
					break;
				case FinSegmentScannerState.Vanilla:
					if( ch == 0x27 ) {
						// '\''
						m_nState = FinSegmentScannerState.EndOfSegment;
					} else if( ch == 0x2B ) {
						// '+'
						_StartDEG();
					} else if( ch == 0x3A ) {
						// ':'
						_StartGD();
					} else if( ch == 0x3F ) {
						// '?'
						m_nState = FinSegmentScannerState.Quote;
					}
					break;
				// The character after '?' is taken literally, even a delimiter.
				case FinSegmentScannerState.Quote:
					m_nState = FinSegmentScannerState.Vanilla;
					break;
				case FinSegmentScannerState.BinLength:
					if( ch == 0x40 ) {
						// '@'
						m_nState = FinSegmentScannerState.AfterBinLength;
					} else if( ch < 0x30 || ch > 0x39) {
						// Only decimal digits
						m_nState = FinSegmentScannerState.ParseError;
					} else {
						// Example: "@12@" accumulates 1, then 12.
						m_nBinLength *= 10;
						m_nBinLength += ch - 0x30;
						// A length that has wrapped below zero ends the scan as a parse error.
						if( m_nBinLength < 0 ) {
							m_nState = FinSegmentScannerState.ParseError;	// Overflow
						}
					}
					break;
				case FinSegmentScannerState.AfterBinLength:
					// Account for the binary block
					m_nLength += m_nBinLength;
					if( ch == 0x27 ) {
						// '\''
						m_nState = FinSegmentScannerState.EndOfSegment;
					} else if( ch == 0x2B ) {
						// '+'
						_StartDEG();
					} else if( ch == 0x3A ) {
						// ':'
						_StartGD();
					} else {
						// After a binary block only a delimiter may follow.
						m_nState = FinSegmentScannerState.ParseError;
					}
					break;
				default:
					// EndOfSegment and ParseError are terminal; Restart must be called before
					// scanning further.
					throw new InvalidOperationException();
			}
			return m_nState;
		}

		//==================================================================
		// PRIVATE FIELDS
		//==================================================================

		/// <summary>
		/// Number of characters scanned so far
		/// </summary>

		private	int							m_nLength;

		/// <summary>
		/// Length of the most recent binary block
		/// </summary>

		private	int							m_nBinLength;

		/// <summary>
		/// Current data element group number
		/// </summary>

		private	int							m_nDEG = 1;

		/// <summary>
		/// Previous data element group number
		/// </summary>

		private int							m_nPrevDEG = 0;

		/// <summary>
		/// Current data element number
		/// </summary>

		private	int							m_nGD = 1;

		/// <summary>
		/// Previous data element number
		/// </summary>

		private	int							m_nPrevGD = 0;

		/// <summary>
		/// Current scanning state
		/// </summary>

		private	FinSegmentScannerState		m_nState = FinSegmentScannerState.StartElement;

		//==================================================================
		// PRIVATE METHODS
		//==================================================================

		private void
		_StartDEG()
		{
			// Records the element just finished before advancing. Example: after "A:B:C+", PrevDEG
			// is 1, PrevGD is 3, DEG is 2 and GD is 1.
			m_nPrevDEG = m_nDEG;
			m_nPrevGD = m_nGD;
			++m_nDEG;
			m_nGD = 1;
			m_nState = FinSegmentScannerState.StartElement;
		}

		private void
		_StartGD()
		{
			m_nPrevDEG = m_nDEG;
			m_nPrevGD = m_nGD;
			++m_nGD;
			m_nState = FinSegmentScannerState.StartElement;
		}
	}

	#endregion
}
