using System;
using System.Windows.Forms;

namespace Galvira.FinTS
{
	/// <summary>
	/// The "security medium" of <see cref="FinSecurityMediaType.Void"/>: a medium
	/// without keys. Messages of its contact carry no key signature and no PIN
	/// (anonymous messages, TAN in clear text); all key operations are unsupported.
	/// </summary>
	public class FinSecurityMediaVoid : IFinSecurityMedia
	{
		/// <summary>
		/// Creates the void medium of a contact.
		/// </summary>
		public FinSecurityMediaVoid(FinContact aContact)
		{
			// m_aContact is dereferenced by SecurityProcCode and SecurityProcVersions, so a null
			// contact is rejected here rather than failing later in those getters.
			if (aContact == null)
				throw new ArgumentNullException();

			m_aContact = aContact;
		}

		/// <summary>Always <see cref="FinSecurityMediaType.Void"/>.</summary>
		public FinSecurityMediaType SecurityMediaType
		{
			get { return FinSecurityMediaType.Void; }
		}

		/// <summary>The security procedure code of the contact.</summary>
		public string SecurityProcCode
		{
			get { return m_aContact.SecurityProcCode; }
		}

		/// <summary>The security procedure version of the contact.</summary>
		public int[] SecurityProcVersions
		{
			// The contact has exactly one procedure version, so the list always has a single
			// entry. A new array is built on each call.
			get { return new int[] { m_aContact.SecurityProcVersion }; }
		}

		/// <summary>Null until selected, then Selected or Authenticated.</summary>
		public FinSecurityMediaState State
		{
			get { return m_nState; }
		}

		/// <summary>The identifier given to <see cref="Select"/>.</summary>
		public string SecurityMediaID
		{
			get { return m_sSecurityMediaID; }
		}

		/// <summary>The void medium stores no contacts.</summary>
		public int ContactCapacity
		{
			get { return 0; }
		}

		/// <summary>The void medium can do nothing.</summary>
		public FinSecurityMediaCaps Capabilities
		{
			get { return FinSecurityMediaCaps.None; }
		}

		/// <summary>Any passphrase is accepted.</summary>
		public int PassphraseMinLength
		{
			get { return 0; }
		}

		/// <summary>Any passphrase is accepted.</summary>
		public int PassphraseMaxLength
		{
			get { return Int32.MaxValue; }
		}

		/// <summary>No passphrase options.</summary>
		public FinSecurityMediaPassphraseFlags PassphraseFlags
		{
			get { return (FinSecurityMediaPassphraseFlags) 0; }
		}

		/// <summary>The void medium holds no keys.</summary>
		public int MaxKeyLength
		{
			get { return 0; }
		}

		/// <summary>Detects the single void medium.</summary>
		public string[] Detect()
		{
			// Always exactly one medium. Select does not compare its argument with this ID and
			// accepts any non-null string.
			return new string[] { VoidMediaID };
		}

		/// <summary>Not supported.</summary>
		public void Create(string sSecurityMediaID, string sUserName, string sPassphrase)
		{
			throw new NotSupportedException();
		}

		/// <summary>Selects the medium.</summary>
		public FinAuthenticateResult Select(string sSecurityMediaID)
		{
			if (sSecurityMediaID == null)
				throw new ArgumentNullException();

			m_sSecurityMediaID = sSecurityMediaID;
			// No state check here, so a second Select moves an Authenticated medium back to
			// Selected.
			m_nState = FinSecurityMediaState.Selected;
			return FinAuthenticateResult.Success;
		}

		/// <summary>Authenticates the selected medium; there is no passphrase to check.</summary>
		public FinAuthenticateResult Authenticate(string sUserName, string sPassphrase)
		{
			// Select must come first. Authenticated is also accepted so that repeated calls
			// succeed. User name and passphrase are ignored.
			if (m_nState != FinSecurityMediaState.Selected && m_nState != FinSecurityMediaState.Authenticated)
				throw new InvalidOperationException();

			m_nState = FinSecurityMediaState.Authenticated;
			return FinAuthenticateResult.Success;
		}

		/// <summary>Not supported.</summary>
		public FinAuthenticateResult AuthenticateAdmin(string sUserName, string sAdminPassphrase)
		{
			throw new NotSupportedException();
		}

		/// <summary>No secure PIN entry.</summary>
		public FinAuthenticateResult AuthenticateSecure(Form aOwner, string sUserName, string sHeading, string sPrompt)
		{
			// This returns a result code instead of throwing NotSupportedException like the other
			// unsupported operations, so callers must check the result.
			return FinAuthenticateResult.AuthenticateSecureNotSupported;
		}

		/// <summary>Not supported.</summary>
		public FinAuthenticateResult InitPassphrase(string sUserName, string sPassphrase)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public FinAuthenticateResult ChangePassphrase(string sUserName, string sOldPassphrase, string sNewPassphrase)
		{
			throw new NotSupportedException();
		}

		/// <summary>Nothing to cancel.</summary>
		public void Cancel()
		{
		}

		/// <summary>Releases the medium.</summary>
		public void Release()
		{
			// This restores the initial state. Authenticate throws again until the next Select.
			m_nState = FinSecurityMediaState.Null;
			m_sSecurityMediaID = null;
		}

		/// <summary>Not supported.</summary>
		public FinContact CreateContact()
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public FinContact ObtainContact(int nContactIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public void StoreContact(int nContactIndex, FinContact aContact)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public void EraseContact(int nContactIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>The void medium holds no keys: always null.</summary>
		public FinSecureKey ObtainKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
		{
			// Returns null instead of throwing, so a key lookup simply finds no key.
			return null;
		}

		/// <summary>Not supported.</summary>
		public void StoreKey(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public FinSecureKey GenerateKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyLength, int nKeyNumber, int nKeyVersion)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public void EraseKey(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public void ElevateKey(FinContact aContact, FinSecureKey aKey, FinSecureKeyState nNewKeyState)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public void ResetKey(FinContact aContact, FinSecureKey aKey)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public byte[] SignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public bool Verify(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash, byte[] vbSignature)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public byte[] Encrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbData)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported.</summary>
		public byte[] Decrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
		{
			throw new NotSupportedException();
		}

		/// <summary>The bit of the contact's security procedure version.</summary>
		public int GetSecurityProcVersionSet(FinContact aContact)
		{
			// Version v maps to bit v-1; for example, version 3 gives 1 << 2 = 4. C# masks the
			// shift count to five bits, so version 0 gives 1 << 31 (Int32.MinValue) and version 33
			// gives 1 again. This reads the contact passed in, not the medium's own contact.
			return 1 << (aContact.SecurityProcVersion - 1);
		}

		private const string VoidMediaID = "Void";

		private FinContact m_aContact;
		private FinSecurityMediaState m_nState;
		private string m_sSecurityMediaID;
	}
}
