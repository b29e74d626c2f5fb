using System;

#pragma warning disable 0618

namespace Galvira.FinTS
{
	/// <summary>
	/// FinOrderBuilder subclass taking parameter specification of EuroSTP order from
	/// <c>FinContact</c>. It also provides functions to fetch the allowed country codes
	/// and to build EuroSTP orders from DTAZV data.
	/// </summary>
	public class FinEuroSTPPaymtBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Creates a new <c>FinEuroSTPPaymtBuilder</c> with given parameters stored inside corresponding
		/// <c>FinContact</c> object.
		/// </summary>
		/// <param name="aContact">The <c>FinContact</c> object providing the bank parameters.</param>
		public FinEuroSTPPaymtBuilder(FinContact aContact)
			: base(
			aContact,
			FinAcctTypeClass.Giro)
		{
			// Candidates are listed from the newest segment version down to version 1. The
			// parameter layout read by the members below depends on which version is in effect.
			FinOrderSegmentInfo [] aChallengeCandidates = new FinOrderSegmentInfo[]
				{
					new FinOrderSegmentInfo( "HKSTP", "HISTPS",3, 300),
					new FinOrderSegmentInfo( "HKSTP", "HISTPS",2, 300),
					new FinOrderSegmentInfo( "HKSTP", "HISTPS",1, 300)
				};

			this.Init(aChallengeCandidates);
		}

		/// <summary>
		/// Fetches the handbook version, if the order type is supported
		/// by the bank at all.
		/// </summary>
		public int HandbookVersion
		{
			get
			{
				// Version 3 and later read the handbook version from parameter 1. Version 2 yields
				// 2004, and older versions yield 2003.
				if (!this.IsSupported)
					return 0;
				int nSegmentVersion = this.SegmentVersion;
				if (nSegmentVersion >= 3)
					return this.GetIntegerParameter(1);
				if (nSegmentVersion == 2)
					return 2004;
				return 2003;
			}
		}

		/// <summary>
		/// Fetches the maximum number of transactions, if the order type
		/// is supported at all.
		/// </summary>
		public int MaxNoTrecs
		{
			get
			{
				if (!this.IsSupported)
					return 0;
				// From version 3 on, parameter 1 holds the handbook version, so the transaction
				// limit moves from parameter 1 to parameter 2.
				int nIndex = (this.SegmentVersion >= 3) ? 2 : 1;
				return this.GetIntegerParameter( nIndex );
			}
		}

		/// <summary>
		/// Gets all allowed country codes from the order parameters, if the
		/// order type is supported at all.
		/// </summary>
		/// <param name="fAlphaCountryCodes">Specifies whether to get alphabetic country codes or get numerics.</param>
		/// <returns></returns>
		public string[] GetAllowedCountryCodes( bool fAlphaCountryCodes )
		{
			if ( !IsSupported )
				throw new InvalidOperationException();

			System.Collections.ArrayList aCodes = new System.Collections.ArrayList(40);

			// Country codes begin at parameter 5 for version 3 and later, and at parameter 2
			// otherwise. At most 99 parameters are read. Reading stops at the first null, and
			// entries that are not exactly two characters long are skipped. In numeric mode, an
			// alpha code missing from AlphaCountryCodes is left out.
			int nIndex = (this.SegmentVersion >= 3) ? 5 : 2;
			for (int i = nIndex ; i < ( nIndex + 99 ) ; i++)
			{
				string sCode = this.GetStringParameter( i );
				if ( null == sCode )
					break;
				if (sCode.Length == 2)
				{
					if ( !fAlphaCountryCodes )
						sCode = Galvira.FinTS.FinIntRemitt.GetNumericCountryCode(sCode);
					if (null != sCode)
						aCodes.Add(sCode);
				}
			}
			return (string[]) aCodes.ToArray( typeof(string) );
		}

		/// <summary>
		/// Builds a EuroSTP segment (HKSTP) from a FinIntRemitt object.
		/// </summary>
		/// <param name="aIntRemitt">A valid FinIntRemitt containing data to fill in the FinOrder payment info.</param>
		/// <returns>The actual FinOrder object.</returns>
		public FinOrder Build(FinIntRemitt aIntRemitt)
		{
			if (aIntRemitt == null)
				throw new ArgumentNullException();
			if (!aIntRemitt.IsValidEuStdRemitt)
				throw new ArgumentException();
			if (!IsSupported)
				throw new InvalidOperationException();

			// Build contents of DTAZV element
			int nHandbookVersion = HandbookVersion;
			FinDtaBuilder dtcBuilder = FinDtaBuilder.GenerateDTAZV(aIntRemitt, nHandbookVersion);
			byte[] abDtaData = dtcBuilder.ToBytes();

			// Build an HKSTP segment
			FinSegment bankRequest = this.BuildOrderSegment(aIntRemitt.OrderingCustAcct);
			// From version 3 on, element 3 holds the handbook version and element 4 holds the
			// DTAZV bytes. Older versions put the bytes in element 3.
			if (this.SegmentVersion >= 3)
			{
				bankRequest.SetIntegerElement(3, 1, nHandbookVersion);
				bankRequest.SetBinaryElement(4, 1, abDtaData);
			}
			else
			{
				bankRequest.SetBinaryElement(3, 1, abDtaData);
			}

			string sChallengeParameter = aIntRemitt.PayeeAcct.IBAN;
			FinOrder aOrder = new
				FinOrder( bankRequest );
			aOrder.OrderAmount = aIntRemitt.Amount;
			// The challenge class is 21 when the payee IBAN contains fewer than two digits, and 20
			// otherwise.
			aOrder.OrderChallengeClass = ( Galvira.FinTS.FinUtil.DigitCount(sChallengeParameter) < 2 ) ? 21 : 20;
			aOrder.OrderChallengeParameter = sChallengeParameter;
			return aOrder;
		}		
	}
}
