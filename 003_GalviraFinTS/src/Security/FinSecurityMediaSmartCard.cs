using System;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using Galvira.SmartCard;
using Galvira.SmartCard.PcSc;
using Galvira.Swift;
using Galvira.Crypto;

namespace Galvira.FinTS
{
	/*
	 * API notes.
	 * - Some APIs return FinAuthenticateResult instead of throwing an exception on wrong PIN error.
	*/

	///	<summary>
	///	Adapter class that implements the IFinSecurityMedia interface for the GDM/VRN/DDV/ZKA smart cards.
	///	</summary>

	public abstract class FinSecurityMediaSmartCard : IFinSecurityMedia
	{
		#region Class Members

		/// <summary>
		/// Detect the number of smart card readers that can be enumerated.
		/// </summary>
		/// <returns>The number of detected smart card readers.</returns>

		public static int DetectSmartCardReaders()
		{
			// Returns number of card readers that can be enumerated.

			ArrayList vReaders = new ArrayList();

			SCardResourceManager aCardResourceManager = _GetCardResourceManager();

			if (aCardResourceManager == null)
			{
				// -1 tells "no PC/SC context" apart from 0 readers.
				return -1;
			}

			try
			{
				aCardResourceManager.ListReaders(vReaders);
			}
			finally
			{
				aCardResourceManager.ReleaseContext();
				aCardResourceManager.Dispose();
				aCardResourceManager = null;
			}

			return vReaders.Count;
		}

		/// <summary>
		/// Detects the presence of an inserted security media instance supported by this API.
		/// </summary>
		/// <param name="sSecMediaID">
		/// Returns the SecurityMediaID of the detected security media instance.
		/// Returns null, if this information cannot be provided.
		/// </param>
		/// <returns>The supplied and initialized security media instance, or null if no supported security media is available.</returns>

		public static IFinSecurityMedia DetectSmartCard(out string sSecMediaID)
		{
			sSecMediaID = null;

			SCardResourceManager aCardResourceManager = null;

			try
			{
				// Get PC/SC card resource manager

				aCardResourceManager = _GetCardResourceManager();

				if (aCardResourceManager == null)
				{
					Trace.WriteLine("DetectSmartCard: EstablishContext() failed.");
					return null;
				}

				// Enumerate available smart card readers

				ArrayList vReaders = new ArrayList();

				aCardResourceManager.ListReaders(vReaders);

				// No readers and no supported card both yield null; the reason appears only in the
				// trace.
				if (vReaders.Count == 0)
				{
					Trace.WriteLine("DetectSmartCard: No card readers found.");
					return null;
				}

				IFinSecurityMedia aSecurityMedia;

				// Iterate over card readers

				foreach (string sReaderName in vReaders)
				{
					aSecurityMedia = DetectSmartCard(aCardResourceManager, sReaderName, out sSecMediaID);

					if (aSecurityMedia != null)
					{
						return aSecurityMedia;
					}
				}
			}
			catch (Exception exThr)
			{
				Trace.WriteLine("DetectSmartCard: Exception " + exThr.Message);
			}
			finally
			{
				if (aCardResourceManager != null)
				{
					aCardResourceManager.Dispose();
					aCardResourceManager = null;
				}
			}

			return null;
		}

		internal static IFinSecurityMedia DetectSmartCard(SCardResourceManager aCardResourceManager, string sReaderName, out string sSecMediaID)
		{
			if (aCardResourceManager == null || sReaderName == null)
			{
				throw new ArgumentNullException();
			}

			if (sReaderName == String.Empty)
			{
				throw new ArgumentException();
			}

			sSecMediaID = null;

			ArrayList vSecMedias = new ArrayList();

			// Instantiate all smart card types

			vSecMedias.Add(new FinSecurityMediaDDV());
			vSecMedias.Add(new FinSecurityMediaGDM());
			vSecMedias.Add(new FinSecurityMediaVRN());
			vSecMedias.Add(new FinSecurityMediaZKA());

			CardExpress aCard = new CardExpress(aCardResourceManager);

			bool bConnected = false;

			try
			{
				// Iterate over supported smart card types

				foreach (FinSecurityMediaSmartCard aSecMedia in vSecMedias)
				{
					// Card types are probed in list order: DDV, GDM, VRN, ZKA. The first one whose
					// selection returns an ID wins, so a card that several types would accept is
					// reported as the earliest.
					if (bConnected)
					{
						// Every later probe reconnects with a reset, so each card type starts its
						// selection from a freshly reset card rather than from whatever file or
						// state the previous probe left behind.
						bConnected = aCard.Reconnect(SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1, SCardDisposition.Reset);

						if (!bConnected)
						{
							Trace.WriteLine("DetectSmartCard: Reconnect() failed");
							break;
						}
					}
					else
					{
						bConnected = aCard.Connect(sReaderName, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1);

						if (!bConnected)
						{
							Trace.WriteLine("DetectSmartCard: Connect(" + sReaderName + ") failed");
							// A failed Connect or Reconnect stops probing this reader; the
							// remaining types are not tried and null is returned.
							break;
						}
					}

					sSecMediaID = aSecMedia._SelectCard(aCard);

					if (sSecMediaID != null)
					{
						// Clearing the local keeps the finally block from disposing the card,
						// which aSecMedia now holds in m_aCard; the following _ReleaseCard
						// unpowers and disposes it, so the returned instance holds neither a card
						// nor an ID.
						aCard = null;
						aSecMedia._ReleaseCard(SCardDisposition.Unpower); // Don't forward to sub-class
						return aSecMedia;
					}
				}

				if (bConnected)
				{
					aCard.Disconnect(SCardDisposition.Unpower);
					bConnected = false;
				}
			}
			catch (Exception exThr)
			{
				Trace.WriteLine("DetectSmartCard(" + sReaderName + "): Exception " + exThr.Message);
			}
			finally
			{
				if (aCard != null)
				{
					aCard.Dispose();
					aCard = null;
				}
			}

			return null;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs a security medium instance for the specific type of smart card.
		/// </summary>

		public FinSecurityMediaSmartCard()
		{
			m_vKeys = new ArrayList();
			// Text fields use code page 1252 unless a subclass sets CardEncoding. InsertField and
			// ExtractField both go through this encoding.
			m_aEncoding = Encoding.GetEncoding(1252);
		}

		#endregion

		#region IFinSecurityMedia properties

		///	<summary>
		///	Returns the type of this security media.
		///	</summary>

		public FinSecurityMediaType SecurityMediaType
		{
			get
			{
				return FinSecurityMediaType.SmartCard;
			}
		}

		///	<summary>
		///	Returns the security procedure code supported by this security instance.
		///	</summary>

		public string SecurityProcCode
		{
			get
			{
				return OnGetSecurityProcCode();
			}
		}

		///	<summary>
		///	Returns the security procedure versions supported by this secuirty instance.
		///	</summary>

		public int[] SecurityProcVersions
		{
			get
			{
				// Get bit mask representing all supported security procedure versions.

				int nMask = OnGetSecurityProcVersionSet(null);

				ArrayList vVersions = new ArrayList();

				// Iterate through bit mask.

				for (int nVersion = RDH1, nBit = RDH1; nVersion < RDH6; ++nVersion, nBit <<= 1)
				{
					if ((nBit & nMask) != 0)
					{
						vVersions.Add(nVersion);
					}
				}

				return (int[])vVersions.ToArray(typeof(int));
			}
		}

		///	<summary>
		///	Returns the state of this security media instance.
		///	</summary>

		public FinSecurityMediaState State
		{
			get
			{
				// The state is Null until Select succeeds and Selected after it. It becomes
				// Authenticated after a successful Authenticate, AuthenticateSecure,
				// InitPassphrase or ChangePassphrase. Cancel returns it to Selected and Release to
				// Null.
				return m_nState;
			}
		}

		///	<summary>
		///	Returns the unique identifier of the smart card ICC.
		///	</summary>

		public string SecurityMediaID
		{
			get
			{
				// This is null whenever no card is selected, because _ReleaseCard clears the ID.
				if (m_vbID == null)
				{
					return null;
				}

				return CardHex.FromByteArray(m_vbID);
			}
		}

		///	<summary>
		///	Returns the maximum number of contact records that this smart card can store.
		///	</summary>

		public int ContactCapacity
		{
			get
			{
				return OnGetContactCapacity();
			}
		}

		///	<summary>
		///	Returns the capabilities of this security media instance.
		///	</summary>

		public FinSecurityMediaCaps Capabilities
		{
			get
			{
				return OnGetCapabilities();
			}
		}

		///	<summary>
		///	Returns the supported minimum length of passphrases.
		///	</summary>

		public int PassphraseMinLength
		{
			get
			{
				return OnGetPassphraseMinLength();
			}
		}

		///	<summary>
		///	Returns the supported maximum length of passphrases.
		///	</summary>

		public int PassphraseMaxLength
		{
			get
			{
				return OnGetPassphraseMaxLength();
			}
		}

		///	<summary>
		///	Returns the passphrase data type flags that are supported by this smart card type.
		///	</summary>

		public FinSecurityMediaPassphraseFlags PassphraseFlags
		{
			get
			{
				return OnGetPassphraseFlags();
			}
		}

		/// <summary>
		/// Returns the supported maximum length of secure keys in bytes.
		/// </summary>

		public int MaxKeyLength
		{
			get
			{
				return OnGetMaxKeyLength();
			}
		}

		#endregion

		#region IFinSecurityMedia methods

		///	<summary>
		///	Detects the presence of a supported smart card.
		///	</summary>
		///	<returns>
		///	A list of SecurityMediaIDs of the detected smart cards, or NULL.
		///	You should not make any assumptions about the order of items.
		///	</returns>

		public string[] Detect()
		{
			if (m_nState != FinSecurityMediaState.Null)
			{
				throw new InvalidOperationException();
			}

			ArrayList vSecMedias = new ArrayList();

			SCardResourceManager aCardResourceManager = _GetCardResourceManager();

			if (aCardResourceManager == null)
			{
				return null;
			}

			try
			{
				ArrayList vReaders = new ArrayList();

				aCardResourceManager.ListReaders(vReaders);

				// Null is returned when there is no context or no reader. When readers exist but
				// none holds a supported card, an empty array is returned instead.
				if (vReaders.Count == 0)
				{
					return null;
				}

				string sSecMediaID;

				foreach (string sReaderName in vReaders)
				{
					sSecMediaID = _SelectCard(aCardResourceManager, sReaderName);

					if (sSecMediaID != null)
					{
						vSecMedias.Add(sSecMediaID);

						// Each detected card is released at once, so after Detect the instance is
						// still unselected and Select must be called. Only the IDs are collected.
						_ReleaseCard(SCardDisposition.Unpower); // Don't forward to sub-class
					}
				}
			}
			finally
			{
				aCardResourceManager.ReleaseContext();
				aCardResourceManager.Dispose();
				aCardResourceManager = null;
			}

			return (string[])vSecMedias.ToArray(typeof(string));
		}

		///	<summary>
		///	Not supported.
		///	</summary>

		public void Create(string sSecurityMediaID, string sUserName, string sPassphrase)
		{
			throw new NotSupportedException();
		}
		

		///	<summary>
		///	Selects a specific security media instance for use by subsequent method calls.
		///	</summary>
		///	<param name="sSecurityMediaID"> Specifies the unique security media instance for use with subsequent method calls.</param>
		///	<returns>
		///	Success: Security media selected.
		///	WrongSecurityMedia: Detected different security media instance than specified.
		///	NoSecurityMedia: Specified security media instance not detected.
		///	</returns>

		public FinAuthenticateResult Select(string sSecurityMediaID)
		{
			if (sSecurityMediaID == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Null)
			{
				throw new InvalidOperationException();
			}

			SCardResourceManager aCardResourceManager = _GetCardResourceManager();

			if (aCardResourceManager == null)
			{
				return FinAuthenticateResult.NoSecurityMedia;
			}

			FinAuthenticateResult nResult = FinAuthenticateResult.NoSecurityMedia;

			try
			{
				ArrayList vSecMedias = new ArrayList();

				aCardResourceManager.ListReaders(vSecMedias);

				// Iterate over all card readers

				string sSecMediaID;

				foreach (string sReaderName in vSecMedias)
				{
					sSecMediaID = _SelectCard(aCardResourceManager, sReaderName);

					// The hex strings are compared by value, so the requested ID must be in the
					// same form that SecurityMediaID returns.
					if (sSecMediaID == sSecurityMediaID)
					{
						// On a match the resource manager moves into the instance, and the local
						// is cleared so the finally block leaves the context open. The card stays
						// connected in m_aCard until Release.
						m_aCardResourceManager = aCardResourceManager;
						m_nState = FinSecurityMediaState.Selected;
						aCardResourceManager = null;
						nResult = FinAuthenticateResult.Success;
						break;
					}
					else if (sSecMediaID != null)
					{
						nResult = FinAuthenticateResult.WrongSecurityMedia;

						_ReleaseCard(SCardDisposition.Unpower); // Don't forward to sub-class
					}
				}
			}
			finally
			{
				if (aCardResourceManager != null)
				{
					aCardResourceManager.ReleaseContext();
					aCardResourceManager.Dispose();
					aCardResourceManager = null;
				}
			}

			return nResult;
		}
		

		///	<summary>
		///	Authenticates the user for the selected security medium instance.
		///	</summary>
		///	<param name="sUserName">Specifies the user name to use for subsequent authentications; can be Null.</param>
		///	<param name="sPassphrase">Specifies the passphrase to be used for authentication.</param>
		///	<returns>
		///	Success: authentication successful.
		///	WrongPassphrase: authentication failed due to wrong passphrase.
		///	WrongPassphraseOneTryLeft: wrong passphrase, one more try left.
		///	WrongPassphraseTwoTriesLeft: wrong passphrase, two more tries left.
		///	WrongPassphraseThreeTriesLeft: wrong passphrase, three more tries left.
		///	WrongPassphraseNoTriesLeft: wrong passphrase, security media is now blocked.
		///	NoPassphrase: no passphrase set.
		///	MediaBlocked: security media is blocked.
		///	BadPassphrase: Syntax of passphrase doesn't match requirements.
		///	</returns>

		public FinAuthenticateResult Authenticate(string sUserName, string sPassphrase)
		{
			if (sPassphrase == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// Syntax is checked before the card is involved, so a malformed PIN is never sent to
			// it.
			if (!_CheckPin(sPassphrase))
			{
				return FinAuthenticateResult.BadPassphrase;
			}

			FinAuthenticateResult nResult = OnVerifyPin(sPassphrase);

			// When already Authenticated, the PIN is still verified on the card, but the state
			// stays and OnVerifyPinOK is not called again.
			if (m_nState == FinSecurityMediaState.Selected && nResult == FinAuthenticateResult.Success)
			{
				m_nState = FinSecurityMediaState.Authenticated;

				OnVerifyPinOK();
			}

			return nResult;
		}


		///	<summary>
		///	Authenticates the administrative user for the selected security medium instance.
		///	</summary>
		///	<param name="sUserName">Specifies the administrative user name; can be Null.</param>
		///	<param name="sAdminPassphrase">Specifies the administrative passphrase to be used for authentication.</param>
		///	<remarks>This method is not supported.</remarks>

		public FinAuthenticateResult AuthenticateAdmin(string sUserName, string sAdminPassphrase)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	Authenticates the user for the selected security medium instance using secure PIN entry at the card reader.
		///	</summary>
		///	<param name="aOwner">The owner window of the dialog displayed while the passphrase is entered.</param>
		///	<param name="sHeading">The heading to be displayed in the dialog.</param>
		///	<param name="sPrompt">The text to be displayed in the dialog.</param>
		///	<returns>
		///	Same as Authenticate; AuthenticateSecureNotSupported if secure PIN entry is not available.
		///	</returns>

		public FinAuthenticateResult AuthenticateSecure(Form aOwner, string sUserName, string sHeading, string sPrompt)
		{
			if (sHeading == null || sPrompt == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			FinAuthenticateResult nResult = OnVerifyPinSecure(aOwner, sHeading, sPrompt);

			if (m_nState == FinSecurityMediaState.Selected && nResult == FinAuthenticateResult.Success)
			{
				m_nState = FinSecurityMediaState.Authenticated;

				OnVerifyPinOK();
			}

			return nResult;
		}

		///	<summary>
		///	Assigns a passphrase to the selected security media instance.
		///	</summary>
		///	<param name="sUserName">Specifies the user name to use for subsequent authentications; can be Null.</param>
		///	<param name="sPassphrase">Specifies the passphrase to be assigned and to be used for authentication.</param>
		///	<returns>
		///	Success: authentication successful.
		///	NoSecurityMedia: the operation failed.
		///	BadPassphrase: Syntax of passphrase doesn't match requirements.
		///	</returns>

		public FinAuthenticateResult InitPassphrase(string sUserName, string sPassphrase)
		{
			if (sPassphrase == null)
			{
				throw new ArgumentNullException();
			}

			// Only Selected is accepted, so a PIN cannot be initialized once authenticated.
			if (m_nState != FinSecurityMediaState.Selected)
			{
				throw new InvalidOperationException();
			}

			if (!_CheckPin(sPassphrase))
			{
				return FinAuthenticateResult.BadPassphrase;
			}

			FinAuthenticateResult nResult = FinAuthenticateResult.NoSecurityMedia;

			try
			{
				nResult = OnInitPin(sPassphrase);
			}
			catch
			{
			}

			if (m_nState == FinSecurityMediaState.Selected && nResult == FinAuthenticateResult.Success)
			{
				m_nState = FinSecurityMediaState.Authenticated;

				OnVerifyPinOK();
			}

			return nResult;
		}

		///	<summary>
		///	Changes the passphrase of the selected/authenticated smart card.
		///	</summary>
		///	<param name="sUserName">Specifies the user name to use for subsequent authentications; can be Null.</param>
		///	<param name="sOldPassphrase">Specifies the old passphrase.</param>
		///	<param name="sNewPassphrase">Specifies the new passphrase to be used for authentication.</param>
		///	<returns>
		///	Success: authentication successful.
		///	WrongPassphraseOneTryLeft: wrong passphrase, one more try left.
		///	WrongPassphraseTwoTriesLeft: wrong passphrase, two more tries left.
		///	WrongPassphraseThreeTriesLeft: wrong passphrase, three more tries left.
		///	WrongPassphraseNoTriesLeft: wrong passphrase, security media is now blocked.
		///	BadPassphrase: Syntax of passphrase doesn't match requirements.
		///	</returns>

		public FinAuthenticateResult ChangePassphrase(string sUserName, string sOldPassphrase, string sNewPassphrase)
		{
			if (sOldPassphrase == null || sNewPassphrase == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// Both the old and the new PIN must pass the syntax check before the card is asked.
			if (!_CheckPin(sOldPassphrase) || !_CheckPin(sNewPassphrase))
			{
				return FinAuthenticateResult.BadPassphrase;
			}

			FinAuthenticateResult nResult = FinAuthenticateResult.NoSecurityMedia;

			try
			{
				nResult = OnChangePin(sOldPassphrase, sNewPassphrase);
			}
			catch
			{
			}

			if (m_nState == FinSecurityMediaState.Selected && nResult == FinAuthenticateResult.Success)
			{
				m_nState = FinSecurityMediaState.Authenticated;

				OnVerifyPinOK();
			}

			return nResult;
		}
		

		///	<summary>
		///	Logs off any previously authenticated user of the selected security medium instance.
		///	</summary>

		public void Cancel()
		{
			if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// Dropping the cached keys makes the next ObtainKey read from the card again; the card
			// itself stays connected.
			m_vKeys.Clear();

			m_nState = FinSecurityMediaState.Selected;
		}
		
		///	<summary>
		///	Releases the selected security medium instance, and logs off any user that it was authenticated before.
		///	</summary>

		public void Release()
		{
			if (m_nState == FinSecurityMediaState.Selected || m_nState == FinSecurityMediaState.Authenticated)
			{
				// Eject is used here, unlike the Unpower disposition used during detection.
				// Release can be called in any state and always ends in Null with an empty key
				// cache.
				_ReleaseCard(SCardDisposition.Eject);
			}

			if (m_aCardResourceManager != null)
			{
				m_aCardResourceManager.Dispose();

				m_aCardResourceManager = null;
			}

			m_vKeys.Clear();

			m_nState = FinSecurityMediaState.Null;
		}

		///	<summary>
		///	Creates a new contact instance.
		///	</summary>
		///	<returns>
		///	A valid instance that can be supplied via StoreContact in order to be persisted to the smart card.
		///	</returns>

		public FinContact CreateContact()
		{
			FinContact aContact = new FinContact(this);

			OnInitContact(aContact);

			return aContact;
		}

		///	<summary>
		///	Obtains a contact instance for the specified index.
		///	</summary>
		///	<param name="nContactIndex">0-based index of contact instances; must be below security media instances capacity.</param>
		///	<returns>The contact instance read from the specified index.</returns>

		public FinContact ObtainContact(int nContactIndex)
		{
			if (nContactIndex < 0 || nContactIndex >= OnGetContactCapacity())
			{
				throw new ArgumentOutOfRangeException();
			}

			FinContact aContact = new FinContact(this);

			// The index is stored in the contact before the read, so GetContactIndex works on it
			// even if the read fails.
			_SetContactIndex(aContact, nContactIndex);

			try
			{
				// Read failures are swallowed, so the returned contact may carry only its index.
				OnReadContact(aContact, nContactIndex);
			}
			catch
			{
			}

			return aContact;
		}

		///	<summary>
		///	Stores the specified contact instance at the specified index.
		///	</summary>
		///	<param name="nContactIndex">0-based index of contact instances; must be below security media instances capacity.</param>
		///	<param name="aContact">Specifies the contact instance to be stored.</param>

		public void StoreContact(int nContactIndex, FinContact aContact)
		{
			// The range check runs before the state check, so an out-of-range index throws
			// ArgumentOutOfRangeException even when not authenticated.
			if (nContactIndex < 0 || nContactIndex >= OnGetContactCapacity())
			{
				throw new ArgumentOutOfRangeException();
			}

			if (aContact == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			_SetContactIndex(aContact, nContactIndex);

			OnWriteContact(aContact, nContactIndex);
		}

		///	<summary>
		///	Erases the contact instance stored at the specified index.
		///	</summary>
		///	<param name="nContactIndex">0-based index of contact instances; must be below security media instances capacity.</param>

		public void EraseContact(int nContactIndex)
		{
			if (nContactIndex < 0 || nContactIndex >= OnGetContactCapacity())
			{
				throw new ArgumentOutOfRangeException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			OnEraseContact(nContactIndex);
		}

		///	<summary>
		///	Obtains a key instance associated with the given contact.
		///	</summary>
		///	<param name="aContact">The contact whose key is to be obtained.</param>
		///	<param name="nKeyType">Specifies the type of key to be searched for.</param>
		///	<param name="nKeyNumber">Optionally specifies the key number to be searched for; if 999, any key number suffices.</param>
		///	<param name="nKeyVersion">Optionally specifies the key version to be searched for; if 999, any key version suffices.</param>
		///	<returns>The key returned if some matching key of the contact is found or Null if no matching key information is found.</returns>

		public FinSecureKey ObtainKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
		{
			if (aContact == null)
			{
				throw new ArgumentNullException();
			}

			// 999 is the wildcard for number and version; negative values or values above it
			// throw.
			if (nKeyNumber < 0 || nKeyNumber > 999 || nKeyVersion < 0 || nKeyVersion > 999)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// Keys already read or stored in this session are served from the cache. The card is
			// read only on a miss, and a read failure yields null rather than an exception.
			FinSecureKey aKey = _FindKey(aContact.CountryCode, aContact.BankCode, aContact.UserID, nKeyType, nKeyNumber, nKeyVersion);

			if (aKey == null)
			{
				try
				{
					// Read key from smartcard

					aKey = OnReadKey(aContact, nKeyType, nKeyNumber, nKeyVersion);
				}
				catch
				{
				}

				if (aKey != null)
				{
					m_vKeys.Add(aKey);
				}
			}

			return aKey;
		}

		///	<summary>
		///	Stores the specified key for the specified contact.
		///	</summary>
		///	<param name="aContact">The contact where the key is to be stored at.</param>
		///	<param name="aKey">Specifies the key to be stored; the KeyState must be neither Null nor New; the KeyType must be BankCipheringKey or BankAuthenticationKey.</param>

		public void StoreKey(FinContact aContact, FinSecureKey aKey)
		{
			if (aContact == null || aKey == null)
			{
				throw new ArgumentNullException();
			}

			// Only bank keys can be stored here; GenerateKey accepts only the two user key types.
			if (aKey.KeyType != FinSecureKeyType.BankAuthenticationKey && aKey.KeyType != FinSecureKeyType.BankCipheringKey)
			{
				throw new ArgumentException();
			}

			if (aKey.KeyState == FinSecureKeyState.Null || aKey.KeyState == FinSecureKeyState.New)
			{
				throw new ArgumentException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// This drops the cached key of this type for the contact, whatever its number or
			// version, before the card write. If OnWriteKey throws, the cache holds neither the
			// old key nor the new one.
			_RemoveKey(aContact.CountryCode, aContact.BankCode, aContact.UserID, aKey.KeyType);

			OnWriteKey(aContact, aKey);

			m_vKeys.Add(aKey);
		}

		///	<summary>
		///	Creates a new key.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="nKeyType">Specifies the type of key, valid values are UserCipheringKey and UserAuthenticationKey.</param>
		///	<param name="nKeyLength">Specifies the length of the key; valid values are 32 to 512.</param>
		///	<param name="nKeyNumber">Specifies the key number; valid values are 0 to 998.</param>
		///	<param name="nKeyVersion">Specifies the key version; valid values are 0 to 998.</param>
		///	<returns>The generated key.</returns>

		public FinSecureKey GenerateKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength, int nKeyNumber, int nKeyVersion)
		{
			if (aContact == null)
			{
				throw new ArgumentNullException();
			}

			if (nKeyType != FinSecureKeyType.UserCipheringKey && nKeyType != FinSecureKeyType.UserAuthenticationKey)
			{
				throw new ArgumentException();
			}

			// The key length must be 32 to 512 (RDH6 to RDH10 by value). Number and version stop
			// at 998 because _FindKey treats 999 as any.
			if (nKeyLength < RDH6 || nKeyLength > RDH10 || nKeyNumber < 0 || nKeyNumber > 998 || nKeyVersion < 0 || nKeyVersion > 998)
			{
				throw new ArgumentOutOfRangeException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// The cached key of this type is dropped before generating. A null from OnGenerateKey
			// is returned as is and nothing is cached.
			_RemoveKey(aContact.CountryCode, aContact.BankCode, aContact.UserID, nKeyType);

			FinSecureKey aKey = OnGenerateKey(aContact, nKeyType, nKeyLength, nKeyNumber, nKeyVersion);

			if (aKey != null)
			{
				m_vKeys.Add(aKey);
			}

			return aKey;
		}

		///	<summary>
		///	Erases the specified key of the specified contact.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="aKey">Specifies the key to be erased; the KeyState must not be Null; the KeyType must be among BankCipheringKey, BankAuthenticationKey.</param>

		public void EraseKey(FinContact aContact, FinSecureKey aKey)
		{
			if (aKey == null)
			{
				throw new ArgumentNullException();
			}

			if (aKey.KeyState == FinSecureKeyState.Null)
			{
				throw new ArgumentException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// This type check comes after the state check, so an unsupported key type on an
			// unauthenticated medium gets InvalidOperationException.
			if (aKey.KeyType != FinSecureKeyType.BankAuthenticationKey && aKey.KeyType != FinSecureKeyType.BankCipheringKey)
			{
				throw new NotSupportedException();
			}

			// The cache entry goes first. KeyState becomes Null only after the card erase returns,
			// so a throwing OnEraseKey leaves the key state unchanged.
			_RemoveKey(aKey);

			OnEraseKey(aContact, aKey);

			aKey.KeyState = FinSecureKeyState.Null;
		}
		
		///	<summary>
		///	Elevates the state of the specified key.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="aKey">Specifies key to be elevated; the KeyState must not be Null.</param>
		///	<param name="nNewKeyState">Specifies the new state of the key; must be higher than or equal to the previous state.</param>

		public void ElevateKey(FinContact aContact, FinSecureKey aKey, FinSecureKeyState nNewKeyState)
		{
			if (aKey == null)
			{
				throw new ArgumentNullException();
			}

			// The new state must be at least Passive and not below the current state. An equal
			// state returns without touching the card.
			if (aKey.KeyState == FinSecureKeyState.Null || nNewKeyState < FinSecureKeyState.Passive)
			{
				throw new ArgumentException();
			}

			if (nNewKeyState < aKey.KeyState || m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			if (aKey.KeyState == nNewKeyState)
			{
				return;
			}

			// The new state is set on the key before the card is updated, so if OnUpdateKeyState
			// throws, the in-memory key keeps the new state.
			aKey.KeyState = nNewKeyState;

			OnUpdateKeyState(aContact, aKey);
		}

		///	<summary>
		///	Resets the specified key.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="aKey">The key to be changed.</param>
		///	<remarks>
		///	For bank keys this means resetting the state to Passive.
		///	For user keys this means resetting the state to New.
		///	</remarks>

		public void ResetKey(FinContact aContact, FinSecureKey aKey)
		{
			if (aKey == null)
			{
				throw new ArgumentNullException();
			}

			if (aKey.KeyState == FinSecureKeyState.Null)
			{
				throw new ArgumentException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			FinSecureKeyState nNewKeyState;

			// Bank keys reset to Passive and all other key types to New. An unchanged state skips
			// the card write.
			if (aKey.KeyType == FinSecureKeyType.BankAuthenticationKey || aKey.KeyType == FinSecureKeyType.BankCipheringKey)
			{
				nNewKeyState = FinSecureKeyState.Passive;
			}
			else
			{
				nNewKeyState = FinSecureKeyState.New;
			}

			if (aKey.KeyState == nNewKeyState)
			{
				return;
			}

			aKey.KeyState = nNewKeyState;

			OnUpdateKeyState(aContact, aKey);
		}

		///	<summary>
		///	Signs a hash value using the specified security medium and key instance.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="aKey">Specifies the key to be used for performing the cryptological operation.</param>
		///	<param name="nOpMode">Specifies the operation mode for signing the hash.</param>
		///	<param name="nHash">Specifies the hash algorithm.</param>
		///	<param name="vbHash">The hash value to be signed.</param>
		///	<returns>A byte array containing the signature.</returns>

		public byte[] SignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			if (aKey == null || vbHash == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			return OnSignHash(aContact, aKey, nOpMode, nHash, vbHash);
		}

		///	<summary>
		///	Verifies a signature using the specified security medium and key instance.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="aKey">Specifies the key to be used for performing the cryptographic operation.</param>
		///	<param name="nOpMode">Specifies the operation mode of the signature.</param>
		///	<param name="nHash">Specifies the hash algorithm.</param>
		///	<param name="vbHash">The hash value that was signed.</param>
		///	<param name="vbSignature">Specifies the signature to be verified.</param>
		///	<returns>True if signature validation was successful, false otherwise.</returns>

		public bool Verify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			if (aKey == null || vbHash == null || vbSignature == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			bool bSignatureVerified = false;

			try
			{
				// Exceptions from verification count as a failed signature, so callers cannot tell
				// a bad signature from a card or key error.
				bSignatureVerified = OnVerify(aContact, aKey, nOpMode, nHash, vbHash, vbSignature);
			}
			catch
			{
			}

			return bSignatureVerified;
		}

		///	<summary>
		///	Encrypts the specified data with the specified key.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="aKey">Specifies the key to be used for performing the cryptographic operation.</param>
		///	<param name="nOpMode">Specifies the FinOperationMode that has to be used.</param>
		///	<param name="vbData">Specifies the plaintext data to be encrypted.</param>
		///	<returns>A byte array containing the encrypted data.</returns>

		public byte[] Encrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
		{
			if (aKey == null || vbData == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			return OnEncrypt(aContact, aKey, nOpMode, vbData);
		}

		///	<summary>
		///	Decrypts the specified data with the specified key.
		///	</summary>
		///	<param name="aContact">The contact record linking the key.</param>
		///	<param name="aKey">Specifies the key to be used for performing the cryptographic operation.</param>
		///	<param name="nOpMode">Specifies the FinOperationMode that has to be used.</param>
		///	<param name="vbCrypt">Specifies the encrypted data to be decrypted.</param>
		///	<returns>A byte array containing the decrypted data.</returns>
		///	<remarks>Input shorter than the key length is padded with leading zeros.</remarks>

		public byte[] Decrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
		{
			if (aKey == null || vbCrypt == null)
			{
				throw new ArgumentNullException();
			}

			if (m_nState != FinSecurityMediaState.Authenticated)
			{
				throw new InvalidOperationException();
			}

			// Some smart cards require the input length
			// to be not smaller than the key length.
			int nCryptLen = vbCrypt.Length;
			int nKeyLen = aKey.KeyLength;

			// Worked example: a 128-byte key with 125-byte input gives a 128-byte buffer with the
			// data copied at offset 3, that is, three leading zero bytes. Input as long as the key
			// or longer is passed on unchanged.
			if (nCryptLen < nKeyLen)
			{
				// Prepend input data with zeros
				byte[] vbInput = new byte[nKeyLen];
				System.Buffer.BlockCopy(vbCrypt, 0, vbInput, nKeyLen - nCryptLen, nCryptLen);
				vbCrypt = vbInput;
			}

			return OnDecrypt(aContact, aKey, nOpMode, vbCrypt);
		}
		

		///	<summary>
		///	Returns the supported security procedure versions for this media type, possibly filtered by the options available for the specified contact.
		///	</summary>
		/// <param name="aContact">Contact record to query for supported options; can be Null, in which case all general options of the security medium are returned.</param> 
		///	<returns>One or multiple of the RDH constants.</returns>

		public int GetSecurityProcVersionSet(FinContact aContact)
		{
			return OnGetSecurityProcVersionSet(aContact);
		}

		#endregion


		#region Abstract methods

		/// <summary>
		/// Returns the maximum number of contact records of the smart card.
		/// </summary>

		protected abstract int OnGetContactCapacity();

		/// <summary>
		/// Returns the capabilities of the smart card.
		/// </summary>

		protected abstract FinSecurityMediaCaps OnGetCapabilities();

		/// <summary>
		/// Returns the supported maximum length of passphrases.
		/// </summary>

		protected abstract int OnGetPassphraseMaxLength();

		/// <summary>
		/// Returns the supported passphrase data type flags.
		/// </summary>

		protected abstract FinSecurityMediaPassphraseFlags OnGetPassphraseFlags();

		/// <summary>
		/// Selects the smart card and returns its identifier, or null if the card is not supported.
		/// </summary>

		protected abstract byte[] OnSelectCard(CardExpress aCard);

		/// <summary>
		/// Called before the smart card is released.
		/// </summary>

		protected abstract void OnReleaseCard();

		/// <summary>
		/// Verifies a passphrase. See IFinSecurityMedia.Authenticate.
		/// </summary>

		protected abstract FinAuthenticateResult OnVerifyPin(string sPin);

		/// <summary>
		/// Reads a contact record. See IFinSecurityMedia.ObtainContact.
		/// </summary>

		protected abstract void OnReadContact(FinContact aContact, int nContactIndex);

		/// <summary>
		/// Reads a key. See IFinSecurityMedia.ObtainKey.
		/// </summary>

		protected abstract FinSecureKey OnReadKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion);

		/// <summary>
		/// Signs a hash value. See IFinSecurityMedia.SignHash.
		/// </summary>

		protected abstract byte[] OnSignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash);

		/// <summary>
		/// Decrypts data. See IFinSecurityMedia.Decrypt.
		/// </summary>

		protected abstract byte[] OnDecrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt);

		#endregion


		#region Protected/Virtual methods

		/// <summary>
		/// Returns the security procedure code supported by this security instance.
		/// </summary>

		protected virtual string OnGetSecurityProcCode()
		{
			return "RDH";
		}

		/// <summary>
		/// Returns the security procedure versions supported by this security instance, possibly filtered by the options of the specified contact.
		/// </summary>

		protected virtual int OnGetSecurityProcVersionSet(FinContact aContact)
		{
			// The default supports version 1 only. SecurityProcVersions passes a null contact, so
			// overrides must accept null.
			return RDH1;
		}

		/// <summary>
		/// Returns the supported minimum length of passphrases.
		/// </summary>

		protected virtual int OnGetPassphraseMinLength()
		{
			return 0;
		}



		/// <summary>
		/// Returns the supported maximum length of secure keys in bytes.
		/// </summary>

		protected virtual int OnGetMaxKeyLength()
		{
			return 96;
		}

		///	<summary>
		///	Secure authentication using PIN entry at the card reader, see IFinSecurityMedia.AuthenticateSecure. Override in subclass.
		///	</summary>

		protected virtual FinAuthenticateResult OnVerifyPinSecure(Form aOwner, string sHeading, string sPrompt)
		{
			return FinAuthenticateResult.AuthenticateSecureNotSupported;
		}


		///	<summary>
		///	Initialize a passphrase. See IFinSecurityMedia.InitPassphrase. Override in subclass.
		///	</summary>

		protected virtual FinAuthenticateResult OnInitPin(string sPin)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	Change a passphrase. See IFinSecurityMedia.ChangePassphrase. Override in subclass.
		///	</summary>

		protected virtual FinAuthenticateResult OnChangePin(string sOldPin, string sNewPin)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	This callback is performed after the user has entered the correct passphrase. Override in subclass.
		///	</summary>

		protected virtual void OnVerifyPinOK()
		{
			// Empty
		}

		/// <summary>
		/// Initializes the contact record to default values after creation.
		/// </summary>
		/// <param name="aContact">The newly created contact record.</param>

		protected virtual void OnInitContact(FinContact aContact)
		{
			// Empty
		}

		///	<summary>
		///	Stores a contact instance. See IFinSecurityMedia.StoreContact. Override in subclass.
		///	</summary>

		protected virtual void OnWriteContact(FinContact aContact, int nContactIndex)
		{
			// Empty
		}

		///	<summary>
		///	Erase a contact record. See IFinSecurityMedia.EraseContact. Override in subclass.
		///	</summary>

		protected virtual void OnEraseContact(int nContactIndex)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	Stores a key. See IFinSecurityMedia.StoreKey. Override in subclass.
		///	</summary>

		protected virtual void OnWriteKey(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	Generates a user key. See IFinSecurityMedia.GenerateKey. Override in subclass.
		///	</summary>

		protected virtual FinSecureKey OnGenerateKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength, int nKeyNumber, int nKeyVersion)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	Erases a key. See IFinSecurityMedia.EraseKey. Override in subclass.
		///	</summary>

		protected virtual void OnEraseKey(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	Persists the changed state of the specified key. See IFinSecurityMedia.ElevateKey and ResetKey. Override in subclass.
		///	</summary>

		protected virtual void OnUpdateKeyState(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		///	<summary>
		///	Verifies a signature. See IFinSecurityMedia.Verify.
		///	Override in subclass if signature verification should be performed by the smart card rather than by the host.
		///	</summary>

		protected virtual bool OnVerify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			// The default verifies on the host through the key object, without card access.
			return aKey.Verify(nOpMode, nHash, vbHash, vbSignature);
		}

		///	<summary>
		///	Encrypts data. See IFinSecurityMedia.Encrypt.
		///	Override in subclass if encryption should be performed by the smart card rather than by the host.
		///	</summary>

		protected virtual byte[] OnEncrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
		{
			return aKey.Encrypt(nOpMode, vbData);
		}


		///	<summary>
		///	Returns the identifier of the card.
		///	</summary>

		protected byte[] CardID
		{
			get
			{
				return m_vbID;
			}
		}

		///	<summary>
		///	Provides access to the smart card.
		///	</summary>

		protected CardExpress Card
		{
			get
			{
				return m_aCard;
			}
		}

		#endregion

		#region Protected methods

		///	<summary>
		///	Returns the contact index from the specified contact instance. Must have been initialized using ObtainContact or StoreContact.
		///	</summary>

		protected int GetContactIndex(FinContact aContact)
		{
			// This entry is set by _SetContactIndex in ObtainContact and StoreContact. A missing
			// entry or an index outside the current capacity throws InvalidOperationException; a
			// non-numeric one throws FormatException from int.Parse.
			string sIndex = aContact["ContactIndex"];

			if (sIndex == null)
			{
				throw new InvalidOperationException();
			}

			int nIndex = int.Parse(sIndex);

			if (nIndex < 0 || nIndex >= ContactCapacity)
			{
				throw new InvalidOperationException();
			}

			return nIndex;
		}

		///	<summary>
		///	Sends a smart card command and checks its response, throwing an exception in case of an error, returns the response data.
		///	</summary>

		protected Galvira.SmartCard.CardResponseAPDU SendCommand(Galvira.SmartCard.CardCommandAPDU aCmdAPDU)
		{
			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.SendCommandEx(aCmdAPDU);

			if (aRespAPDU.IsError)
			{
				// The status word is reported as four hex digits; for example, an SW of 0x6A82
				// gives "6A82".
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure, aRespAPDU.SW.ToString("X4"));
			}

			return aRespAPDU;
		}

		///	<summary>
		///	Verifies the specified pin, does not suppport secure PIN entry.
		///	</summary>

		protected FinAuthenticateResult VerifyPin(Galvira.SmartCard.CardPinControl aPinControl, string sPin)
		{
			CardResponseAPDU aRespAPDU = m_aCard.VerifyPin(aPinControl, sPin);

			return _ProcessVerifyResult(aRespAPDU);
		}

		///	<summary>
		///	Verifies the PIN using secure PIN entry at the card reader.
		///	</summary>

		protected FinAuthenticateResult VerifyPinSecure(Galvira.SmartCard.CardPinControl aPinControl, Form aOwner, string sHeading, string sPrompt)
		{
			// Check for secure PIN entry support

			if (!m_aCard.CanVerifyPinSecure)
			{
				// This returns before any dialog is created when the reader offers no secure PIN
				// entry.
				return FinAuthenticateResult.AuthenticateSecureNotSupported;
			}

			CardDialogsForm aForm = null;
				
			CardResponseAPDU aRespAPDU = null;

			try
			{
				aForm = new CardDialogsForm();
				
				aForm.Text = "Chipkartenleser";
				aForm.EnterPinLabel = "PIN:";
				aForm.OKLabel = "OK";
				aForm.CancelLabel = "Abbrechen";

				// This sets MustConfirm on the caller's object, which keeps the setting after the
				// call.
				aPinControl.MustConfirm = true;

				aRespAPDU = m_aCard.VerifyPin(aOwner, aForm, aPinControl, sHeading, sPrompt);
			}
			finally
			{
				aForm.Dispose();
			}

			// A null response means the dialog produced no APDU, and it is reported as Cancelled.
			if (aRespAPDU == null)
			{
				return FinAuthenticateResult.Cancelled;
			}

			return _ProcessVerifyResult(aRespAPDU);
		}

		///	<summary>
		///	Changes the specified PIN.
		///	</summary>

		protected FinAuthenticateResult ChangePin(Galvira.SmartCard.CardPinControl aPinControl, string sOldPin, string sNewPin)
		{
			CardResponseAPDU aRespAPDU = m_aCard.ChangePin(aPinControl, sOldPin, sNewPin);

			// Unlike _ProcessVerifyResult, only 9000 counts as success here. A 63xx status outside
			// 63C0 to 63C3 throws instead of returning WrongPassphrase.
			switch (aRespAPDU.SW)
			{
				case 0x63C0:

					return FinAuthenticateResult.WrongPassphraseNoTriesLeft;

				case 0x63C1:

					return FinAuthenticateResult.WrongPassphraseOneTryLeft;

				case 0x63C2:

					return FinAuthenticateResult.WrongPassphraseTwoTriesLeft;

				case 0x63C3:

					return FinAuthenticateResult.WrongPassphraseThreeTriesLeft;

				case 0x6985:

					return FinAuthenticateResult.NoPassphrase;

				case 0x6983:

					return FinAuthenticateResult.MediaBlocked;

				case 0x9000:

					return FinAuthenticateResult.Success;
			}

			throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
		}

		protected void SelectFile(int nFileID)
		{
			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.SelectFile(nFileID);

			if (aRespAPDU.IsError)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			}
		}

		protected byte[] ReadBinary(int nOffset, int nLength)
		{
			// nLength must fit in one byte, 0 to 255. Fewer bytes than requested throw; more are
			// accepted.
			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.ReadBinary(nOffset, (byte)nLength);

			if (aRespAPDU.IsError || aRespAPDU.Lr < nLength)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			}

			return aRespAPDU.GetData();
		}

		protected void UpdateBinary(int nOffset, byte[] vbData)
		{
			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.UpdateBinary(nOffset, vbData);

			if (aRespAPDU.IsError)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			}
		}

		protected byte ReadByte(int nOffset)
		{
			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.ReadBinary(nOffset, (byte)1);

			// Exactly one byte must come back.
			if (aRespAPDU.IsError || aRespAPDU.Lr != 1)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			}

			byte[] vbData = aRespAPDU.GetData();

			return vbData[0];
		}

		protected void UpdateByte(int nOffset, byte nByte)
		{
			byte[] vbData = new byte[1];

			vbData[0] = nByte;

			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.UpdateBinary(nOffset, vbData);

			if (aRespAPDU.IsError)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			}
		}

		protected byte[] ReadRecord(int nRecNo, int nLength)
		{
			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.ReadRecord((byte)nRecNo, (byte)nLength);

			// A length of 0 accepts a record of any length; otherwise the record must have exactly
			// nLength bytes. Record number and length are sent as single bytes.
			if (aRespAPDU.IsError || nLength != 0 && aRespAPDU.Lr != nLength)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			}

			return aRespAPDU.GetData();
		}

		protected void UpdateRecord(int nRecNo, byte[] vbData)
		{
			Galvira.SmartCard.CardResponseAPDU aRespAPDU = m_aCard.UpdateRecord((byte)nRecNo, vbData);

			if (aRespAPDU.IsError)
			{
				throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
			}
		}

		protected string ExtractField(byte[] vbData, int nOffset, int nLength)
		{
			string sText = CardEncoding.GetString(vbData, nOffset, nLength);

			// Trailing spaces, NULs and 0xFF bytes count as padding. A field of nothing but
			// padding gives null, not an empty string.
			sText = sText.TrimEnd(new char[] { ' ', '\0', (char)255 });

			if (sText.Length <= 0)
			{
				return null;
			}

			return sText;
		}

		protected void InsertField(byte[] vbData, int nOffset, int nLength, string sValue)
		{
			// The whole field is first set to the fill byte, so a shorter value leaves the rest
			// filled and a null value blanks the field.
			for (int i = 0; i < nLength; ++i)
			{
				vbData[nOffset + i] = RDH6;
			}

			if (sValue != null)
			{
				byte[] vbValue = m_aEncoding.GetBytes(sValue);

				// Longer values are cut to the field length in bytes; for example, a 12-byte value
				// in an 8-byte field keeps its first 8 bytes.
				nLength = Math.Min(nLength, vbValue.Length);

				for (int i = 0; i < nLength; ++i)
				{
					vbData[nOffset + i] = vbValue[i];
				}
			}
		}

		protected int ExtractInteger(byte[] vbData, int nOffset, int nLength)
		{
			string sValue = ExtractField(vbData, nOffset, nLength);

			// Blank and unparsable fields both give 0, so 0 cannot be told apart from an absent
			// value.
			if (sValue == null)
			{
				return 0;
			}

			try
			{
				return int.Parse(sValue);
			}
			catch
			{
				return 0;
			}
		}

		protected void InsertInteger(byte[] vbData, int nOffset, int nLength, int nValue)
		{
			string sValue = nValue.ToString();

			int nValueLen = sValue.Length;

			if (nValueLen > nLength)
			{
				throw new ArgumentException();
			}

			// Worked example: 42 in a 5-byte field becomes "00042". A value with more characters
			// than the field throws ArgumentException.
			if (nValueLen < nLength)
			{
				sValue = new string('0', nLength - nValueLen) + sValue; // Filled with zeros
			}

			for (int i = 0; i < nLength; ++i)
			{
				// Each char is stored as its low byte, which for decimal digits is the ASCII code.
				vbData[nOffset + i] = (byte)sValue[i];
			}
		}

		protected bool IsBlank(byte[] vbData)
		{
			// The result is true when all bytes equal the first one, whatever its value. vbData
			// must hold at least one byte, since vbData[0] is always read.
			bool bBlank = true;

			byte nByte;

			nByte = (byte)vbData[0];
				
			for (int i = 1; i < vbData.Length; ++i)
			{
				if (vbData[i] != nByte)
				{
					bBlank = false;
					break;
				}
			}

			return bBlank;
		}

		/// <summary>
		/// Sets and Gets the cards encoding.
		/// </summary>

		protected Encoding CardEncoding
		{
			get
			{
				return m_aEncoding;
			}
			set
			{
				m_aEncoding = value;
			}
		}

		#endregion


		#region Private Methods
		
		private static SCardResourceManager _GetCardResourceManager()
		{
			// This never throws. Any failure to establish the user-scope context disposes the
			// manager and returns null, which callers treat as no readers or no media.
			SCardResourceManager aCardResourceManager = new SCardResourceManager();

			try
			{
				if (!aCardResourceManager.EstablishContext(SCardContextScope.User))
				{
					aCardResourceManager.Dispose();

					aCardResourceManager = null;
				}
			}
			catch
			{
				aCardResourceManager.Dispose();

				aCardResourceManager = null;
			}

			return aCardResourceManager;
		}

		/// <summary>
		/// On success the card stays connected and is owned by this instance through m_aCard, and
		/// the caller must call _ReleaseCard. On failure the card is unpowered and disposed here.
		/// Exceptions from Connect count as not connected.
		/// </summary>
		private string _SelectCard(SCardResourceManager aCardResourceManager, string sReaderName)
		{
			CardExpress aCard = new CardExpress(aCardResourceManager);

			bool bConnected = false;

			try
			{
				bConnected = aCard.Connect(sReaderName, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0orT1);
			}
			catch
			{
			}

			if (!bConnected)
			{
				aCard.Dispose();

				aCard = null;

				return null;
			}

			string sSecMediaID = _SelectCard(aCard);

			if (sSecMediaID == null)
			{
				aCard.Disconnect(SCardDisposition.Unpower);

				aCard.Dispose();

				aCard = null;
			}

			return sSecMediaID;
		}
		
		private string _SelectCard(CardExpress aCard)
		{
			// Select security medium

			byte[] vbID = null;

			try
			{
				// Any exception from the subclass probe is logged and treated as an unsupported
				// card, so detection goes on with the next type or reader.
				vbID = OnSelectCard(aCard);
			}
			catch (Exception exThr)
			{
				Trace.WriteLine("_SelectCard: Exception " + exThr.Message);
			}

			// The fields are set only on success, so a failed probe leaves an earlier selection
			// untouched.
			if (vbID != null)
			{
				// Success

				m_aCard = aCard;

				m_vbID = vbID;

				return CardHex.FromByteArray(m_vbID);
			}

			return null;
		}

		private void _ReleaseCard(SCardDisposition nDisposition)
		{
			// Release security medium

			try
			{
				// The subclass hook runs before Disconnect so it can still send commands to the
				// card.
				OnReleaseCard();

				m_aCard.Disconnect(nDisposition);

				m_aCard.Dispose();
			}
			catch (Exception exThr)
			{
				Trace.WriteLine("_ReleaseCard: Exception " + exThr.Message);
			}

			// The fields are cleared even when the hook or Disconnect throws, so the instance
			// never keeps a half-released card.
			m_aCard = null;

			m_vbID = null;
		}

		private bool _CheckPin(string sPin)
		{
			if (sPin.Length < OnGetPassphraseMinLength() || sPin.Length > OnGetPassphraseMaxLength())
			{
				return false;
			}

			if ((OnGetPassphraseFlags() & FinSecurityMediaPassphraseFlags.Numeric) != 0)
			{
				if (!SwiftCharset.IsNumeric(sPin))
				{
					return false;
				}
			}

			return true;
		}

		private static FinAuthenticateResult _ProcessVerifyResult(Galvira.SmartCard.CardResponseAPDU aRespAPDU)
		{
			// IsSuccessful is checked first, so any status the card reports as success counts, not
			// only 9000.
			if (aRespAPDU.IsSuccessful)
			{
				return FinAuthenticateResult.Success;
			}

			switch (aRespAPDU.SW)
			{
				case 0x63C0:

					return FinAuthenticateResult.WrongPassphraseNoTriesLeft;

				case 0x63C1:

					return FinAuthenticateResult.WrongPassphraseOneTryLeft;

				case 0x63C2:

					return FinAuthenticateResult.WrongPassphraseTwoTriesLeft;

				case 0x63C3:

					return FinAuthenticateResult.WrongPassphraseThreeTriesLeft;

				case 0x6985:

					return FinAuthenticateResult.NoPassphrase;

				case 0x6983:

					return FinAuthenticateResult.MediaBlocked;

				default:

					// Any other 63xx status is a wrong PIN without a retry count. Everything else
					// becomes a card failure exception.
					if (aRespAPDU.SW1 == 0x63)
					{
						return FinAuthenticateResult.WrongPassphrase;
					}
					break;
			}

			throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure);
		}

		private FinSecureKey _FindKey(string sCountryCode, string sBankCode, string sUserID, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
		{
			foreach (FinSecureKey aKey in m_vKeys)
			{
				// This is the cache lookup, where 999 for number or version matches any value.
				// Bank keys match regardless of UserID, while user keys must match it too. The
				// first match in insertion order is returned.
				if (aKey.KeyType == nKeyType && aKey.CountryCode == sCountryCode && aKey.BankCode == sBankCode)
				{
					if (nKeyNumber == 999 || nKeyNumber == aKey.KeyNumber)
					{
						if (nKeyVersion == 999 || nKeyVersion == aKey.KeyVersion)
						{
							if (nKeyType == FinSecureKeyType.BankAuthenticationKey || nKeyType == FinSecureKeyType.BankCipheringKey || aKey.UserID == sUserID)
							{
								return aKey;
							}
						}
					}
				}
			}

			return null;
		}

		private void _RemoveKey(string sCountryCode, string sBankCode, string sUserID, FinSecureKeyType nKeyType)
		{
			FinSecureKey aKey = _FindKey(sCountryCode, sBankCode, sUserID, nKeyType, 999, 999);

			if (aKey != null)
			{
				m_vKeys.Remove(aKey);
			}
		}

		private void _RemoveKey(FinSecureKey aKey)
		{
			FinSecureKey aExistingKey = _FindKey(aKey.CountryCode, aKey.BankCode, aKey.UserID, aKey.KeyType, aKey.KeyNumber, aKey.KeyVersion);

			if (aExistingKey != null)
			{
				m_vKeys.Remove(aExistingKey);
			}
		}

		private void _SetContactIndex(FinContact aContact, int nContactIndex)
		{
			aContact["ContactIndex"] = nContactIndex.ToString();
		}

		#endregion


		#region Local Data

		/// <summary>
		/// Each RDH version is one bit, RDHn = 1 &lt;&lt; (n - 1), so version sets combine with |
		/// and SecurityProcVersions turns the mask back into version numbers using this layout.
		/// RDH6 and RDH10 also serve as the 32 and 512 bounds of GenerateKey's key length.
		/// </summary>
		internal const int RDH1 = 0x0001;
		internal const int RDH2 = 0x0002;
		internal const int RDH3 = 0x0004;
		internal const int RDH4 = 0x0008;
		internal const int RDH5 = 0x0010;
		internal const int RDH6 = 0x0020;
		internal const int RDH7 = 0x0040;
		internal const int RDH8 = 0x0080;
		internal const int RDH9 = 0x0100;
		internal const int RDH10 = 0x0200;


		// CardExpress that is used to access the smartcard.

		private CardExpress m_aCard;
		
		// SmartCard resource manager.

		private SCardResourceManager m_aCardResourceManager;

		// SecurityMedia identifier.

		private byte[] m_vbID;
		
		// Security media state.

		private FinSecurityMediaState m_nState;

		// Array of FinSecureKey objects.

		private ArrayList m_vKeys;

		// Encoding of text fields on the card.

		private Encoding m_aEncoding;

		#endregion
	}
}
