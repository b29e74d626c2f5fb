using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
	public
	class FinSubmitDirDebRejectBuilder
		: FinOrderBuilder
	{
		public
		FinSubmitDirDebRejectBuilder(
			FinContact aContact
			)
			: base( aContact, FinAcctTypeClass.Giro )
		{
			// Candidates are listed from version 2 down to version 1. Elements 9 and 10 are only
			// written for version 2 and later.
			FinOrderSegmentInfo[] aChallengeCandidates = new FinOrderSegmentInfo[]
				{ new FinOrderSegmentInfo( "HKLSW" , "HILSWS" , 2, 300),
					new FinOrderSegmentInfo( "HKLSW" , "HILSWS" , 1, 300)
				};
			this.Init( aChallengeCandidates );
		}


		/// <summary>
		/// Builds a "Submit direct debit Rejection" order for the given account
		/// </summary>
		/// <param name="aCustAcct">Creditor's account</param>
		/// <param name="aStmtLine">The entry for which to submit a rejection</param>
		/// <param name="sOrderID">Requested order ID. Disable by setting to null.</param>
		/// <returns>A valid FinOrder object if sucessful.</returns>
		public
		FinOrder Build(	FinAcct aCustAcct , SwiftStatementLine aStmtLine , string sOrderID )
		{
			if ( ( (object) aCustAcct == null ) || ( (object) aStmtLine == null ) )
				throw new ArgumentNullException();

			FinSegment aOrderSegment = BuildOrderSegment( aCustAcct );

			// Element positions are fixed by the segment layout: 3 holds the entry date, 4 the
			// amount, and 5 the counterparty account, which is always sent with CountryCode "280".
			// Elements 7 and 8 are set only when present.
			aOrderSegment.SetDateElement( 3, 1, aStmtLine.EntryDate );
			aOrderSegment.SetAmount( 4, 1, aStmtLine.Amount );
			
			//Kontoangaben
			FinAcct aGiroCounterparty = new FinAcct();
			aGiroCounterparty.AcctNo = aStmtLine.PayeePayerAcctNo;
			aGiroCounterparty.BankCode = aStmtLine.PayeePayerBankCode;

			aGiroCounterparty.CountryCode = "280"; //Germany

			aOrderSegment.SetAccount( 5, true , aGiroCounterparty );

			//NAME on remote
			aOrderSegment.SetStringElement( 6, 1, aStmtLine.PayeePayerName1 );
			if ( aStmtLine.PayeePayerName2 != null )
				aOrderSegment.SetStringElement( 7, 1, aStmtLine.PayeePayerName2 );

			//Prima-Nota-Nr
			if ( aStmtLine.PrimaNotaNo != null )
				aOrderSegment.SetStringElement( 8, 1, aStmtLine.PrimaNotaNo );

			if ( aOrderSegment.Version >= 2 )
			{
				//Payment purpose
				string[] aPaymtPurposeLines = aStmtLine.PaymtPurpose;
				if ( aPaymtPurposeLines != null )
				{
				    for ( int i = 0 ; i < aPaymtPurposeLines.Length ; i++ )
				    {
					    // Each purpose line is converted to the DTA character set and trimmed,
					    // then stored in element 9 in groups 1 to n, in the original line order.
					    string sTmp = FinConvert.ToDta( aPaymtPurposeLines[i] , true ).Trim();
					    aOrderSegment.SetStringElement( 9 , 1+i , sTmp );
				    }
				}

				// Order reference ID
				if ( null != sOrderID )
				{
					aOrderSegment.SetStringElement( 10, 1, sOrderID );
				}
			}

			FinOrder aLswOrder = new
				FinOrder( aOrderSegment );
			aLswOrder.OrderAmount = aStmtLine.Amount;
			// The challenge uses the fixed class 10, with the counterparty account number as its
			// parameter.
			aLswOrder.OrderChallengeClass = 10;
			aLswOrder.OrderChallengeParameter = aStmtLine.PayeePayerAcctNo;
			return aLswOrder;
		} //end Build
	} //end class
}
