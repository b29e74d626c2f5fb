/*
 * Collects the binary statement data from a portfolio order's response segments into one buffer
 * and parses it on demand as a SWIFT statement of holdings. OnExecuteComplete fills the private
 * buffer that both read properties use, and until it has run they return null. The order segment's
 * version decides the SWIFT message type, and with it the parser. The version also decides which
 * data element InsertScrollRef writes.
 */
using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
//--
//! FinPortfList downloads a securities portfolio statement as a SWIFT message.
//-
public class FinPortfList : FinOrder
{
	//--
	//! PortfSecuritiesList
	//!
	//! Fetch the securities list result. The type will depend on the SwiftMessageType
    //! of the order.
	//-
	public SwiftStatementOfHoldings PortfSecuritiesList
	{
		get
		{
			// Nothing has been received until OnExecuteComplete finds a non-empty binary element,
			// so there is nothing to parse.
			if (m_aPortfSecuritiesListBuffer == null)
			{
				return null;
			}
			
			const int SWIFT_MSG_TYPE_535 = 535;
			const int SWIFT_MSG_TYPE_571 = 571;
			switch(SwiftMessageType)
			{
                case SWIFT_MSG_TYPE_535:
                case SWIFT_MSG_TYPE_571:
                {
                    System.IO.MemoryStream aBinStrm;
                    // The stream is a read-only view over the used range of the buffer, and each
                    // get builds a new stream and reader and parses the whole message again.
                    aBinStrm = new System.IO.MemoryStream(m_aPortfSecuritiesListBuffer.Bytes, m_aPortfSecuritiesListBuffer.Offset, m_aPortfSecuritiesListBuffer.Length, false);
                    SwiftReader aRdr = new SwiftReader(aBinStrm, SwiftOptions.All);
                    SwiftStatementOfHoldings aStatements = SwiftStatementOfHoldings.Read(SwiftMessageType, aRdr);
                    return aStatements;
                }
                // Message type 0 comes from a segment version outside 1 to 6 and has no parser
                // here, so only the raw buffer is available then.
                default:
                    return null;
			}
		}
	}

	//--
	//! PortfSecuritiesListBuffer
	//!
	//! Fetch the raw Swift message, which you may pass yourself to the
	//! Galvira.Swift.SwiftReader class.
	//-
	public FinByteBuffer PortfSecuritiesListBuffer
	{
		get
		{
			return m_aPortfSecuritiesListBuffer;
		}
	}

	//------------------------------------------------------------------------------------------

	//--
	//! SwiftMessageType
	//!
	//! The SWIFT message type of the statement, derived from the order segment version:
	//! 571 for versions 1, 2 and 4, 535 for versions 3, 5 and 6, otherwise 0.
	//-
	public int SwiftMessageType
	{
		get
		{
			int nSwiftMessageType = 0;
			// For example, version 5 gives 535, while version 7 falls through to 0.
			switch(OrderSegment.Version)
			{
                case 1:
                case 2:
                case 4:
                    nSwiftMessageType = 571;
                    break;
                case 3:
                case 5:
                case 6:
                    nSwiftMessageType = 535;
                    break;
                default:
                    break;
			}
			return nSwiftMessageType;
		}
	}

	internal FinPortfList ( FinSegment aOrderSegment ) : base(aOrderSegment)
	{
	}

	//-----------------------------------------------------------------------------------------

    //--
    //! OnExecuteComplete
    //-
    protected override void OnExecuteComplete ()
    {
        // Each segment with a non-empty binary element 2,1 adds to one continuous message, in
        // response order.
        foreach ( FinSegment aResponseSegment in ResponseSegments )
        {
            FinByteBuffer aSwiftByteBuffer = aResponseSegment.GetBinaryElement(2,1);
            if (aSwiftByteBuffer != null && aSwiftByteBuffer.Length > 0)
            {
                if (m_aPortfSecuritiesListBuffer == null)
                {
                    // The first buffer becomes the accumulator itself, so later appends extend
                    // that same object.
                    m_aPortfSecuritiesListBuffer = aSwiftByteBuffer;
                }
                else
                {
                    if (m_aPortfSecuritiesListBuffer.Length > 0)
                    {
                        byte nLastB = m_aPortfSecuritiesListBuffer[m_aPortfSecuritiesListBuffer.Length-1];
                        byte nNextA = aSwiftByteBuffer[0];
                        // When the text so far ends in '-' and the next part starts with ':', CR
                        // LF (13, 10) is put between them, so '...-' plus ':...' becomes
                        // '...-\r\n:...'; any other join is appended directly.
                        if (nLastB == '-' && nNextA == ':')
                        {
                            m_aPortfSecuritiesListBuffer.AppendByte(13);
                            m_aPortfSecuritiesListBuffer.AppendByte(10);
                        }
                    }
                    m_aPortfSecuritiesListBuffer.AppendByteBuffer(aSwiftByteBuffer);
                }
            }
        }
    }

    //--
    //! InsertScrollRef
    //-
    protected override bool InsertScrollRef ( string sScrollRef )
    {
        if (sScrollRef == null)
        {
            throw new ArgumentNullException();
        }

        // Accepted lengths are 1 to 35 characters, and anything else throws before the segment is
        // touched.
        if (sScrollRef.Length == 0 || sScrollRef.Length > 35)
        {
            throw new ArgumentOutOfRangeException();
        }

        // Versions 4 and higher keep the reference in data element 6 and older ones in element 4,
        // so version 3 writes element 4.
        int nPathElement = OrderSegment.Version >= 4 ? 6 : 4;

        OrderSegment.SetStringElement(nPathElement, 1, sScrollRef);
        return true;
    }

	private FinByteBuffer m_aPortfSecuritiesListBuffer;
}
}
