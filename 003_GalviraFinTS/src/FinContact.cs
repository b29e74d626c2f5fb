using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>Representation of a 'home banking' relationship between local customer and remote bank,
	///          for use by the Financial Messaging client.</summary>
	/// <remarks>The local customer must correspond with a customer identification and signature 
	///          authorization, and with user ID and security mechanisms, as exchanged at the bank.
	///          FinContact holds the basic information required for establishing a dialog at the bank 
	///          for processing online banking transactions.
	///          FinContact also holds the parameters received from the bank (BPD and UPD),
	///          which define the allowed activity.</remarks>
	/// <seealso cref="FinBankParamData"/>
	/// <seealso cref="FinUserParamData"/>
	public sealed class FinContact : FinPersist
	{
		/// <summary>The default version number for unspecified FinTS messages, 220 = FinTS version 2.2.</summary>
		public const int DEFAULTFINTSVERSION = 220;

		/// <summary>Set a maximum signature counter value.</summary>
		public const long MAXSIGNATUREID = 9999999999999999L; // 16 digits

		// GUID becomes essential for referencing contact as key in folder
		private Guid m_tContactGuid = CryUtil.GenerateGuid();
		private string m_sContactName;

		// routing info
		private string m_sCountryCode;
		private string m_sBankCode;
		private string m_sUserID;
		private int m_nFinTSVersion;

		// synchronization info
		private int m_nCustSysStat = 1;
		private string m_sCustSysID;
		private long m_nSignatureID = 1;
		private FinBankParamData m_aBPD;
		private FinUserParamData m_aUPD;

		// allowed security functions
		private string[] m_vsAllowedSecurityFunctions;

		// security media
		private IFinSecurityMedia m_aSecurityMedia;
		private FinSecurityMediaType m_nSecurityMediaType;
		private string m_sSecurityMediaID;
		private string m_sSecurityMediaAssemblyName;
		private string m_sSecurityMediaClassName;

		// security scheme key used for dialog messages
		private string m_sSecurityProcCode;
		private int m_nSecurityProcVersion;

		// security function key used for dialog messages
		private int m_nSecurityFunction;
		private int m_nDynSecurityFunction;

		// TanProcedure requires access to TanBuilder
		private FinTanBuilder m_aTanBuilder;

		// secure keys obtained during synchronization
		private FinSecureKey m_aBankCipheringKey;
		private FinSecureKey m_aBankAuthenticationKey;

		// contact association with Client is temporary
		private IFinContactFolder m_aContactFolder;

		// generic parameter cache
		// (don't conflict with known serialized fields)
		private System.Collections.Hashtable m_aElements = new System.Collections.Hashtable();

		/// <summary>Construct an empty contact state ready for a new 'home banking' relationship.</summary>
		public FinContact()
			: base("FinContact")
		{
		}

		/// <summary>Initialize FinContact for a 'home banking' customer relationship.</summary>
		/// <param name="sCommAddress">Dialog service address of the bank.</param>
		/// <param name="nFinTSVersion">FinTS version in use, or 0 for unspecified.</param>
		/// <param name="sTanProcedure">Selected Zwei-Schritt-TAN-Verfahren, or <b>null</b> for single-step process.</param>
		/// <param name="sBankCode">Credit institution (bank) identification number, as defined by Bundesbank.</param>
		/// <param name="sUserID">Identification name of user (customer), as defined by bank.</param>
		public FinContact(string sCommAddress, int nFinTSVersion, string sTanProcedure,
			string sBankCode, string sUserID)
			: base("FinContact")
		{
			if ((sCommAddress == null) || (sBankCode == null) || (sUserID == null))
			{ throw new ArgumentNullException(); }
			// Bank code and user ID must be 1..30 characters, the same limits as their setters. A
			// null TAN procedure means single-step; otherwise it must also be 1..30 characters.
			if ((sCommAddress == "")
				|| (sBankCode == "") || (sBankCode.Length > 30)
				|| (sUserID == "") || (sUserID.Length > 30))
			{ throw new ArgumentException(); }
			if (sTanProcedure != null)
			{
				if ((sTanProcedure == "") || (sTanProcedure.Length > 30))
				{ throw new ArgumentException(); }
			}
			if ((nFinTSVersion < 0) || (nFinTSVersion > 999))
			{ throw new ArgumentOutOfRangeException(); }
			// New contacts default to country code 280, HTTPS transport and the "MIM" filter. A
			// FinTSVersion of 0 is kept as unspecified and reads as 220.
			m_sCountryCode = "280";
			m_sBankCode = sBankCode;
			m_sUserID = sUserID;
			m_nFinTSVersion = nFinTSVersion;
			_SetElement("TanProcedure", sTanProcedure);
			SetCommService(FinCommService.Https, sCommAddress, null);
			SetFilterFunction("MIM");
		}

		/// <summary>Initialize FinContact for a 'home banking' customer relationship using a security media device.</summary>
		/// <param name="aSecurityMedia">The security medium used for synchronizing the communication data,
		///        authenticating the local user, and encrypting or decrypting passphrases.</param>
		public FinContact(IFinSecurityMedia aSecurityMedia)
			: base("FinContact")
		{
			if (aSecurityMedia == null)
			{ throw new ArgumentNullException(); }
			Type aClass = aSecurityMedia.GetType();
			Assembly aAssembly = aClass.Assembly;
			m_aSecurityMedia = aSecurityMedia;
			m_nSecurityMediaType = aSecurityMedia.SecurityMediaType;
			m_sSecurityMediaID = aSecurityMedia.SecurityMediaID;
			// The assembly path is recorded only for media classes from another assembly. A null
			// name makes _Create look in this library, so the SecurityMedia getter can recreate
			// the instance after loading.
			if (aAssembly != Assembly.GetExecutingAssembly())
			{ m_sSecurityMediaAssemblyName = aAssembly.Location; }
			m_sSecurityMediaClassName = aClass.FullName;
			m_sSecurityProcCode = aSecurityMedia.SecurityProcCode;
			// DDV contacts start without a required customer system ID (CustSysStat 0); all others
			// require one.
			m_nCustSysStat = (m_sSecurityProcCode == "DDV") ? 0 : 1;
		}

		/// <summary>'Home banking' contact's unique identification.
		///          This is provided automatically as a GUID value.</summary>
		public Guid ContactGuid
		{
			get { return m_tContactGuid; }
		}

		/// <summary>Human-readable name of contact. This can be anything and is always optional.</summary>
		/// <exception cref="ArgumentException">An empty string was provided.</exception>
		public string ContactName
		{
			get { return m_sContactName; }
			set
			{
				// Null clears the name, after which ToString falls back to "BankCode:UserID".
				if (value == "") { throw new ArgumentException(); }
				if (m_sContactName != value)
				{
					m_sContactName = value;
					Update();
				}
			}
		}

		/// <summary>Country code of bank, as defined by ISO&nbsp;3166.</summary>
		/// <remarks>The value must be of exactly 3 numeric digits. The standard value <tt>280</tt>
		///          applies to Germany, and a <b>null</b> value is interpreted accordingly.
		///          </remarks>
		/// <exception cref="ArgumentOutOfRangeException">The value is not exactly 3 numeric digits.</exception>
		public string CountryCode
		{
			get
			{
				// Null stands for Germany: the getter reports "280", while WriteXml omits the
				// element.
				if (m_sCountryCode != null)
				{ return m_sCountryCode; }
				return "280";
			}
			set
			{
				if (value != null)
				{
					if ((value.Length != 3)
						|| (value[0] < '0') || (value[0] > '9')
						|| (value[1] < '0') || (value[1] > '9')
						|| (value[2] < '0') || (value[2] > '9'))
					{ throw new ArgumentOutOfRangeException(); }
				}
				// Any change, including between null and "280", resets synchronization through
				// _ResetContact.
				if (value != m_sCountryCode)
				{
					m_sCountryCode = value;
					_ResetContact();
				}
			}
		}

		/// <summary>The bank code (bank number) as defined by Bundesbank.</summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is empty or larger than 30 characters.</exception>
		public string BankCode
		{
			get { return m_sBankCode; }
			set
			{
				if (value != null)
				{
					if ((value.Length == 0) || (value.Length > 30))
					{ throw new ArgumentOutOfRangeException(); }
				}
				if (value != m_sBankCode)
				{
					m_sBankCode = value;
					_ResetContact();
				}
			}
		}

		/// <summary>The user ID or user name to be exchanged with the customer at the bank.</summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is empty or larger than 30 characters.</exception>
		public string UserID
		{
			get { return m_sUserID; }
			set
			{
				if (value != null)
				{
					if ((value.Length == 0) || (value.Length > 30))
					{ throw new ArgumentOutOfRangeException(); }
				}
				if (value != m_sUserID)
				{
					m_sUserID = value;
					_ResetContact();
				}
			}
		}

		/// <summary>FinTS Version of this 'home banking' connection, which is a 3 digit number ABC, which can be read
		///          as A.B.C (Major.Minor.Errata), for a compact texual notation.
		///          If no version is provided, the default version '220' applies.</summary>
		/// <exception cref="ArgumentOutOfRangeException">The version number exceeded the 0..999 range</exception>
		public int FinTSVersion
		{
			get
			{
				if (m_nFinTSVersion != 0)
				{ return m_nFinTSVersion; }
				return DEFAULTFINTSVERSION;
			}
			set
			{
				if ((value < 0) || (value > 999))
				{ throw new ArgumentOutOfRangeException(); }
				// 0 is stored as unspecified while the getter reports 220; HaveFinTSVersion tells
				// the two apart.
				if (value != m_nFinTSVersion)
				{
					m_nFinTSVersion = value;
					_ResetContact();
				}
			}
		}

		/// <summary>Whether FinTS version is provided.</summary>
		public bool HaveFinTSVersion
		{
			get { return (m_nFinTSVersion != 0); }
		}


		/// <summary>Whether secure passphrase entry is enabled for this contact.</summary>
		/// <remarks>If disabled, <see cref="AuthenticateSecure"/> is not supported. The default is <b>true</b>.
		/// </remarks>
		public bool EnableSecurePinEntry
		{
			get
			{
				bool fEnableSecurePinEntry = true;

				// Stored as XmlConvert boolean text among the generic elements. Missing or empty
				// means true, and unparseable text makes XmlConvert.ToBoolean throw
				// FormatException.
				string sEnableSecurePinEntry = _GetElement("EnableSecurePinEntry");
				if (sEnableSecurePinEntry != null && sEnableSecurePinEntry != "")
				{ fEnableSecurePinEntry = XmlConvert.ToBoolean(sEnableSecurePinEntry); }

				return fEnableSecurePinEntry;
			}
			set
			{
				_SetElement("EnableSecurePinEntry", System.Xml.XmlConvert.ToString(value));
				Update();
			}
		}

		// security media shortcuts

		/// <summary>Security media token or device employed for authentication and protection of the contact.</summary>
		/// <remarks>The value is instantiated according to the values of <see cref="SecurityMediaType"/>,
		///          <see cref="SecurityMediaAssemblyName"/> and <see cref="SecurityMediaClassName"/>
		///          once.</remarks>
		public IFinSecurityMedia SecurityMedia
		{
			get
			{
				// The instance is created at most once. None yields null, Void uses the built-in
				// implementation, and other types are created by reflection from
				// SecurityMediaClassName and SecurityMediaAssemblyName.
				if ((m_aSecurityMedia == null) && (m_nSecurityMediaType != FinSecurityMediaType.None))
				{
					if (m_nSecurityMediaType == FinSecurityMediaType.Void)
					{
						m_aSecurityMedia = new FinSecurityMediaVoid(this);
					}
					else
					{
						if (m_sSecurityMediaClassName == null)
						{ throw new InvalidOperationException("FinContact: Required SecurityMediaClassName is not defined!"); }
						m_aSecurityMedia = (IFinSecurityMedia) _Create(m_sSecurityMediaClassName,
							m_sSecurityMediaAssemblyName);
					}
				}
				return m_aSecurityMedia;
			}
		}

		/// <summary>The current <b>FinSecurityMediaType</b> in use.
		///          The default value is <em>None</em>.</summary>
		public FinSecurityMediaType SecurityMediaType
		{
			get { return m_nSecurityMediaType; }
			set
			{
				m_nSecurityMediaType = value;
				Update();
			}
		}

		/// <summary>Vendor-provided unique identification of a specific device instance.</summary>
		public string SecurityMediaID
		{
			get { return m_sSecurityMediaID; }
			set
			{
				m_sSecurityMediaID = value;
				Update();
			}
		}

		/// <summary>The DLL assembly name referencing an alternate class implementation for <b>IFinSecurityMedia.</b>
		///          If none is provided, the internal library is used to determine the class.
		///          (Do not change this value while in use.)</summary>
		public string SecurityMediaAssemblyName
		{
			get { return m_sSecurityMediaAssemblyName; }
			set
			{
				if (value != m_sSecurityMediaAssemblyName)
				{
					// The old instance is released and dropped, so the next SecurityMedia read
					// creates the new class.
					Release();
					m_aSecurityMedia = null;
					m_sSecurityMediaAssemblyName = value;
					Update();
				}
			}
		}

		/// <summary>The class name referencing an application implementation for <b>IFinSecurityMedia.</b>
		///          (Do not change this value while in use.)</summary>
		public string SecurityMediaClassName
		{
			get { return m_sSecurityMediaClassName; }
			set
			{
				if (value != m_sSecurityMediaClassName)
				{
					Release();
					m_aSecurityMedia = null;
					m_sSecurityMediaClassName = value;
					Update();
				}
			}
		}

		/// <summary>Select the security media based on SecurityMediaID.</summary>
		/// <remarks>The security media is only selected if it is not yet selected or in error state.
		///          </remarks>
		/// <returns><b>FinAuthenticateResult</b> of the selection.</returns>
		public FinAuthenticateResult SelectSecurityMedia()
		{
			FinAuthenticateResult nAuthenticateResult = FinAuthenticateResult.Success;
			if (m_nSecurityMediaType != FinSecurityMediaType.None)
			{
				IFinSecurityMedia aSecurityMedia = this.SecurityMedia;
				// Selection is attempted only from the Null or Error state. A medium in any other
				// state is left alone and the result is Success.
				if ((aSecurityMedia.State == FinSecurityMediaState.Null)
					|| (aSecurityMedia.State == FinSecurityMediaState.Error))
				{
					// try selecting improved media device
					nAuthenticateResult = aSecurityMedia.Select(m_sSecurityMediaID);
				}
			}
			return nAuthenticateResult;
		}

		/// <summary>Detect the security media and retrieve the SecurityMediaID.</summary>
		/// <remarks>The SecurityMediaID is only taken if exactly one security media is detected.
		///          </remarks>
		/// <returns><b>FinAuthenticateResult.Success</b> if a security media was detected,
		///          otherwise <b>FinAuthenticateResult.NoSecurityMedia</b>.</returns>
		public FinAuthenticateResult DetectSecurityMedia()
		{
			FinAuthenticateResult nAuthenticateResult = FinAuthenticateResult.NoSecurityMedia;
			if (m_nSecurityMediaType != FinSecurityMediaType.None)
			{
				IFinSecurityMedia aSecurityMedia = this.SecurityMedia;
				if (aSecurityMedia.State == FinSecurityMediaState.Null)
				{
					string[] vsSecurityMediaIDs = aSecurityMedia.Detect();
					if ((vsSecurityMediaIDs != null) && (vsSecurityMediaIDs.Length == 1))
					{
						m_sSecurityMediaID = vsSecurityMediaIDs[0];
						Update();
						nAuthenticateResult = FinAuthenticateResult.Success;
					}
				}
			}
			return nAuthenticateResult;
		}

		/// <summary>Authenticate a security medium (unless the FinSecurityMediaType is 'None').</summary>
		/// <remarks>Detects and selects the security medium if necessary and then calls
		///          <see cref="IFinSecurityMedia.Authenticate"/>.
		///          </remarks>
		/// <param name="sPassphrase">User passphrase, required for device authentication.</param>
		/// <returns><b>FinAuthenticateResult</b> of the authentication.</returns>
		public FinAuthenticateResult Authenticate(string sPassphrase)
		{
			if (sPassphrase == null)
			{ throw new ArgumentNullException(); }

			FinAuthenticateResult nAuthenticateResult = FinAuthenticateResult.Success;
			if (m_nSecurityMediaType != FinSecurityMediaType.None)
			{
				IFinSecurityMedia aSecurityMedia = this.SecurityMedia;

				// Detection is tried only when no ID is known. If there is still none afterwards,
				// nothing is selected or authenticated.
				if (m_sSecurityMediaID == null)
				{ DetectSecurityMedia(); }

				if (m_sSecurityMediaID == null)
				{ return FinAuthenticateResult.NoSecurityMedia; }

				if ((aSecurityMedia.State == FinSecurityMediaState.Null)
					|| (aSecurityMedia.State == FinSecurityMediaState.Error))
				{
					// try selecting improved media device
					nAuthenticateResult = aSecurityMedia.Select(m_sSecurityMediaID);
					if (nAuthenticateResult != FinAuthenticateResult.Success)
					{ return nAuthenticateResult; }
				}
				// Authentication runs only from the Selected state. In any other state the initial
				// Success is returned without calling the medium.
				if (aSecurityMedia.State == FinSecurityMediaState.Selected)
				{
					string sUserName = _GetElement("UserName");
					nAuthenticateResult = aSecurityMedia.Authenticate(sUserName, sPassphrase);
				}
			}
			return nAuthenticateResult;
		}

		/// <summary>Securely authenticate a security medium using platform UI,
		///       in case the FinSecurityMediaType is 'SmartCard'.</summary>
		/// <remarks>Detects and selects the security medium if necessary and then calls
		///          <see cref="IFinSecurityMedia.AuthenticateSecure"/>.
		///          </remarks>
		/// <param name="aOwner">Owning window.</param>
		/// <param name="sHeading">Prompt window heading.</param>
		/// <param name="sPrompt">Prompt message.</param>
		/// <returns><b>FinAuthenticateResult</b> of the authentication.</returns>
		public FinAuthenticateResult AuthenticateSecure(Form aOwner, string sHeading, string sPrompt)
		{
			if ((sHeading == null) || (sPrompt == null))
			{ throw new ArgumentNullException(); }

			FinAuthenticateResult nAuthenticateResult = FinAuthenticateResult.Success;
			// Checked before the media type, so a disabled setting returns
			// AuthenticateSecureNotSupported even for a contact without security media.
			if (!this.EnableSecurePinEntry)
			{ return FinAuthenticateResult.AuthenticateSecureNotSupported; }

			if (m_nSecurityMediaType == FinSecurityMediaType.None)
			{ return FinAuthenticateResult.Success; }
			// Only smart cards take the secure entry path; other media types report
			// AuthenticateSecureNotSupported.
			if (m_nSecurityMediaType != FinSecurityMediaType.SmartCard)
			{ return FinAuthenticateResult.AuthenticateSecureNotSupported; }

			IFinSecurityMedia aSecurityMedia = this.SecurityMedia;
			if (m_sSecurityMediaID == null)
			{ DetectSecurityMedia(); }
			if (m_sSecurityMediaID == null)
			{ return FinAuthenticateResult.NoSecurityMedia; }

			if ((aSecurityMedia.State == FinSecurityMediaState.Null)
				|| (aSecurityMedia.State == FinSecurityMediaState.Error))
			{
				// try selecting improved media device
				nAuthenticateResult = aSecurityMedia.Select(m_sSecurityMediaID);
				if (nAuthenticateResult != FinAuthenticateResult.Success)
				{ return nAuthenticateResult; }
			}
			if (aSecurityMedia.State == FinSecurityMediaState.Selected)
			{
				string sUserName = _GetElement("UserName");
				nAuthenticateResult = aSecurityMedia.AuthenticateSecure(aOwner, sUserName, sHeading, sPrompt);
			}
			return nAuthenticateResult;
		}

		/// <summary>Release access to security medium.</summary>
		public void Release()
		{
			if (m_aSecurityMedia != null)
			{ m_aSecurityMedia.Release(); }
		}

		/// <summary>Security procedure code applied for protecting all messages, a
		///          3-character string.
		///          The value defaults to "PIN" if no other type of security procedure is defined,
		///          but must be explicitly provided as "RDH" or "DDV" in the latter cases.</summary>
		/// <exception cref="ArgumentNullException">The value is <b>null</b>.</exception>
		/// <exception cref="ArgumentException">The length of the string is not 3 characters.</exception>
		public string SecurityProcCode
		{
			get
			{
				if (m_sSecurityProcCode != null)
				{ return m_sSecurityProcCode; }
				return "PIN";
			}
			set
			{
				if (value == null)
				{ throw new ArgumentNullException(); }
				if (value.Length != 3)
				{ throw new ArgumentException(); }
				if (value != m_sSecurityProcCode)
				{
					// Once a code is stored it cannot be set back to null, so the "PIN" default
					// applies only while nothing was ever set. Changing the code invalidates the
					// derived security function; switching to RDH, for example, makes it 1.
					m_sSecurityProcCode = value;
					// keep dynamic override transient
					m_nDynSecurityFunction = 0;
					Update();
				}
			}
		}

		/// <summary>Version of the security procedure.
		///          The value defaults to '2' if the <b>SecurityFunction</b> is
		///          between 900 and 997, and to '1' otherwise.</summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is not within the range 0..999.</exception>
		public int SecurityProcVersion
		{
			get
			{
				if (m_nSecurityProcVersion != 0)
				{ return m_nSecurityProcVersion; }
				// This may trigger the derivation in SecurityFunction. Example: function 921 gives
				// version 2, while 999, 1 or 2 give version 1.
				int nSecurityFunction = this.SecurityFunction;
				if ((nSecurityFunction >= 900) && (nSecurityFunction <= 997))
				{ return 2; }
				return 1;
			}
			set
			{
				if ((value < 0) || (value > 999))
				{ throw new ArgumentOutOfRangeException(); }
				if (value != m_nSecurityProcVersion)
				{
					m_nSecurityProcVersion = value;
					// keep dynamic override transient
					m_nDynSecurityFunction = 0;
					Update();
				}
			}
		}

		/// <summary>Whether the security procedure version is explicitly provided.</summary>
		public bool HaveSecurityProcVersion
		{
			get { return (m_nSecurityProcVersion != 0); }
		}

		/// <summary>Return a converted security profile from the <see cref="SecurityProcCode"/> and 
		///          <see cref="SecurityProcVersion"/> properties.</summary>
		public FinSecurityProfile SecurityProfile
		{
			get { return new FinSecurityProfile(this.SecurityProcCode, this.SecurityProcVersion); }
		}

		/// <summary>Whether RDH security procedure is used, by inspecting the
		///          <see cref="SecurityProcCode"/> property.</summary>
		public bool IsRDH
		{
			get { return ((m_sSecurityProcCode == "RDH")); }
		}

		/// <summary>Whether DDV security procedure is used, by inspecting the
		///          <see cref="SecurityProcCode"/> property.</summary>
		public bool IsDDV
		{
			get { return ((m_sSecurityProcCode == "DDV")); }
		}

		/// <summary>Whether PIN/TAN is used, by inspecting the
		///          <see cref="SecurityProcCode"/> property.</summary>
		public bool IsPinTan
		{
			get
			{
				// A null code counts as PIN/TAN, matching the "PIN" default of SecurityProcCode.
				// IsRDH and IsDDV compare the stored field only.
				return ((m_sSecurityProcCode == null)
					|| (m_sSecurityProcCode == "PIN")
					|| (m_sSecurityProcCode == "OTP"));
			}
		}

		/// <summary>Security function used for signing messages.</summary>
		/// <remarks><para>This value defaults to '1' with <see cref="SecurityProcCode"/> 'RDH',
		///          to '2' with 'DDV'. Otherwise it is derived from the <see cref="TanProcedure"/>,
		///          or defaults to '999'.</para></remarks>
		/// <exception cref="ArgumentOutOfRangeException">The value is not within the range 0..999.</exception>
		public int SecurityFunction
		{
			get
			{
				// An explicit value always wins. Otherwise a derived value is computed once and
				// cached in m_nDynSecurityFunction. The setters of SecurityProcCode,
				// SecurityProcVersion, SecurityFunction and TanProcedure reset that cache to 0,
				// and so does replacing the BPD.
				if (m_nSecurityFunction != 0)
				{ return m_nSecurityFunction; }

				// auto-assign local dynamic security function
				if (m_nDynSecurityFunction == 0)
				{
					// 999 is the fallback when the code is neither RDH nor DDV and no TAN
					// procedure gives a value. That covers an unsupported TAN builder and a TAN
					// procedure that is unset or not found.
					m_nDynSecurityFunction = 999;
					if (m_sSecurityProcCode == "RDH")
					{ m_nDynSecurityFunction = 1; }
					else if (m_sSecurityProcCode == "DDV")
					{ m_nDynSecurityFunction = 2; }
					else {
						FinTanBuilder aTanBuilder = this.TanBuilder;
						if ((aTanBuilder != null) && aTanBuilder.IsSupported)
						{
							// m_nSecurityFunction is 0 on this path, so the TanProcedure getter
							// returns only the stored element and cannot call back into this
							// getter.
							string sTechnicalIdentification = this.TanProcedure;
							if ((sTechnicalIdentification != null) && (sTechnicalIdentification != ""))
							{
								FinTanProcessParameters aTanProcessParams =
									aTanBuilder.FindTanProcessParameters(sTechnicalIdentification, true);
								if (aTanProcessParams != null)
								{ m_nDynSecurityFunction = aTanProcessParams.SecurityFunction; }
							}
						}
					}
				}
				return m_nDynSecurityFunction;
			}
			set
			{
				if ((value < 0) || (value > 999))
				{ throw new ArgumentOutOfRangeException(); }
				if (value != m_nSecurityFunction)
				{
					// A stored TanProcedure and an explicit SecurityFunction exclude each other,
					// and setting one clears the other.
					_SetElement("TanProcedure", null);
					m_nSecurityFunction = value;
					// keep dynamic override transient
					m_nDynSecurityFunction = 0;
					Update();
				}
			}
		}

		/// <summary>Technical identification of the selected TAN Procedure.</summary>
		/// <remarks>If no TAN Procedure was set explicitly but <see cref="SecurityFunction"/> is
		///          between 900 and 997, the technical identification of the corresponding
		///          TAN Procedure is looked up from the bank parameters.
		///          Setting this property resets the explicit <b>SecurityFunction</b>.
		///          </remarks>
		public string TanProcedure
		{
			get
			{
				string sTanProcedure = _GetElement("TanProcedure");
				// A lookup happens only for an explicit function in 900..997; otherwise a missing
				// element gives null. Example: with SecurityFunction 921 set explicitly and no
				// stored TanProcedure, this returns the technical identification the TAN builder
				// finds for 921.
				if (sTanProcedure == null && m_nSecurityFunction >= 900 && m_nSecurityFunction <= 997)
				{
					FinTanBuilder aTanBuilder = this.TanBuilder;
					if ((aTanBuilder != null) && aTanBuilder.IsSupported)
					{
						FinTanProcessParameters aTanProcessParams =
							aTanBuilder.FindTanProcessParameters(m_nSecurityFunction);
						if (aTanProcessParams != null)
						{ sTanProcedure = aTanProcessParams.TechnicalIdentification; }
					}
				}
				return sTanProcedure;
			}
			set
			{
				_SetElement("TanProcedure", value);
				// Both the explicit and the derived security function are cleared, so the next
				// SecurityFunction read derives its value from this TAN procedure.
				m_nSecurityFunction = 0;
				m_nDynSecurityFunction = 0;
				Update();
			}
		}

		/// <summary>The appearance of this value indicates that the bank signs transactions
		///          before prompting for the authorizing user provides TAN.</summary>
		public bool TanBankSignature
		{
			get
			{
				bool fTanBankSignature = false;
				string sTanBankSignature = _GetElement("TanBankSignature");
				if (sTanBankSignature != null && sTanBankSignature != "")
				{ fTanBankSignature = XmlConvert.ToBoolean(sTanBankSignature); }
				return fTanBankSignature;
			}
			set
			{
				_SetElement("TanBankSignature", System.Xml.XmlConvert.ToString(value));
				Update();
			}
		}

		/// <summary>Minimum length of the passphrase.
		///          For PIN/TAN (<see cref="SecurityProcCode"/> == 'PIN' or 'OTP') this is taken from
		///          the BPD, with a default value of '1'; otherwise it is taken from the security media.</summary>
		public int PassphraseMinLength
		{
			get
			{
				// PIN/TAN uses the BPD limit when present, otherwise 1. For other procedures the
				// field is read directly, not SecurityMedia, so a media instance not yet created
				// gives 0.
				if (IsPinTan)
				{
					// default minimum length
					if (m_aBPD != null) { return m_aBPD.MinLenPin; }
					return 1;
				}
				if (m_aSecurityMedia != null) { return m_aSecurityMedia.PassphraseMinLength; }
				return 0;
			}
		}

		/// <summary>Maximum length of the passphrase.
		///          For PIN/TAN (<see cref="SecurityProcCode"/> == 'PIN' or 'OTP') this is taken from
		///          the BPD; otherwise it is taken from the security media.</summary>
		public int PassphraseMaxLength
		{
			get
			{
				if (IsPinTan)
				{
					// default maximum length
					if (m_aBPD != null) { return m_aBPD.MaxLenPin; }
					// Without a BPD the maximum depends on the version: 220 (also the default)
					// gives 6, and 300 gives 99. Without a created media instance, other
					// procedures give 256.
					if (FinTSVersion < 300) { return 6; }
					return 99;
				}
				if (m_aSecurityMedia != null) { return m_aSecurityMedia.PassphraseMaxLength; }
				return 256;
			}
		}

		/// <summary>Whether passphrase entry allows only 0-9 digits.</summary>
		public bool PassphraseNumeric
		{
			// Reads the field, not SecurityMedia, so the result is false until the media instance
			// exists.
			get { return ((m_aSecurityMedia != null)
							  && ((m_aSecurityMedia.PassphraseFlags
							       & FinSecurityMediaPassphraseFlags.Numeric) != 0)); }
		}

		/// <summary>Hash algorithm used for generating Bank Key fingerprint for the contact.</summary>
		/// <remarks>By default this is derived from the <see cref="SecurityProfile"/>.</remarks>
		public FinHash FingerprintHashAlgorithm
		{
			get
			{
				// The selected hash algorithm is derived from SecurityProfile (independent of SecurityMedium).
				FinHash nFingerprintHashAlgorithm = this.SecurityProfile.FingerprintHashAlgorithm;
				string sBankKeyHashAlg = _GetElement("BankKeyHashAlg");
				// Stored as the integer value of FinHash. Unparseable text falls back to the
				// profile's algorithm.
				if (sBankKeyHashAlg != null && sBankKeyHashAlg != "")
				{
					// explicitly stored algorithm
					nFingerprintHashAlgorithm = (FinHash)
						FinUtil.TryParseInt32(sBankKeyHashAlg, (int)nFingerprintHashAlgorithm);
				}
				return nFingerprintHashAlgorithm;
			}
			set
			{
				_SetElement("BankKeyHashAlg", ((int) value).ToString());
				Update();
			}
		}

		/// <summary>Fingerprint of Bank Key verifies that synchronization is unmodified.</summary>
		public byte[] BankKeyFingerprint
		{
			get
			{
				try
				{
					byte[] vBankKeyHash = null;
					string sBankKeyHash = _GetElement("BankKeyHash");
					// Missing, empty or malformed base64 all yield null.
					if ((sBankKeyHash != null) && (sBankKeyHash != ""))
					{ vBankKeyHash = System.Convert.FromBase64String(sBankKeyHash); }
					return vBankKeyHash;
				}
				catch { return null; }
			}
			set
			{
				_SetElement("BankKeyHash",
					System.Convert.ToBase64String(value, 0, value.Length));
				Update();
			}
		}

		/// <summary>Bank Key of the specified type.</summary>
		/// <remarks>If the key is not yet known, it is obtained from the authenticated security medium.</remarks>
		/// <param name="nKeyType">Ciphering or Authentication type.</param>
		public FinSecureKey GetBankKey(FinSecureKeyType nKeyType)
		{
			switch (nKeyType)
			{
				case FinSecureKeyType.BankCipheringKey:
					_GetBankKey(ref m_aBankCipheringKey, nKeyType);
					return m_aBankCipheringKey;
				case FinSecureKeyType.BankAuthenticationKey:
					_GetBankKey(ref m_aBankAuthenticationKey, nKeyType);
					return m_aBankAuthenticationKey;
				default:
					throw new ArgumentException();
			}
		}


		/// <summary>Obtain Bank Key from security medium.</summary>
		private void _GetBankKey(ref FinSecureKey aBankKey, FinSecureKeyType nKeyType)
		{
			// A key is loaded from the medium only when none is cached and the medium is
			// authenticated. Otherwise GetBankKey returns the cached key, which may be null.
			if ((aBankKey == null) && (m_aSecurityMedia != null)
				&& (m_aSecurityMedia.State == FinSecurityMediaState.Authenticated))
			{ 
				aBankKey = m_aSecurityMedia.ObtainKey(this, nKeyType, 999, 999);
				if (aBankKey != null)
				{ Update(); }
			}
		}

		/// <summary>Set Ciphering or Authorization Bank Key.</summary>
		/// <remarks>The key is also stored on the security medium if it is capable of that.
		///          Call <see cref="ActivateBankKeys"/> after processing the synchronization worked.</remarks>
		/// <param name="aBankKey">Ciphering or Authentication Bank Key retrieved from the connection process.</param>
		public void PutBankKey(FinSecureKey aBankKey)
		{
			if (aBankKey == null)
			{ throw new ArgumentNullException(); }

			switch (aBankKey.KeyType)
			{
				case FinSecureKeyType.BankCipheringKey:
					m_aBankCipheringKey = aBankKey;
					break;
				case FinSecureKeyType.BankAuthenticationKey:
					m_aBankAuthenticationKey = aBankKey;
					break;
				default:
					throw new ArgumentException();
			}
			// The contact is updated before the medium is asked. If the medium throws
			// NotSupportedException, the key is kept only in the contact.
			Update();

			// store Bank Key on security medium if supported
			if ((m_aSecurityMedia != null) && (m_aSecurityMedia.State == FinSecurityMediaState.Authenticated)
				&& ((m_aSecurityMedia.Capabilities
					& FinSecurityMediaCaps.CanStoreBankKeys) != 0))
			{
				try { m_aSecurityMedia.StoreKey(this, aBankKey); }
				catch (NotSupportedException) { }
			}
		}

		/// <summary>Activate Bank Keys previously set by <see cref="PutBankKey"/>.
		/// <remarks>Call after processing the synchronization worked.</remarks></summary>
		public void ActivateBankKeys()
		{
			// Change is detected before elevating on the medium, so Update runs only if some local
			// key was not yet active. Failures on the medium are ignored, and the local keys are
			// marked active regardless.
			bool fActivatedSomething = false;

			if ((m_aBankCipheringKey != null)
				&& (m_aBankCipheringKey.KeyState != FinSecureKeyState.Active))
			{ fActivatedSomething = true; }

			if ((m_aBankAuthenticationKey != null)
				&& (m_aBankAuthenticationKey.KeyState != FinSecureKeyState.Active))
			{ fActivatedSomething = true; }

			if ((m_aSecurityMedia != null) && (m_aSecurityMedia.State == FinSecurityMediaState.Authenticated)
				&& ((m_aSecurityMedia.Capabilities
					& FinSecurityMediaCaps.CanStoreBankKeys) != 0))
			{
				try
				{
					if (m_aBankCipheringKey != null)
					{ m_aSecurityMedia.ElevateKey(this, m_aBankCipheringKey, FinSecureKeyState.Active); }
					if (m_aBankAuthenticationKey != null)
					{ m_aSecurityMedia.ElevateKey(this, m_aBankAuthenticationKey, FinSecureKeyState.Active); }
				}
				catch { }
			}

			if (fActivatedSomething)
			{
				if (m_aBankCipheringKey != null)
				{ m_aBankCipheringKey.KeyState = FinSecureKeyState.Active; }
				if (m_aBankAuthenticationKey != null)
				{ m_aBankAuthenticationKey.KeyState = FinSecureKeyState.Active; }
				Update();
			}
		}

		/// <summary>Erase both Bank Keys previously set by <see cref="PutBankKey"/>.</summary>
		/// <remarks>The keys are also erased from the security medium if it is capable of storing them.</remarks>
		public void DeleteBankKeys()
		{
			// erase keys from security medium if possible
			if ((m_aSecurityMedia != null) && (m_aSecurityMedia.State == FinSecurityMediaState.Authenticated)
				&& ((m_aSecurityMedia.Capabilities
					& FinSecurityMediaCaps.CanStoreBankKeys) != 0))
			{
				try
				{
					// The keys are fetched from the medium rather than taken from the cache, so
					// keys stored there but not loaded here are erased too. Failures on the medium
					// are ignored, and the local keys are still cleared.
					FinSecureKey aBankCipheringKey = m_aSecurityMedia.ObtainKey(this,
						FinSecureKeyType.BankCipheringKey,
						999, 999);
					if (aBankCipheringKey != null)
					{ m_aSecurityMedia.EraseKey(this, aBankCipheringKey); }
					FinSecureKey aBankAuthenticationKey = m_aSecurityMedia.ObtainKey(this,
						FinSecureKeyType.BankAuthenticationKey,
						999, 999);
					if (aBankAuthenticationKey != null)
					{ m_aSecurityMedia.EraseKey(this, aBankAuthenticationKey); }
				}
				catch { }
			}

			// erase keys from contact
			bool fDeletedSomething = false;
			if (m_aBankCipheringKey != null)
			{
				m_aBankCipheringKey = null;
				fDeletedSomething = true;
			}
			if (m_aBankAuthenticationKey != null)
			{
				m_aBankAuthenticationKey = null;
				fDeletedSomething = true;
			}
			if (fDeletedSomething)
			{
				Update();
			}
		}

		/// <summary>System ID synchronization status [0..1]</summary>
		/// <remarks>A value of '0' indicates that no customer system ID is required.
		///          A value of '1' indicates that a customer system ID is required.
		///          By default this value is '1'.</remarks>
		/// <exception cref="ArgumentOutOfRangeException">The value is not 0 or 1.</exception>
		public int CustSysStat
		{
			get { return m_nCustSysStat; }
			set
			{
				if ((value != 0) && (value != 1))
				{ throw new ArgumentOutOfRangeException(); }
				m_nCustSysStat = value;
				Update();
			}
		}

		/// <summary>Customer system ID with length of 1..30.
		///          The client is responsible to set this ID after synchronization.</summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is empty or larger than 30 characters.</exception>
		public string CustSysID
		{
			get { return m_sCustSysID; }
			set
			{
				if (value != null)
				{
					if ((value.Length == 0) || (value.Length > 30))
					{ throw new ArgumentOutOfRangeException(); }
				}
				m_sCustSysID = value;
				Update();
			}
		}

		/// <summary>Sequential signature counter of order data and orders.
		///          The client is responsible for managing this counter when exchanging confidential messages.
		///		     The value is a 16-digit integer.</summary>
		/// <remarks>The value can be incremented using <see cref="CountSignature"/>.</remarks>
		/// <exception cref="ArgumentOutOfRangeException">The value is not within the range 1..MAXSIGNATUREID.</exception>
		public long SignatureID
		{
			get { return m_nSignatureID; }
			set
			{
				// 0 is not a valid counter; 1 is the first value and the value after any reset.
				if ((value < 1) || (value > MAXSIGNATUREID))
				{ throw new ArgumentOutOfRangeException(); }
				m_nSignatureID = value;
				Update();
			}
		}

		/// <summary>Whether synchronization has completed successfully for the contact.</summary>
		/// <remarks>Property is <b>true</b> if <see cref="BPD"/> is available and either <see cref="CustSysStat"/>
		///          is '0' or <see cref="CustSysID"/> is set.</remarks>
		public bool IsSynchronised
		{
			// Example: CustSysStat 1 with CustSysID null is not synchronised, even when a BPD is
			// present.
			get { return ((m_nCustSysStat == 0 || m_sCustSysID != null) && (m_aBPD != null)); }
		}

		/// <summary>Countes a Signature ID for the message sequence.</summary>
		public void CountSignature()
		{
			// The counter stops at MAXSIGNATUREID (9999999999999999, 16 digits) with
			// OverflowException instead of wrapping, and the value stays unchanged.
			if (m_nSignatureID == MAXSIGNATUREID)
			{ throw new OverflowException(); }
			m_nSignatureID++;
			Update();
		}

		/// <summary>Cause a re-synchronization by resetting CustSysID and SignatureID. The application must persist the change.</summary>
		public void ResetCustSysID()
		{
			// Unlike _ResetContact, this keeps BPD, UPD and the allowed security functions; only
			// the system ID and the counter restart.
			m_sCustSysID = null;
			m_nSignatureID = 1;
			Update();
		}

		/// <summary>Bank Parameter Data (BPD) received from bank after synchronization</summary>
		public FinBankParamData BPD
		{
			get { return m_aBPD; }
			set
			{
				_SetBPD(value);
				Update();
			}
		}

		/// <summary>Version of Bank Parameter Data (BPD)</summary>
		public int BPDVersion
		{
			get
			{
				// An empty BPD reports version 0, the same as no BPD.
				if ((m_aBPD == null) || m_aBPD.IsEmpty)
				{ return 0; }
				return m_aBPD.Version;
			}
		}

		/// <summary>User Parameter Data (UPD) received from bank after authentication</summary>
		public FinUserParamData UPD
		{
			get { return m_aUPD; }
			set
			{
				_SetUPD(value);
				Update();
			}
		}

		/// <summary>Version of User Parameter Data (UPD)</summary>
		public int UPDVersion
		{
			get
			{
				if ((m_aUPD == null) || m_aUPD.IsEmpty)
				{ return 0; }
				return m_aUPD.Version;
			}
		}

		/// <summary>Client-limited list of security functions (not necessarily supported by bank)</summary>
		public string[] AllowedSecurityFunctions
		{
			get { return m_vsAllowedSecurityFunctions; }
			set
			{
				if (value != m_vsAllowedSecurityFunctions)
				{
					// Comparing element by element means an equal copy does not trigger Update.
					// The caller's array itself is stored.
					if ((value != null) && (m_vsAllowedSecurityFunctions != null)
						&& (value.Length == m_vsAllowedSecurityFunctions.Length))
					{
						// same length
						for (int i = 0; i < value.Length; i++)
						{
							if (value[i] != m_vsAllowedSecurityFunctions[i])
							{
								// found difference
								m_vsAllowedSecurityFunctions = value;
								Update();
								return;
							}
						}
					}
					else
					{
						// different length
						m_vsAllowedSecurityFunctions = value;
						Update();
					}
				}
			}
		}

		/// <summary>Query provided allowed security functions</summary>
		/// <param name="nSecurityFunction">Security function</param>
		/// <returns>Whether provided</returns>
		public bool IsAllowedSecurityFunction(int nSecurityFunction)
		{
			// A null list allows every function, while an empty list allows none. Entries that are
			// not numbers parse as -1 and never match.
			if (m_vsAllowedSecurityFunctions == null)
			{ return true; }
			for (int i = 0; i < m_vsAllowedSecurityFunctions.Length; i++)
			{
				int nAllowedSecurityFunction = FinUtil.TryParseInt32(m_vsAllowedSecurityFunctions[i], -1);
				if (nAllowedSecurityFunction == nSecurityFunction)
				{ return true; }
			}
			return false;
		}

		/// <summary>Local utility content only</summary>
		public FinTanBuilder TanBuilder
		{
			get
			{
				// Rebuilt after a BPD replacement or a contact reset, both of which set the field
				// to null.
				if (m_aTanBuilder == null)
				{ m_aTanBuilder = new FinTanBuilder(this); }
				return m_aTanBuilder;
			}
		}

		/// <summary>Local content only</summary>
		public IFinContactFolder ContactFolder
		{
			get { return m_aContactFolder; }
			set { m_aContactFolder = value; }
		}

		/// <summary>Set service address information before contact is used for connection to a remote computer.</summary>
		/// <remarks>Any alternate communication service class and assembly name are reset.</remarks>
		/// <param name="nCommService">Communication service
		///        (<see cref="FinCommService.TcpIp"/> or
		///        <see cref="FinCommService.Https"/>).</param>
		/// <param name="sCommAddress">Dialog address URL of bank's FinTS service, or IP service endpoint.</param>
		/// <param name="sCommAddressSuffix">Optional appendix for the service address, or <b>null</b>.</param>
		public void SetCommService(FinCommService nCommService, string sCommAddress, string sCommAddressSuffix)
		{
			// This also clears any alternate class and assembly names, so CreateCommService goes
			// back to the built-in implementations.
			_SetElement("CommService", ((int) nCommService).ToString());
			_SetElement("CommAddress", sCommAddress);
			_SetElement("CommAddressSuffix", sCommAddressSuffix);
			_SetElement("CommServiceClassName", null);
			_SetElement("CommServiceAssemblyName", null);
			Update();
		}

		/// <summary>Communication service selection for dialog.
		///          The value defaults to <see cref="FinCommService.Https"/>.</summary>
		public FinCommService CommService
		{
			get
			{
				FinCommService nCommService = FinCommService.Https;

				string sCommService = _GetElement("CommService");
				if (sCommService != null)
				{ nCommService = (FinCommService) FinUtil.TryParseInt32(sCommService, 3); }

				return nCommService;
			}
		}

		/// <summary>Connection address of FinTS server (e.g. in URL http-style notation).</summary>
		/// <remarks>Returns <b>null</b> if the service address was not set in this instance.</remarks>
		public string CommAddress
		{
			get { return _GetElement("CommAddress"); }
		}

		/// <summary>Appendix for the service address, or <b>null</b> unless it is declared.</summary>
		public string CommAddressSuffix
		{
			get { return _GetElement("CommAddressSuffix"); }
		}

		/// <summary>Class name of alternate communication service implementation</summary>
		public string CommServiceClassName
		{
			get { return _GetElement("CommServiceClassName"); }
			set
			{
				_SetElement("CommServiceClassName", value);
				Update();
			}
		}

		/// <summary>Library file path of alternate communication service implementation</summary>
		public string CommServiceAssemblyName
		{
			get { return _GetElement("CommServiceAssemblyName"); }
			set
			{
				_SetElement("CommServiceAssemblyName", value);
				Update();
			}
		}

		/// <summary>Create communications end-point from specified contact settings</summary>
		public IFinCommService CreateCommService()
		{
			string sCommServiceClassName = this.CommServiceClassName;
			// An alternate class name overrides CommService entirely. A CommService value other
			// than TcpIp or Https throws.
			if (sCommServiceClassName != null)
			{
				string sCommServiceAssemblyName = this.CommServiceAssemblyName;
				return (IFinCommService) _Create(sCommServiceClassName, sCommServiceAssemblyName);
			}
			FinCommService nDialogType = CommService;
			switch (nDialogType)
			{
				case FinCommService.TcpIp:
					return new FinCommServiceTcp();
				case FinCommService.Https:
					return new FinCommServiceHttp();
			}
			throw new InvalidOperationException("Unknown CommService requested.");
		}

		/// <summary>Set filter function property</summary>
		/// <remarks>Any alternate filter class and assembly name are reset.</remarks>
		/// <param name="sFilterFunction">Filter function code (e.g. "MIM"), or <b>null</b> for no filter.</param>
		public void SetFilterFunction(string sFilterFunction)
		{
			if (sFilterFunction != null)
			{
				_SetElement("FilterFunction", sFilterFunction);
				// Setting a code always resets the version to 1.
				_SetElement("FilterFunctionVersion", "1");
			}
			else
			{
				_SetElement("FilterFunction", null);
				_SetElement("FilterFunctionVersion", null);
			}
			_SetElement("FilterClassName", null);
			_SetElement("FilterAssemblyName", null);
			Update();
		}

		/// <summary>Contact Filter function code.</summary>
		public string FilterFunction
		{
			get { return _GetElement("FilterFunction"); }
		}

		/// <summary>Contact Filter function code version.</summary>
		public int FilterFunctionVersion
		{
			get
			{
				int nFilterFunctionVersion = 1;

				string sFilterFunctionVersion = _GetElement("FilterFunctionVersion");
				if (sFilterFunctionVersion != null)
				{ nFilterFunctionVersion = FinUtil.TryParseInt32(sFilterFunctionVersion, 1); }

				return nFilterFunctionVersion;
			}
		}

		/// <summary>The <b>IFinFilter</b> instance created according to the FilterFunction setting.</summary>
		public IFinFilter CreateFilter()
		{
			string sFilterClassName = _GetElement("FilterClassName");
			string sFilterAssemblyName = _GetElement("FilterAssemblyName");
			// An alternate class takes precedence. Otherwise "MIM" is the only known code, other
			// codes throw, and no code means no filter (null).
			if (sFilterClassName != null)
			{ return (IFinFilter) _Create(sFilterClassName, sFilterAssemblyName); }

			string sFilterFunction = this.FilterFunction;
			if (sFilterFunction != null)
			{
				switch (sFilterFunction)
				{
					case "MIM":
						return new FinFilterBase64();
				}
				throw new InvalidOperationException("Unknown FilterFunction requested.");
			}

			return null;
		}

		//-------------------------------------
		// text property

		/// <summary>Raw text value access to persistent raw content for passing to properties,
		///          and converting items back to a representation suitable for storage in the FinContact.</summary>
		/// <param name="sElementName">Element of FinContact document.</param>
		public string this[string sElementName]
		{
			get
			{
				if (sElementName == null)
				{ throw new ArgumentNullException(); }

				// Known names return the effective value, defaults included. For example, with
				// nothing set, "FinTSVersion" gives "220" and "SecurityFunction" gives "999".
				switch (sElementName)
				{
					case "ContactGuid":
						return ContactGuid.ToString();
					case "ContactName":
						return this.ContactName;
					case "CountryCode":
						return this.CountryCode;
					case "BankCode":
						return this.BankCode;
					case "UserID":
						return this.UserID;
					case "FinTSVersion":
						return this.FinTSVersion.ToString();
					case "SecurityMediaType":
						return ((int) this.SecurityMediaType).ToString();
					case "SecurityMediaID":
						return this.SecurityMediaID;
					case "SecurityMediaAssemblyName":
						return this.SecurityMediaAssemblyName;
					case "SecurityMediaClassName":
						return this.SecurityMediaClassName;
					case "SecurityProcCode":
						return this.SecurityProcCode;
					case "SecurityProcVersion":
						return this.SecurityProcVersion.ToString();
					case "SecurityFunction":
						return this.SecurityFunction.ToString();
					case "CustSysStat":
						return this.CustSysStat.ToString();
					case "CustSysID":
						return this.CustSysID;
					case "SignatureID":
						return this.SignatureID.ToString();
					case "BankParamData":
						return _GetBPDElement();
					case "UserParamData":
						return _GetUPDElement();
					default:
						return _GetElement(sElementName);
				}
			}
			set
			{
				if (sElementName == null)
				{ throw new ArgumentNullException(); }
				// ContactGuid is read-only through the indexer; only ReadXml sets it, directly
				// from the first element.
				if (sElementName == "ContactGuid")
				{ throw new ArgumentException(); }

				// FormatException and OverflowException are rethrown as
				// ArgumentOutOfRangeException. These come from Int64.Parse for SignatureID or from
				// base64 decoding.
				try
				{
					switch (sElementName)
					{
						case "ContactName":
							this.ContactName = value; break;
						case "CountryCode":
							this.CountryCode = value; break;
						case "BankCode":
							this.BankCode = value; break;
						case "UserID":
							this.UserID = value; break;
						case "FinTSVersion":
							// Unparseable text falls back to 220 instead of failing. The numeric
							// cases below do the same with their own defaults.
							this.FinTSVersion = FinUtil.TryParseInt32(value, FinContact.DEFAULTFINTSVERSION);
							break;
						case "SecurityMediaType":
							this.SecurityMediaType =
								(FinSecurityMediaType) FinUtil.TryParseInt32(value, (int) FinSecurityMediaType.None);
							break;
						case "SecurityMediaID":
							this.SecurityMediaID = value; break;
						case "SecurityMediaAssemblyName":
							this.SecurityMediaAssemblyName = value; break;
						case "SecurityMediaClassName":
							this.SecurityMediaClassName = value; break;

						case "SecurityProcCode":
							this.SecurityProcCode = value; break;
						case "SecurityProcVersion":
							this.SecurityProcVersion = FinUtil.TryParseInt32(value, 1); break;
						case "SecurityFunction":
							this.SecurityFunction = FinUtil.TryParseInt32(value, 999); break;

						case "CustSysStat":
							this.CustSysStat = FinUtil.TryParseInt32(value, 1); break;
						case "CustSysID":
							this.CustSysID = value; break;
						case "SignatureID":
							// Unlike the other numeric cases there is no fallback: bad text
							// throws, and out-of-range values fail the 1..MAXSIGNATUREID check.
							this.SignatureID = System.Int64.Parse(value); break;

						case "BankParamData":
							this._SetBPDElement(value);
							break;
						case "UserParamData":
							this._SetUPDElement(value);
							break;

						case "BankAuthenticationKey":
						{
							FinSegment aSegment = _Base64ToSegment(value);
							// A key stored as a HIISA segment is marked active on load. Any other
							// segment is parsed as INKEY and keeps the state ParseINKEY gives it.
							if (aSegment.Type == "HIISA")
							{
								m_aBankAuthenticationKey = FinSecureKey.ParseHIISA(aSegment);
								m_aBankAuthenticationKey.KeyState = FinSecureKeyState.Active;
							}
							else
							{ m_aBankAuthenticationKey = FinSecureKey.ParseINKEY(aSegment); }
							break;
						}
						case "BankCipheringKey":
						{
							FinSegment aSegment = _Base64ToSegment(value);
							if (aSegment.Type == "HIISA")
							{
								m_aBankCipheringKey = FinSecureKey.ParseHIISA(aSegment);
								m_aBankCipheringKey.KeyState = FinSecureKeyState.Active;
							}
							else
							{ m_aBankCipheringKey = FinSecureKey.ParseINKEY(aSegment); }
							break;
						}

						// Every name not listed above becomes a generic element. A generic name
						// that matches a listed case would be routed to that property instead.
						default:
							_SetElement(sElementName, value);
							break;
					}
					Update();
				}
				catch (System.FormatException)
				{ throw new ArgumentOutOfRangeException(); }
				catch (System.OverflowException)
				{ throw new ArgumentOutOfRangeException(); }
			}
		}

		/// <summary>Get property as integer, or the default value if it cannot be parsed.</summary>
		public int GetInteger(string sElementName, int nDefaultValue)
		{
			if (sElementName == null)
			{ throw new ArgumentNullException(); }
			string sValue = this[sElementName];
			return FinUtil.TryParseInt32(sValue, nDefaultValue);
		}

		/// <summary>Set integer value as property.</summary>
		public void SetInteger(string sElementName, int nValue)
		{
			if (sElementName == null)
			{ throw new ArgumentNullException(); }
			this[sElementName] = nValue.ToString();
		}

		/// <summary>Write XML value</summary>
		public override void WriteXml(XmlWriter aXmlWriter)
		{
			if (aXmlWriter == null)
			{ throw new ArgumentNullException(); }

			// guid, basic contact
			aXmlWriter.WriteElementString("ContactGuid", m_tContactGuid.ToString());

			if (m_sContactName != null)
			{ aXmlWriter.WriteElementString("ContactName", m_sContactName); }

			// Routing fields are written before CustSysStat, CustSysID, SignatureID and BPD/UPD on
			// purpose. ReadXml applies elements in document order through the indexer. The
			// CountryCode, BankCode, UserID and FinTSVersion setters call _ResetContact, which
			// would discard any synchronization state read before them.
			if (m_sCountryCode != null)
			{ aXmlWriter.WriteElementString("CountryCode", m_sCountryCode); }
			if (m_sBankCode != null)
			{ aXmlWriter.WriteElementString("BankCode", m_sBankCode); }
			if (m_sUserID != null)
			{ aXmlWriter.WriteElementString("UserID", m_sUserID); }
			aXmlWriter.WriteElementString("FinTSVersion", m_nFinTSVersion.ToString());

			aXmlWriter.WriteElementString("CustSysStat", m_nCustSysStat.ToString());
			aXmlWriter.WriteElementString("CustSysID", m_sCustSysID);
			aXmlWriter.WriteElementString("SignatureID", m_nSignatureID.ToString());

			// Only an explicit security function is written, and a derived one is recalculated
			// after loading. It must come before the generic elements: on reading, the
			// SecurityFunction setter clears the stored TanProcedure, and the later generic
			// element puts it back.
			if (m_nSecurityFunction != 0)
			{ aXmlWriter.WriteElementString("SecurityFunction", m_nSecurityFunction.ToString()); }

			if (m_vsAllowedSecurityFunctions != null)
			{
				foreach (string sSecurityFunction in m_vsAllowedSecurityFunctions)
				{ aXmlWriter.WriteElementString("AllowedSecurityFunction", sSecurityFunction); }
			}

			// elementary security procedure
			if (m_sSecurityProcCode != null)
			{
				aXmlWriter.WriteElementString("SecurityProcCode", m_sSecurityProcCode);
			}
			aXmlWriter.WriteElementString("SecurityProcVersion",
				m_nSecurityProcVersion.ToString());

			// elementary security medium
			aXmlWriter.WriteElementString("SecurityMediaType",
				((int) m_nSecurityMediaType).ToString());
			if (m_sSecurityMediaID != null)
			{
				aXmlWriter.WriteElementString("SecurityMediaID",
					m_sSecurityMediaID);
			}
			if (m_sSecurityMediaAssemblyName != null)
			{
				aXmlWriter.WriteElementString("SecurityMediaAssemblyName",
					m_sSecurityMediaAssemblyName);
			}
			if (m_sSecurityMediaClassName != null)
			{
				aXmlWriter.WriteElementString("SecurityMediaClassName",
					m_sSecurityMediaClassName);
			}

			// bank keys
			if ((m_aBankAuthenticationKey != null) && m_aBankAuthenticationKey.IsRSA)
			{
				// Only RSA bank keys are written, and other bank keys are not persisted here.
				FinSegment aSegment = m_aBankAuthenticationKey.GenerateINKEY(FinOperationMode.None);
				aXmlWriter.WriteElementString("BankAuthenticationKey", _SegmentToBase64(aSegment));
			}
			if ((m_aBankCipheringKey != null) && m_aBankCipheringKey.IsRSA)
			{
				FinSegment aSegment = m_aBankCipheringKey.GenerateINKEY(FinOperationMode.None);
				aXmlWriter.WriteElementString("BankCipheringKey", _SegmentToBase64(aSegment));
			}

			// write generic properties
			foreach (DictionaryEntry aEntry in m_aElements)
			{ aXmlWriter.WriteElementString((string) aEntry.Key, (string) aEntry.Value); }

			// BPD and UPD are written last
			if ((m_aBPD != null) && !m_aBPD.IsEmpty)
			{ aXmlWriter.WriteElementString("BankParamData", _GetBPDElement()); }
			if ((m_aUPD != null) && !m_aUPD.IsEmpty)
			{ aXmlWriter.WriteElementString("UserParamData", _GetUPDElement()); }
		}

		/// <summary>Read XML value</summary>
		public override void ReadXml(XmlReader aXmlReader)
		{
			// Rejections from the setters arrive as ArgumentException, including the
			// ArgumentOutOfRangeException the indexer raises for bad text. They are rethrown as
			// XmlException.
			try
			{
				// ContactGuid is recognised only as the first element, which is where WriteXml
				// puts it. Without it the contact gets a freshly generated GUID.
				if (aXmlReader.IsStartElement("ContactGuid"))
				{ m_tContactGuid = new Guid(aXmlReader.ReadElementString()); }
				else
				{ m_tContactGuid = CryUtil.GenerateGuid(); }

				System.Collections.ArrayList vAllowedSecurityFunctions = new System.Collections.ArrayList();

				// Reads sibling elements up to the enclosing end tag. Empty elements are skipped,
				// so the field keeps its current value. AllowedSecurityFunction entries are
				// collected because they repeat. All other names go through the indexer, and so
				// through the property setters with their checks and side effects.
				while (aXmlReader.NodeType != XmlNodeType.EndElement)
				{
					string sFieldName = aXmlReader.Name;
					string sFieldValue = null;
					if (aXmlReader.IsEmptyElement)
					{ aXmlReader.Read(); }
					else
					{
						sFieldValue = aXmlReader.ReadElementString();
						if (sFieldName == "AllowedSecurityFunction")
						{ vAllowedSecurityFunctions.Add(sFieldValue); }
						else
						{ this[sFieldName] = sFieldValue; }
					}
				}

				// The list is replaced only when at least one entry was read. It is assigned to
				// the field directly, without Update.
				if (vAllowedSecurityFunctions.Count > 0)
				{ m_vsAllowedSecurityFunctions = (string[]) vAllowedSecurityFunctions.ToArray(typeof(string)); }
			}
			catch (ArgumentException e)
			{ throw new XmlException(null, e); }
		}

		/// <summary>Friendly text</summary>
		public override string ToString()
		{
			if (m_sContactName != null)
			{ return m_sContactName; }
			return m_sBankCode + ":" + m_sUserID;
		}

		internal void Update()
		{
			// Changes are reported only while a folder is attached.
			if (m_aContactFolder != null)
			{ m_aContactFolder.Update(this); }
		}

		private string _GetElement(string sFieldName)
		{
			return (string) m_aElements[sFieldName];
		}

		private void _SetElement(string sFieldName, string sFieldValue)
		{
			// A null value removes the entry, so getters see null rather than a stored
			// placeholder.
			if (sFieldValue != null) { m_aElements[sFieldName] = sFieldValue; }
			else { m_aElements.Remove(sFieldName); }
		}

		private string _GetBPDElement()
		{
			if (m_aBPD == null)
			{ return null; }
			MemoryStream aStream = new MemoryStream();
			m_aBPD.Write(aStream);
			byte[] vBytes = aStream.ToArray();
			return System.Convert.ToBase64String(vBytes, 0, vBytes.Length);
		}

		private void _SetBPDElement(string sBase64Data)
		{
			byte[] vBytes = System.Convert.FromBase64String(sBase64Data);
			MemoryStream aStream = new MemoryStream(vBytes);
			this._SetBPD(FinBankParamData.Read(aStream));
		}

		private void _SetBPD(FinBankParamData aBPD)
		{
			m_aBPD = aBPD;
			// A new BPD discards the TAN builder and the derived security function, so both are
			// rebuilt on next access.
			m_aTanBuilder = null;
			m_nDynSecurityFunction = 0;
		}

		private string _GetUPDElement()
		{
			if (m_aUPD == null)
			{ return null; }
			MemoryStream aStream = new MemoryStream();
			m_aUPD.Write(aStream);
			byte[] vBytes = aStream.ToArray();
			return System.Convert.ToBase64String(vBytes, 0, vBytes.Length);
		}

		private void _SetUPDElement(string sBase64Data)
		{
			byte[] vBytes = System.Convert.FromBase64String(sBase64Data);
			MemoryStream aStream = new MemoryStream(vBytes);
			this._SetUPD(FinUserParamData.Read(aStream));
		}

		private void _SetUPD(FinUserParamData aUPD)
		{
			m_aUPD = aUPD;
		}

		private string _SegmentToBase64(FinSegment aSegment)
		{
			FinSegmentBuffer aBuffer = aSegment.GenerateBytes();
			return System.Convert.ToBase64String(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
		}

		private FinSegment _Base64ToSegment(string sBase64Data)
		{
			byte[] vBytes = System.Convert.FromBase64String(sBase64Data);
			FinSegment aSegment = new FinSegment();
			aSegment.ParseBytes(vBytes, 0, vBytes.Length);
			return aSegment;
		}

		private object _Create(string sClassName, string sAssemblyName)
		{
			Assembly aAssembly;
			if (sAssemblyName != null)
			{ aAssembly = Assembly.LoadFrom(sAssemblyName); }
			else
			{ aAssembly = Assembly.GetExecutingAssembly(); }
			// CreateInstance returns null when the type is not in the assembly, and that becomes
			// ApplicationException. A non-null assembly name is loaded as a file path with
			// LoadFrom.
			object aObject = aAssembly.CreateInstance(sClassName);
			if (aObject == null)
			{ throw new ApplicationException("Class " + sClassName + " not found!"); }
			return aObject;
		}

		/// <summary>
		/// Called when routing data changes. Everything negotiated for the old bank or user is
		/// dropped: the system ID, the BPD, the UPD, the allowed security functions and the cached
		/// TAN builder. The signature counter goes back to 1 and the derived security function is
		/// recalculated. Bank keys, security settings and generic elements are kept.
		/// </summary>
		private void _ResetContact()
		{
			m_sCustSysID = null;
			m_nSignatureID = 1;
			m_aBPD = null;
			m_aUPD = null;
			m_nDynSecurityFunction = 0; // allow recalculation
			m_vsAllowedSecurityFunctions = null;
			m_aTanBuilder = null;
			Update();
		}
	}
}
