using System;
using System.Security.Cryptography;
using Galvira.FinTS.Online;
using Galvira.SmartCard;

namespace Galvira.FinTS
{
	/// <summary>
	/// The base class of all order and retrieval builders.
	/// </summary>
	public abstract class FinOrderBuilder
	{
		// ------------------------------------------------------------------
		/// <summary>
		/// Sets up all fields common to all order builders
		/// </summary>
		/// <param name="aContact">The communication contact with the bank's server.</param>
		/// <param name="nAcctTypeClass">The bank account type of all accounts used with the order builder.</param>
		protected FinOrderBuilder(FinContact aContact, FinAcctTypeClass nAcctTypeClass)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			m_aContact      = aContact;
			m_nAcctTypeClass = nAcctTypeClass;
		}
		FinContact         m_aContact;
		FinAcctTypeClass   m_nAcctTypeClass;
		/// <summary>
		/// Set together with m_aBankParamSegment by Init. While either is null, the builder is
		/// unsupported: the properties return 0 or null and the parameter getters throw
		/// InvalidOperationException.
		/// </summary>
		FinOrderSegmentInfo m_aSegmentInfo;
		FinSegment          m_aBankParamSegment;
		/// <summary>
		/// Both flags keep their previous values (false on a new builder) when there is no BPD or
		/// it reports a value other than -1, 0 or 1 for the order type.
		/// </summary>
		bool                m_fTanSecuritySupported;  // used for UPD info
		bool                m_fTanRequired;           // used for UPD info

		// ------------------------------------------------------------------
		/// <summary>
		/// The FinTS version used in the current order segment.
		/// </summary>
		public int FinTSVersion
		{
			get
			{
				if (m_aSegmentInfo == null)
					return 0;

				return m_aSegmentInfo.FinTSVersion;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The order type of the current order segment.
		/// </summary>
		public string OrderSegmentType
		{
			get
			{
				if (m_aSegmentInfo == null)
					return null;

				return m_aSegmentInfo.OrderSegmentType;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The parameter type of the current order segment.
		/// </summary>
		public string ParamSegmentType
		{
			get
			{
				if (m_aSegmentInfo == null)
					return null;

				return m_aSegmentInfo.ParamSegmentType;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The order segment version of the current order segment.
		/// </summary>
		public int SegmentVersion
		{
			get
			{
				if (m_aSegmentInfo == null)
					return 0;

				return m_aSegmentInfo.SegmentVersion;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The index for the group of bank parameters in the BPD.
		/// </summary>
		public int ParameterDEG
		{
			get
			{
				if (m_aSegmentInfo == null)
					return 0;

				return m_aSegmentInfo.ParameterDEG;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The number of elements in the group of bank parameters in the BPD.
		/// </summary>
		public int ParameterCount
		{
			get
			{
				if (m_aSegmentInfo == null || m_aBankParamSegment == null)
					return 0;

				// Taken from MaxGD of the parameter group. Subclasses use it as the last GD index
				// when enumerating parameters.
				return m_aBankParamSegment.MaxGD(m_aSegmentInfo.ParameterDEG);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Creates the FinTS order segment and sets all common fields.
		/// </summary>
		/// <param name="aOrderAcct">The bank account to use with the order.</param>
		/// <returns>The FinSegment containing the order.</returns>
		protected FinSegment BuildOrderSegment(FinAcct aOrderAcct)
		{
			// m_aSegmentInfo is set in the same Init call, so this check also covers its use
			// below. An unsupported order type fails here.
			if (m_aBankParamSegment == null)
				throw new InvalidOperationException();

			FinSegment aOrderSegment = new FinSegment(m_aSegmentInfo.OrderSegmentType, m_aSegmentInfo.SegmentVersion);

			if (aOrderAcct != null)
			{
				// Accounts taken from the UPD are used as they are. Others get a missing
				// subaccount characteristic from the UPD, which modifies the caller's FinAcct.
				if (m_aSegmentInfo.WithSubAcctCharacteristic && !aOrderAcct.FromUPD)
				{
					if (aOrderAcct.SubAcctCharacteristic == null || aOrderAcct.SubAcctCharacteristic == "") 
						_AugmentSubAcctCharacteristic(aOrderAcct);
				}

				// Element 2 always holds the ordering account. The flag decides whether the
				// subaccount characteristic is written.
				aOrderSegment.SetAccount(2, m_aSegmentInfo.WithSubAcctCharacteristic, aOrderAcct);
			}

			return aOrderSegment;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Creates the FinTS order segment and sets all common fields.
		/// </summary>
		protected FinSegment BuildOrderSegment()
		{
			return BuildOrderSegment((FinAcct)null);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Gets a string type bank parameter. 
		/// </summary>
		/// <param name="nGD">The position of the bank parameter relative to the group index.</param>
		/// <returns>The string value.</returns>
		public string GetStringParameter(int nGD)
		{
			if (m_aSegmentInfo == null || m_aBankParamSegment == null)
				throw new InvalidOperationException();

			return m_aBankParamSegment.GetStringElement(m_aSegmentInfo.ParameterDEG, nGD);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Gets an integer type bank parameter. 
		/// </summary>
		/// <param name="nGD">The position of the bank parameter relative to the group index.</param>
		/// <returns>The integer value.</returns>
		public int GetIntegerParameter(int nGD)
		{
			if (m_aSegmentInfo == null || m_aBankParamSegment == null)
				throw new InvalidOperationException();

			return m_aBankParamSegment.GetIntegerElement(m_aSegmentInfo.ParameterDEG, nGD);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Gets a yes/no type bank parameter. 
		/// </summary>
		/// <param name="nGD">The position of the bank parameter relative to the group index.</param>
		/// <returns>The yes/no value.</returns>
		public bool GetBoolParameter(int nGD)
		{
			if (m_aSegmentInfo == null || m_aBankParamSegment == null)
				throw new InvalidOperationException();

			return m_aBankParamSegment.GetBoolElement(m_aSegmentInfo.ParameterDEG, nGD);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Returns true if the order type is supported by the bank.
		/// </summary>
		public bool IsSupported
		{
			get
			{
				return (m_aSegmentInfo != null && m_aBankParamSegment != null);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The current order segment info.
		/// </summary>
		public FinOrderSegmentInfo OrderSegmentInfo
		{
			get
			{
				return m_aSegmentInfo;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The bank's parameter segment for the order type supported.
		/// </summary>
		public FinSegment BankParamSegment
		{
			get
			{
				return m_aBankParamSegment;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The maximum number of orders allowed for each dialog.
		/// </summary>
		public int MaxOrders
		{
			get
			{
				if (m_aBankParamSegment == null)
					return 0;

				return m_aBankParamSegment.GetIntegerElement(2, 1);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The minimum number of signatures required for a single order of this order type.
		/// </summary>
		public int MinSignatures
		{
			get
			{
				if (m_aBankParamSegment == null)
					return 0;

				return m_aBankParamSegment.GetIntegerElement(3, 1);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// The FinTS security level to use when signing the order (for FinTS version 2.01 and higher).
		/// </summary>
		public int SecurityLevel
		{
			get
			{
				if (m_aSegmentInfo == null || m_aBankParamSegment == null)
					return 0;

				// Segment versions without a security level element always sign with level 1.
				if (!m_aSegmentInfo.WithSecurityLevel)
					return 1;

				return m_aBankParamSegment.GetIntegerElement(4, 1);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// External signatures (TAN) allowed - for UPD info.
		/// </summary>
		public bool TanSecuritySupported
		{
			get
			{
				return (m_fTanSecuritySupported);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// External signature required - for UPD info
		/// </summary>
		public bool TanRequired
		{
			get
			{
				return (m_fTanRequired);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Initializes the builder selecting the order segment version that fits best to the contact's fints version.
		/// </summary>
		/// <param name="vaSegmentInfos">List of order segments, each with associated version number.</param>
		/// <returns>True if a fitting segment version could be found, false if the order type is not supported.</returns>
		protected bool Init(FinOrderSegmentInfo[] vaSegmentInfos)
		{
			if (vaSegmentInfos == null)
				throw new ArgumentNullException();
			if (vaSegmentInfos.Length < 1)
				throw new ArgumentException();
			// A builder is initialised only once; a second call throws.
			if (m_aSegmentInfo != null || m_aBankParamSegment != null)
				throw new InvalidOperationException();

			// This runs in two passes. The first tries only entries for the contact's exact FinTS
			// version, and the second tries the rest in list order, so lists must be ordered by
			// preference. For example, with the HKTUE list and a contact on 220, the 220 entry is
			// tried first. If the BPD lacks HITUES version 3, the second pass tries 300 (version
			// 4), then 210 (version 2).
			int    nFinTSVersion = m_aContact.FinTSVersion;

			// first, specifically search for exact FinTS version
			for (int ii=0; ii<vaSegmentInfos.Length; ii++)
			{
				FinOrderSegmentInfo  aSegInfo = vaSegmentInfos[ii];

				if (aSegInfo.FinTSVersion != nFinTSVersion)
					continue;

				FinSegment    aParamSegment = _FindParameterSegment(aSegInfo);
				if (aParamSegment != null)
				{
					Init(aSegInfo, aParamSegment);
					return true;
				}
			}

			// secondly, search for by segment order from list
			for (int ii=0; ii<vaSegmentInfos.Length; ii++)
			{
				FinOrderSegmentInfo  aSegInfo = vaSegmentInfos[ii];

				// Entries for the exact version were already tried in the first pass.
				if (aSegInfo.FinTSVersion == nFinTSVersion)
					continue;

				FinSegment    aParamSegment = _FindParameterSegment(aSegInfo);
				if (aParamSegment != null)
				{
					Init(aSegInfo, aParamSegment);
					return true;
				}
			}

			// The builder stays uninitialised, so IsSupported is false.
			return false;  // no segment version supported
		}

		// ------------------------------------------------------------------
		protected void Init(FinOrderSegmentInfo aOrderSegmentInfo, FinSegment aBankParamSegment)
		{
			m_aSegmentInfo = aOrderSegmentInfo;
			m_aBankParamSegment = aBankParamSegment;

			// Without BPD the TAN flags are not touched.
			FinBankParamData aBPD = m_aContact.BPD;
			if (aBPD == null)
				return;

			switch (aBPD.TanRequired(aOrderSegmentInfo.OrderSegmentType))
			{
				case -1:
					m_fTanSecuritySupported = false;
					m_fTanRequired = false;
					break;

				case 0:
					m_fTanSecuritySupported = true;
					m_fTanRequired = false;
					break;

				case 1:
					m_fTanSecuritySupported = true;
					m_fTanRequired = true;
					break;
			}
		}

		// ------------------------------------------------------------------
		private FinSegment _FindParameterSegment(FinOrderSegmentInfo aSegInfo)
		{
			// find the parameter segment for this segment and version
			FinBankParamData    aBPD = m_aContact.BPD;
			if (aBPD == null)
				return null;

			FinSegment aParamSegment = aBPD.FindParameterSegment(aSegInfo.ParamSegmentType, aSegInfo.SegmentVersion);
			// Only a parameter segment of exactly the requested version is accepted.
			if (aParamSegment != null && aParamSegment.Version != aSegInfo.SegmentVersion)
				aParamSegment = null;

			return aParamSegment;
		}

		// ------------------------------------------------------------------
		private void _AugmentSubAcctCharacteristic(FinAcct aAcct)
		{
			FinUserParamData    aUPD = m_aContact.UPD;
			// Without UPD, or without a matching account, the subaccount characteristic stays
			// empty.
			if (aUPD == null)
				return;

			// The lookup uses the account type class given to the constructor, so the same account
			// number can match a different entry per builder.
			FinAcctInfo aInfo = aUPD.FindAccount(aAcct.BankCode, aAcct.AcctNo, aAcct.Currency, m_nAcctTypeClass);
			if (aInfo != null)
				aAcct.SubAcctCharacteristic = aInfo.Acct.SubAcctCharacteristic;
		}
	}
}
