using System;
using System.IO;
using System.Collections;

using Galvira.Swift;

namespace Galvira.FinTS
{
	#region FinDekaFondsList

	/// <summary>
	/// Order to retrieve a list of Deka fonds.
	/// </summary>
	/// <remarks>
	/// <para>This order is only of significance to Deka banking customers.</para>
	/// </remarks>

	public class FinDekaFondsList : FinOrder
	{
		/// <summary>
		/// Retrieve as list of <see cref="FinDekaFondsListEntry"/> objects.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This list is filled from response segments that supply the
		/// list form, and is <b>null</b> if there were none.
		/// </para>
		/// </remarks>

		public IList			DekaFondsList		{get {return m_vFondsList;} }

		/// <summary>
		/// Retrieve as a SWIFT MT535 (Statement of Holdings) object.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property retrieves the contents of the <see cref="DekaFondsSwiftBuffer"/>
		/// as a <see cref="SwiftStatementOfHoldings"/> object.
		/// </para>
		/// </remarks>

		public SwiftStatementOfHoldings
						DekaFondsSwift		{get {
												// Parsed afresh from the raw buffer on every read.
												// Returns null when no version 1 segment delivered
												// data.
												if( m_aBuffer == null ) {
													return null;
												}
												// Wraps only the used slice of the buffer, read-only
												// and without copying the bytes.
												MemoryStream	aMemStream = new MemoryStream(m_aBuffer.Bytes, m_aBuffer.Offset, m_aBuffer.Length, false);
												SwiftReader		aReader = new SwiftReader(aMemStream, SwiftOptions.AllColons);
												SwiftStatementOfHoldings aSwift = SwiftStatementOfHoldings.Read(535, aReader);
												return aSwift;
											}
						}

		/// <summary>
		/// Retrieve as "raw" SWIFT MT535 text. This is exactly what was returned
		/// by the bank.
		/// </summary>

		public FinByteBuffer	DekaFondsSwiftBuffer	{get {return m_aBuffer;} }

		/// <summary>
		/// Called after all communication is complete, to collect the
		/// results from the response segments.
		/// </summary>

		protected override void
		OnExecuteComplete()
		{
			foreach( FinSegment aSeg in ResponseSegments ) {
				if( aSeg.Version == 1 ) {
					// This segment version supplies SWIFT MT535
					FinByteBuffer	aBuffer = aSeg.GetBinaryElement(2, 1);
					if( aBuffer != null ) {
						// Data split over several version 1 segments is joined in arrival order
						// into the first buffer.
						if( m_aBuffer == null) {
							m_aBuffer = aBuffer;
						} else {
							m_aBuffer.AppendByteBuffer(aBuffer);
						}
					}
				} else {
					// Other versions supply the list form
					if( m_vFondsList == null ) {
						// Created on the first list-form segment, so the list stays null only when
						// none arrived.
						m_vFondsList = new ArrayList();
					}
					// List entries start at data element group 4. A segment with fewer groups adds
					// none.
					for( int n = aSeg.MaxDEG, i = 4; i <= n; i++ ) {
						FinDekaFondsListEntry	aFond = new FinDekaFondsListEntry(aSeg, i);
						m_vFondsList.Add(aFond);
					}
				}
			}
		}

		/// <summary>
		/// Called by an internal method to allow for an order specification
		/// to disable insertion of a scroll reference. When it returns <b>false</b>,
		/// the scroll reference element is not inserted into the order segment.
		/// </summary>
		/// <param name="sScrollRef">Supplied by caller.</param>
		/// <returns><b>true</b> if <c>sScrollRef</c> was accepted and will be
		/// inserted in the order segment, or <b>false</b> to discard
		/// the supplied scroll reference.</returns>

		protected override bool
		InsertScrollRef(string sScrollRef)
		{
			if( sScrollRef == null ) {
				throw new ArgumentNullException();
			}
			// Scroll references must be 1 to 35 characters and go into group 4, element 1 of the
			// order segment.
			if( sScrollRef.Length == 0 || sScrollRef.Length > 35 ) {
				throw new ArgumentOutOfRangeException();
			}
			this.OrderSegment.SetStringElement(4, 1, sScrollRef);
			return true;
		}

		private ArrayList		m_vFondsList = null;
		private FinByteBuffer	m_aBuffer = null;

		//------------------------------------------------------------------

		/// <summary>
		/// Internal constructor.
		/// </summary>
		/// <param name="aOrderSegment">Order segment.</param>

		internal
		FinDekaFondsList(FinSegment aOrderSegment) : base(aOrderSegment)
		{
		}
	}

	#endregion
}
