using System;

namespace Galvira.FinTS
{
	// ======================================================================
	/// <summary>
	/// The base class of all FinTS single order builders.
	/// </summary>
	public abstract class FinSingOrderBuilder : FinOrderBuilder
	{
		// ------------------------------------------------------------------
		/// <summary>
		/// Sets up all fields common to all single order builders.
		/// </summary>
		/// <param name="aContact">The communication contact with the bank's server.</param>
		protected FinSingOrderBuilder(FinContact aContact) : 
			base(aContact, FinAcctTypeClass.Giro)
		{
		}
		int m_nMaxNoPaymtPurposeLinesGD = 1; // PPD defines 2:1         / PPD version 2 defines 2:2
		int m_nSupportedTextKeysGD = 2;      // PPD defines 2:2 - 2:22 / PPD version 2 defines 2:3 - 2:23

		// ------------------------------------------------------------------
		/// <summary>
		/// Sets the GD indices with the corresponding bank params.
		/// </summary>
		/// <param name="nMaxNoPaymtPurposeLinesGD">Index of the data element containing the max number of lines of payment purpose for an order.</param>
		/// <param name="nSupportedTextKeysGD">Index of the first data element containing supported text keys.</param>
		protected void SetParamsGD(int nMaxNoPaymtPurposeLinesGD, int nSupportedTextKeysGD)
		{
			// This only stores the indices, so calling it before or after Init makes no
			// difference.
			m_nMaxNoPaymtPurposeLinesGD = nMaxNoPaymtPurposeLinesGD;
			m_nSupportedTextKeysGD = nSupportedTextKeysGD;
		}
	
		// ------------------------------------------------------------------
		/// <summary>
		/// The maximum number of lines of payment purpose for an order.
		/// </summary>
		public int MaxNoPaymtPurposeLines
		{
			get
			{
				return GetIntegerParameter(m_nMaxNoPaymtPurposeLinesGD);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The supported text keys.
		/// </summary>
		public string[] SupportedTextKeys
		{
			get
			{
				// Keys run from the first key GD up to ParameterCount inclusive. For example,
				// ParameterCount 22 and first key GD 2 give 21 keys, GD 2 to 22.
				int nCount = ParameterCount - m_nSupportedTextKeysGD + 1;
				string[] vKeys = new string[nCount];
				for (int ii=0; ii<nCount; ii++)
				{
					vKeys[ii] = GetStringParameter(ii + m_nSupportedTextKeysGD);
				}
				return vKeys;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Returns true if if the given FinTs text key is understood by the bank.
		/// </summary>
		public bool IsSupportedTextKey(string sTextKey)
		{
			if (sTextKey == null)
				throw new ArgumentNullException();

			int nCount = ParameterCount - m_nSupportedTextKeysGD + 1;
			for (int ii=0; ii<nCount; ii++)
			{
				string sSupportedTextKey = GetStringParameter(ii + m_nSupportedTextKeysGD);
				// The comparison is exact and case-sensitive.
				if (sTextKey == sSupportedTextKey)
					return true;
			}

			return false;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Creates a FinOrder with the correct FinTS version and segment version.
		/// </summary>
		public virtual FinOrder Build(FinRemitt aRemitt)
		{
			if (aRemitt == null)
				throw new ArgumentNullException();

			FinSegment aOrderSegment = BuildRemittSegment(aRemitt);

			FinOrder aOrder = new FinOrder(aOrderSegment);
			aOrder.OrderAmount = aRemitt.Amount;
			// The payee or payer account number serves as the challenge parameter of the order.
			aOrder.OrderChallengeClass = (int)FinChallengeClass.RemittCvas;
			aOrder.OrderChallengeParameter = aRemitt.PayeePayerAcct.AcctNo;
			return aOrder;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Fills in the remitt values.
		/// </summary>
		/// <param name="aRemitt">The remitt to execute.</param>
		protected FinSegment BuildRemittSegment(FinRemitt aRemitt)
		{
			// This throws InvalidOperationException when no supported segment version was found.
			// The payee account below carries a subaccount characteristic only when the chosen
			// segment belongs to FinTS 220 or later, i.e. 220 or 300.
			FinSegment aOrderSegment = BuildOrderSegment(aRemitt.OrderingCustAcct);

			// set the payee (payer) account
			aOrderSegment.SetAccount((int)FinRemittSegEl.PayeePayerAcct, FinTSVersion >= 220, aRemitt.PayeePayerAcct);

			// set the payee/payer name, with FinTS header notation
			string sName = FinConvert.ToDta(aRemitt.PayeePayerName1, true).Trim();
			aOrderSegment.SetStringElement((int)FinRemittSegEl.PayeePayerName, 1, sName);

			// The second name line is optional and left empty when null.
			if (aRemitt.PayeePayerName2 != null)
			{
				sName = FinConvert.ToDta(aRemitt.PayeePayerName2, true).Trim();
				aOrderSegment.SetStringElement(5, 1, sName);
			}

			// set the amount of the remitt
			aOrderSegment.SetAmount((int)FinRemittSegEl.RemittAmount, 1, aRemitt.Amount);

			// set the fints text key
			aOrderSegment.SetStringElement((int)FinRemittSegEl.TextKey, 1, aRemitt.TextKey);
			if (aRemitt.TextKeyExt != null)
				aOrderSegment.SetStringElement((int)FinRemittSegEl.TextKeyExt, 1, aRemitt.TextKeyExt);

			// add payment purpose lines, in FinTs header notation
			string[] vPaymtPurpose = aRemitt.PaymtPurpose;
			if (vPaymtPurpose != null)
			{
				for (int ii=0; ii<vPaymtPurpose.Length; ii++)
				{
					sName = FinConvert.ToDta(vPaymtPurpose[ii], true).Trim();
					// Each purpose line fills the next GD of the same element, starting at 1.
					// Callers must keep the line count within MaxNoPaymtPurposeLines.
					aOrderSegment.SetStringElement((int)FinRemittSegEl.PaymtPurpose, 1+ii, sName);
				}
			}

			// set the scheduled date, if any
			if (!aRemitt.ScheduledDate.IsNull)
				aOrderSegment.SetDateElement((int)FinSingXferPostdatedSegEl.ScheduledDate, 1, aRemitt.ScheduledDate);

			// add the order-id of the original order
			if (aRemitt.OrderID != null)
				aOrderSegment.SetStringElement((int)FinRemittSegEl.OrderID, 1, aRemitt.OrderID);

			return aOrderSegment;
		}
	}

	// ----------------------------------------------------------------------
	/// <summary>
	/// A FinSubmitPostdatedSingRemittBuilder supplies FinOrder objects that create FinTS order
	/// segments for requests to submit a single deferred remittance. 
	/// </summary>
	public class FinSubmitPostdatedSingRemittBuilder : FinSingOrderBuilder
	{
		// ------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aContact">The communication contact with the bank's server.</param>
		public FinSubmitPostdatedSingRemittBuilder(FinContact aContact) : 
			base(aContact)
		{
			// The list is ordered newest first, and Init's second pass follows this order when the
			// contact's exact FinTS version is not offered. FinTS 210 and 201 share segment
			// version 2.
			FinOrderSegmentInfo[] vSegInfo = new FinOrderSegmentInfo[4]
				{
				  new FinOrderSegmentInfo("HKTUE", "HITUES", 4, 300),
				  new FinOrderSegmentInfo("HKTUE", "HITUES", 3, 220),
				  new FinOrderSegmentInfo("HKTUE", "HITUES", 2, 210),
				  new FinOrderSegmentInfo("HKTUE", "HITUES", 2, 201),
				};

			// A false result leaves the builder unsupported, so check IsSupported before calling
			// Build.
			Init(vSegInfo);

			// set indexes of the BPD elements
			SetParamsGD((int)FinSubmitPostdatedRemittBankParamEl.MaxNoPaymtPurposeLines,
						(int)FinSubmitPostdatedRemittBankParamEl.SupportedTextKeys);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The minimum number of days in the future a deferred remittance must be scheduled (in days).
		/// </summary>
		public int MinLeadTime
		{
			get
			{
				return GetIntegerParameter((int)FinSubmitPostdatedRemittBankParamEl.MinLeadTime);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The maximum number of days in the future deferred remittances can be scheduled (in days).
		/// </summary>
		public int MaxLeadTime
		{
			get
			{
				return GetIntegerParameter((int)FinSubmitPostdatedRemittBankParamEl.MaxLeadTime);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Creates a FinOrder with the correct FinTS version and order segment version.
		/// </summary>
		public override FinOrder Build(FinRemitt aRemitt)
		{
			FinSegment aOrderSegment = BuildRemittSegment(aRemitt);

			// This is the same as the base Build but returns the postdated order type.
			FinSubmitPostdatedSingRemitt aOrder = new FinSubmitPostdatedSingRemitt(aOrderSegment);
			aOrder.OrderAmount = aRemitt.Amount;
			aOrder.OrderChallengeClass = (int)FinChallengeClass.RemittCvas;
			aOrder.OrderChallengeParameter = aRemitt.PayeePayerAcct.AcctNo;
			return aOrder;
		}
	}

	// ======================================================================
	/// <summary>
	/// Provides FinFixedtermDepositInventory objects for retrieving the inventory of fixed-term deposits.
	/// </summary>
	public class FinFixedtermDepositInventoryBuilder : FinOrderBuilder
	{
		// ------------------------------------------------------------------
		public FinFixedtermDepositInventory Build(FinAcct aDepositAcct, 
			string  sContractRef, 
			bool    fAllAcct, 
			int     nMaxNoEntries, 
			string  sScrollRef)
		{
			// This throws InvalidOperationException when the bank offers no supported HKFGB
			// version.
			FinSegment aSegment = BuildOrderSegment(aDepositAcct);

			if (sContractRef != null)
				aSegment.SetStringElement(3, 1, sContractRef);

			// This element is always written, unlike the optional elements around it.
			aSegment.SetBoolElement(4, 1, fAllAcct);

			// Zero or a negative value leaves the maximum unset.
			if (nMaxNoEntries > 0)
				aSegment.SetIntegerElement(5, 1, nMaxNoEntries);

			if (sScrollRef != null)
				aSegment.SetStringElement(6, 1, sScrollRef);

			return new FinFixedtermDepositInventory(aSegment);
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aContact">The communication contact with the bank's server.</param>
		public FinFixedtermDepositInventoryBuilder(FinContact aContact) : 
			base(aContact, FinAcctTypeClass.FixedtermDeposit)
		{
			// The FixedtermDeposit class is used when the UPD is searched for the account's
			// subaccount characteristic.
			FinOrderSegmentInfo[] vSegInfo = new FinOrderSegmentInfo[4]
				{
					new FinOrderSegmentInfo("HKFGB", "HIFGBS", 4, 300),
					new FinOrderSegmentInfo("HKFGB", "HIFGBS", 3, 220),
					new FinOrderSegmentInfo("HKFGB", "HIFGBS", 2, 210),
					new FinOrderSegmentInfo("HKFGB", "HIFGBS", 2, 201),
				};
			Init(vSegInfo);
		}
	}
}
