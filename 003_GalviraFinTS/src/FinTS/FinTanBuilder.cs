using System;
using System.Diagnostics;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// Constructs PIN/TAN orders.
	/// Send TAN order HKTAN to bank.
	///
	/// Stateful object - not thread safe.
	/// </summary>
	public class FinTanBuilder : FinOrderBuilder
	{
		#region Constructors

		internal FinTanBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			// Versions are listed from 4 down to 1. Every version switch in this class handles
			// only 1 to 4, and GetTanProcessParameters throws NotSupportedException for any other
			// version.
			FinOrderSegmentInfo[] aSegments =			// HKTAN v4-1 1.40
				{	new FinOrderSegmentInfo("HKTAN", "HITANS", 4, 300)
				,	new FinOrderSegmentInfo("HKTAN", "HITANS", 3, 300)
				,	new FinOrderSegmentInfo("HKTAN", "HITANS", 2, 300)
				,	new FinOrderSegmentInfo("HKTAN", "HITANS", 1, 300)	};
			
			Init(aSegments);
		}

		#endregion


		#region Public Methods (Customer API)

		/// <summary>
		/// Return true if single-step TAN process is allowed.
		/// </summary>
		public bool SingleStepTanAllowed { get { return GetBoolParameter(1); } }

		/// <summary>
		/// Return true if bank allows multiple TAN orders besides current order.
		/// </summary>
		public bool MultipleTanOrdersAllowed { get { return GetBoolParameter(2); } }

		/// <summary>
		/// Type of hash used by bank for TAN orders from customer.
		/// </summary>
		public FinHash OrderHashMode
		{
			get
			{
				int n = GetIntegerParameter(3);
				switch( n )
				{
					case 0: return FinHash.None;
					case 1: return FinHash.RipeMD160;
					case 2: return FinHash.Sha1;
					// Unknown codes fall back to RipeMD160, the same as code 1. So only 0 turns
					// hashing off.
					default: return FinHash.RipeMD160;
				}
			}
		}

		/// <summary>
		/// Bank's electronic signature profile for bank server signatures.
		/// Defined by bank in German banking standard #K 9.5.3.
		///   0 = Default (RDH profile), e.g. "PIN.BC,SHM.BC".
		///   1 = Extended RDH for chip cards with PIN verification, e.g. "PIN.CC,SHM.CC".
		///   2 = Extended RDH for chip cards without PIN verification, e.g. "PIN.AC,SHM.CC".
		///   3-99 = Reserved for future use.
		///   100-999 = For national bank signature profiles.
		/// </summary>
		public int BankSignatureProfile
		{
			get
			{
				// Only available with HKTAN v1-1.
				return ( this.SegmentVersion == 1 ) ? GetIntegerParameter(4) : 0;
			}
		}

		/// <summary>
		/// Find TAN process parameters with the specified security function.
		/// Return null if not found.  Warning: the same security function may be available for multiple TAN processes.
		/// </summary>
		public FinTanProcessParameters FindTanProcessParameters(int nSecurityFunction)
		{
			// Accepts 0 to 999. If several TAN processes share the same code, only the first one
			// found is returned.
			if( nSecurityFunction < 0 || nSecurityFunction >= 1000 ) throw new ArgumentOutOfRangeException();

			// Scans process numbers 1 to 98, the range GetTanProcessParameters accepts. The first
			// missing block ends the scan, so blocks after a gap are never seen.
			for( int i = 1; i < 99; i++ )
			{
				FinTanProcessParameters aTanProc = GetTanProcessParameters(i);
				if( aTanProc == null ) break;		// no more available
				if( aTanProc.SecurityFunction == nSecurityFunction ) return aTanProc;
			}

			return null;
		}

		/// <summary>
		/// Find TAN process parameters with the specified technical identifier.
		/// Return null if not found.
		/// </summary>
		public FinTanProcessParameters FindTanProcessParameters(string sTechnicalIdentification, bool fIgnoreCase)
		{
			if( sTechnicalIdentification == null ) throw new ArgumentNullException();
			if( sTechnicalIdentification.Length == 0 ) throw new ArgumentException();

			for( int i = 1; i < 99; i++ )
			{
				FinTanProcessParameters aTanProc = GetTanProcessParameters(i);
				if( aTanProc == null ) break;		// no more available
				if( String.Compare(aTanProc.TechnicalIdentification, sTechnicalIdentification, fIgnoreCase) == 0 ) return aTanProc;
			}

			return null;
		}

		/// <summary>
		/// Get TAN process parameters for TAN process number 1..98 as specified in the bank parameters.
		/// Return null if parameters not available for the specified TAN process number.
		/// </summary>
		public FinTanProcessParameters GetTanProcessParameters(int i)
		{
			// Process index must start with 1, since 0 is reserved for no TAN process (one-step process).
			if( i < 1 || i > 98 ) throw new ArgumentOutOfRangeException();

			// Find TAN parameter location in HKTAN segment.
			int nDEG = 0;
			// Each stride equals the number of DEGs read per block in that version. For example,
			// with v4 and i=2, nDEG = 4 + 22*1 = 26. With v1 and i=1, nDEG = 5.
			switch( this.SegmentVersion )
			{
				case 1:
					// HKTAN v1-1 2.51.3
					nDEG = 5 + 11 * (i-1);
					break;

				case 2:
					// HKTAN v2-2 2.51.3
					nDEG = 4 + 15 * (i-1);
					break;

				case 3:
					// HKTAN v3-2 2.52.2
					nDEG = 4 + 18 * (i-1);
					break;

				case 4:
					// HKTAN v4-1 2.52.2
					nDEG = 4 + 22 * (i-1);
					break;

				default:
					throw new NotSupportedException();
			}


			// Is index inside available parameters?
			if( nDEG > BankParamSegment.MaxGD(this.ParameterDEG) ) return null;		// not available


			// Read out parameters.
			// Versions are listed in increasing order for future extensibility.
			FinTanProcessParameters aTanProc = new FinTanProcessParameters();
			// These reads must follow the wire order of the block. Moving or dropping one nDEG++
			// shifts every later field.
			aTanProc.SecurityFunction = GetIntegerParameter(nDEG++);
			aTanProc.TanProcess = GetIntegerParameter(nDEG++);
			aTanProc.TechnicalIdentification = GetStringParameter(nDEG++);

			if( this.SegmentVersion == 4 )
			{
				// HKTAN v4-1.
				aTanProc.ZkaTanProc = GetStringParameter(nDEG++);
				aTanProc.ZkaTanProcVersion = GetStringParameter(nDEG++);
			}

			aTanProc.Name = GetStringParameter(nDEG++);
			aTanProc.MaxTanLength = GetIntegerParameter(nDEG++);
			aTanProc.TanFormat = GetIntegerParameter(nDEG++);
			aTanProc.ChallengeLabel = GetStringParameter(nDEG++);
			aTanProc.MaxChallengeLength = GetIntegerParameter(nDEG++);
			aTanProc.ActiveTanListCount = GetIntegerParameter(nDEG++);
			aTanProc.MultiTanAllowed = GetBoolParameter(nDEG++);

			if( this.SegmentVersion == 1)
			{
				// HKTAN v1-1.
				aTanProc.PostponedTanAllowed = GetBoolParameter(nDEG);
			}
			else
			{
				// HKTAN v2-2, v3-1, and v4-1.

				int nValue = GetIntegerParameter(nDEG++);
				// Both 2 and 3 count as allowed.
				aTanProc.PostponedTanAllowed = ( nValue == 2  ||  nValue == 3 );

				nValue = GetIntegerParameter(nDEG++);
				// Only the value 2 counts as required; any other value reads as not required.
				aTanProc.TanListNoReqd = ( nValue == 2 );

				aTanProc.CancelOrderAllowed = GetBoolParameter(nDEG++);

				if( this.SegmentVersion == 4 )
				{
					// HKTAN v4-1.
					aTanProc.SmsChargingAcctReqd = GetBoolParameter(nDEG++);
				}

				aTanProc.ChallengeClassReqd = GetBoolParameter(nDEG++);
				aTanProc.ChallengeAmountReqd = GetBoolParameter(nDEG++);

				if( this.SegmentVersion == 4 )
				{
					// HKTAN v4-1.
					aTanProc.ChallengeStructd = GetBoolParameter(nDEG++);
				}

				if( this.SegmentVersion >= 3 )
				{
					// HKTAN v3-1 and v4-1.

					aTanProc.TanMediaInitMode = GetStringParameter(nDEG++);

					nValue = GetIntegerParameter(nDEG++);
					// As above, only the value 2 means required.
					aTanProc.TanMediaNameReqd = ( nValue == 2 );

					aTanProc.ActiveTanMediaCount = GetIntegerParameter(nDEG++);
				}


				// This is the end of the available TAN process parameters.
				// There may be more in future releases.
			}

			return aTanProc;
		}

		/// <summary>
		/// Constructor for TAN order (HKTAN), all TAN process variants.
		/// Use this TAN information to complete a TAN.
		/// </summary>
		public FinTan Build(FinTanProcessParameters aTanProc, FinOrder aAssocOrder, int nTanProcess, FinTanInfo aTanInfo, bool fMoreTansFollow)
		{
			// Process 0 passes this check but has no case below, so the segment carries only the
			// process number. Cases 1, 3 and 4 read aTanProc, so it must not be null for them.
			if( nTanProcess < 0 || nTanProcess > 4 ) throw new ArgumentException();
			if( aTanInfo == null ) throw new ArgumentNullException();

			// Create empty order segment.
			FinSegment aHKTAN = this.BuildOrderSegment();

			// Data elements.
			aHKTAN.SetIntegerElement(2, 1, nTanProcess);

			int nDEG;
			switch( nTanProcess )
			{
				case 1:
					// Initial TAN process with obligatory hashing parameters.

					// Choose hash mode:
					if( this.OrderHashMode != FinHash.None )
					{
						// A hash already held in aTanInfo wins. A newly computed hash is stored
						// back there, so later builds reuse it.
						if( aTanInfo.OrderSegmentHash == null && aAssocOrder != null )
						{
							// Compute it.
							aTanInfo.OrderSegmentHash = ComputeOrderHash(aAssocOrder.OrderSegment);
						}

						if( aTanInfo.OrderSegmentHash != null )
						{
							// Add hashed order.
							aHKTAN.SetBinaryElement(3, 1, aTanInfo.OrderSegmentHash);
						}
					}

					if( aTanProc.TanListNoReqd )
					{
						// TAN list number required.
						if( aTanInfo.TanListNumber != null ) aHKTAN.SetStringElement(5, 1, aTanInfo.TanListNumber);
					}

					aHKTAN.SetBoolElement(6, 1, fMoreTansFollow);

					if( aHKTAN.Version == 1 )
					{
						if( aTanInfo.TanExtraInfo != null ) aHKTAN.SetStringElement(7, 1, aTanInfo.TanExtraInfo);
					}

					// From here on, positions depend on version. In v4 with a challenge class, the
					// SMS account is 8, the class 9, the parameters 10 and the media name 11. In
					// v3 everything moves down by one.
					nDEG = 8;

					if( aHKTAN.Version >= 4 )
					{
						// HKTAN v4-1, added for SMS TAN delivery.
						if( aTanProc.SmsChargingAcctReqd && aTanInfo.SmsChargingAcct != null )
							aHKTAN.SetIntlAccount(nDEG, 1, aTanInfo.SmsChargingAcct);
						// The position advances even when no account is written, so later elements
						// keep their places.
						nDEG++;
					}

					if( aHKTAN.Version >= 2 )
					{
						// HKTAN v2-2 and v3-1.
						if( aTanProc.ChallengeClassReqd )
						{
							// aAssocOrder must not be null whenever the challenge class is
							// required.
							aHKTAN.SetIntegerElement(nDEG, 1, aAssocOrder.OrderChallengeClass);
							nDEG++;

							_SetChallengeParameters(aHKTAN, nDEG, aTanProc, aAssocOrder);
							nDEG++;
						}
						else nDEG += 2;		// Skip challenge class and challenge parameters.
					}

					if( aHKTAN.Version >= 3 )
					{
						if( aTanInfo.TanMediaName != null ) aHKTAN.SetStringElement(nDEG, 1, aTanInfo.TanMediaName);
						nDEG++;
					}
					break;

				case 2:
					// Repeat TAN process.

					aHKTAN.SetStringElement(4, 1, aTanInfo.OrderRef);

					if( aTanInfo.TanListNumber != null ) aHKTAN.SetStringElement(5, 1, aTanInfo.TanListNumber);
					aHKTAN.SetBoolElement(6, 1, fMoreTansFollow);

					nDEG = 8;
					// Unlike cases 3 and 4, a repeat never writes the SMS charging account in v4.
					if( aHKTAN.Version >= 4 ) nDEG++;		// Skip SMS charging acct.
					nDEG++;		// Skip obsolete challenge class.
					nDEG++;		// Skip obsolete challenge.

					if( aHKTAN.Version >= 3 )
					{
						if( aTanInfo.TanMediaName != null ) aHKTAN.SetStringElement(nDEG, 1, aTanInfo.TanMediaName);
						nDEG++;
					}
					break;

				case 3:
					// New TAN process.

					aHKTAN.SetStringElement(4, 1, aTanInfo.OrderRef);

					if( aTanInfo.TanListNumber != null ) aHKTAN.SetStringElement(5, 1, aTanInfo.TanListNumber);

					// Skip "Auftragsstornierung".

					nDEG = 8;

					if( aHKTAN.Version >= 4 )
					{
						// HKTAN v4-1, added for SMS TAN delivery.
						if( aTanProc.SmsChargingAcctReqd && aTanInfo.SmsChargingAcct != null )
							aHKTAN.SetIntlAccount(nDEG, 1, aTanInfo.SmsChargingAcct);
						nDEG++;
					}

					nDEG++;		// Skip obsolete challenge class.
					nDEG++;		// Skip obsolete challenge.

					if( aHKTAN.Version >= 3 )
					{
						if( aTanInfo.TanMediaName != null ) aHKTAN.SetStringElement(nDEG, 1, aTanInfo.TanMediaName);
						nDEG++;
					}
					break;

				case 4:
					// Cancel order.

					if( aTanInfo.TanListNumber != null ) aHKTAN.SetStringElement(5, 1, aTanInfo.TanListNumber);

					nDEG = 8;

					if( aHKTAN.Version >= 4 )
					{
						// HKTAN v4-1, added for SMS TAN delivery.
						if( aTanProc.SmsChargingAcctReqd && aTanInfo.SmsChargingAcct != null )
							aHKTAN.SetIntlAccount(nDEG, 1, aTanInfo.SmsChargingAcct);
						nDEG++;
					}

					nDEG++;		// Skip obsolete challenge class.
					nDEG++;		// Skip obsolete challenge.

					if( aHKTAN.Version >= 3 )
					{
						if( aTanInfo.TanMediaName != null ) aHKTAN.SetStringElement(nDEG, 1, aTanInfo.TanMediaName);
						nDEG++;
					}
					break;
			}

			// Return finished order.
			FinTan aTan = new FinTan(aAssocOrder, nTanProcess, aHKTAN, this);
			return aTan;
		}

		/// <summary>
		/// Compute order hash as specified in the bank parameters.
		/// </summary>
		public byte[] ComputeOrderHash(FinSegment aSegment)
		{
			if( aSegment == null ) throw new ArgumentNullException();

			// Create hash algorithm to use.
			IFinHashAlgorithm aHashAlg = FinHashAlgorithmFactory.CreateHashAlgorithm(this.OrderHashMode);
			// Returning null leaves the segment unhashed.
			if( aHashAlg == null ) return null;		// no hashing

			// Use default segment number if none assigned yet.
			if( aSegment.SegNo == 0 ) aSegment.SegNo = 3;

			// Compute hash.
			FinSegmentBuffer aBuf = aSegment.GenerateBytes();
			aHashAlg.Initialise();
			aHashAlg.Hash(aBuf);
			return aHashAlg.Finalise();
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Set TAN challenge parameters for HKTAN.
		/// </summary>
		private static void _SetChallengeParameters(FinSegment aHKTAN, int nDEG, FinTanProcessParameters aTanProc, FinOrder aAssocOrder)
		{
			// Can only set what we have.
			// The bank knows what it wants.

			int nEle = 1;

			// Elements are numbered one after another. With v3 or later and a challenge parameter:
			// order type 1, parameter 2, amount 3. Without the parameter, the amount becomes
			// element 2. In v2 the parameter is element 1.
			if( aHKTAN.Version >= 3 )
			{
				// Version 2 does not have order reference, presumably always uses most recent order.
				aHKTAN.SetStringElement(nDEG, nEle++, aAssocOrder.OrderType);
			}

			// This is really the DE which carries all business details.
			string sChallengeParam = aAssocOrder.OrderChallengeParameter;
			if( sChallengeParam != null )
			{
				aHKTAN.SetStringElement(nDEG, nEle++, sChallengeParam);
			}

			// Batched order total is optional.
			// Only set if we have something.
			if( aTanProc.ChallengeAmountReqd )
			{
				// A null amount is left out even when the bank asks for one.
				if( ! aAssocOrder.OrderAmount.IsNull )
				{
					aHKTAN.SetAmount(nDEG, nEle, aAssocOrder.OrderAmount);
				}
			}
		}

		#endregion
	}
}
