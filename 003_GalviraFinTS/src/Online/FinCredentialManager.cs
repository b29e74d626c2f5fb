using System;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Asks the user for the credentials of one contact through an <see cref="IFinCredentialForm"/>
	/// and keeps the PIN for the duration of an online session.
	/// </summary>
	public class FinCredentialManager
	{
		/// <summary>
		/// Creates a credential manager for a contact.
		/// </summary>
		public FinCredentialManager(IFinCredentialForm aCredentialForm, FinContact aContact)
		{
			if (aCredentialForm == null || aContact == null)
				throw new ArgumentNullException();
			m_aCredentialForm = aCredentialForm;
			m_aContact = aContact;
		}

		/// <summary>
		/// Authenticates the contact's security medium with a passphrase entered by the user
		/// (or with the card reader's PIN pad, where the contact enables it).
		/// </summary>
		public FinAuthenticateResult AuthenticateContact(Form aOwner)
		{
			string sHeading = "Anmeldung";
			string sMediaName = m_aContact.SecurityMediaType == FinSecurityMediaType.SmartCard ? "Chipkarten-PIN" :
				m_aContact.SecurityMediaType == FinSecurityMediaType.Certgate ? "PIN" : "Passwort";
			if (m_aContact.EnableSecurePinEntry)
			{
				FinAuthenticateResult nRes = m_aCredentialForm.AuthenticateSecure(aOwner, m_aContact, sHeading,
					"Bitte geben Sie die " + sMediaName + " am Chipkartenleser ein.");
				if (nRes != FinAuthenticateResult.AuthenticateSecureNotSupported)
					return nRes;
			}

			FinCredential aCredential = new FinCredential();
			aCredential.Heading = sHeading;
			aCredential.Prompt = "Bitte geben Sie " + (sMediaName == "Passwort" ? "das " : "die ") + sMediaName + " für den Bankkontakt \"" + m_aContact.ContactName + "\" ein.";
			aCredential.SecretLabel = sMediaName + ":";
			aCredential.SecretMinLength = m_aContact.PassphraseMinLength;
			aCredential.SecretMaxLength = m_aContact.PassphraseMaxLength;
			aCredential.Options = FinCredentialFlags.Secret;
			if (GetCredential(aOwner, aCredential) != DialogResult.OK)
				return FinAuthenticateResult.Cancelled;

			string sPassphrase = aCredential.SecretValue;
			aCredential.SecretValue = null;
			return m_aContact.Authenticate(sPassphrase);
		}

		/// <summary>
		/// Returns the PIN of the contact: the stored one of this session, else the one the user enters.
		/// Null if the user cancelled.
		/// </summary>
		public string GetPin(Form aOwner)
		{
			if (m_sPin != null)
				return m_sPin;

			FinCredential aCredential = new FinCredential();
			aCredential.Heading = "PIN-Eingabe";
			aCredential.Prompt = "Bitte geben Sie die PIN für den Bankkontakt \"" + m_aContact.ContactName + "\" ein.";
			aCredential.SecretLabel = "PIN:";
			aCredential.SecretMinLength = m_aContact.PassphraseMinLength;
			aCredential.SecretMaxLength = m_aContact.PassphraseMaxLength;
			aCredential.Options = FinCredentialFlags.Secret;
			if (GetCredential(aOwner, aCredential) != DialogResult.OK)
				return null;

			m_sPin = aCredential.SecretValue;
			m_fPinApproved = false;
			return m_sPin;
		}

		/// <summary>
		/// Asks the user for a TAN, showing the bank's challenge (and the optical challenge
		/// in a <see cref="FinTanBeamerForm"/> where the bank sent one). Null if the user cancelled.
		/// </summary>
		public string GetTan(Form aOwner, FinTanProcessParameters aTanProcParams, FinChallengeInfo aChallengeInfo)
		{
			FinCredential aCredential = new FinCredential();
			aCredential.Heading = aTanProcParams != null ? aTanProcParams.Name : "TAN-Eingabe";
			if (aChallengeInfo != null && aChallengeInfo.Challenge != null)
				aCredential.Prompt = (aTanProcParams != null ? aTanProcParams.ChallengeLabel + ": " : "") + aChallengeInfo.Challenge;
			else
				aCredential.Prompt = "Bitte geben Sie eine TAN ein.";
			aCredential.SecretLabel = "TAN:";
			aCredential.SecretMinLength = 1;
			aCredential.SecretMaxLength = aTanProcParams != null ? aTanProcParams.MaxTanLength : m_aContact.BPD.MaxLenTan;
			aCredential.Options = FinCredentialFlags.Secret;

			FinTanBeamerForm aBeamerForm = null;
			if (aChallengeInfo != null && aChallengeInfo.ChallengeHHDUC != null)
				aBeamerForm = _ShowTanBeamer(aOwner, aChallengeInfo.ChallengeHHDUC);

			DialogResult nResult = GetCredential(aOwner, aCredential);
			if (aBeamerForm != null)
				_Invoke(aOwner, new MethodInvoker(aBeamerForm.Dispose));
			return nResult == DialogResult.OK ? aCredential.SecretValue : null;
		}

		/// <summary>
		/// Asks the user for a credential through the credential form.
		/// </summary>
		public DialogResult GetCredential(Form aOwner, FinCredential aCredential)
		{
			return m_aCredentialForm.GetCredential(aOwner, m_aContact, aCredential);
		}

		/// <summary>
		/// Shows a message through the credential form.
		/// </summary>
		public DialogResult ShowMessageBox(Form aOwner, MessageBoxIcon nIcon, string sMessage)
		{
			return m_aCredentialForm.ShowMessageBox(aOwner, nIcon, sMessage);
		}

		/// <summary>
		/// The bank accepted the stored PIN: keep it for this session.
		/// </summary>
		public void ApproveStoredPin()
		{
			m_fPinApproved = m_sPin != null;
		}

		/// <summary>
		/// The bank rejected the stored PIN: forget it.
		/// </summary>
		public void ClearStoredPin()
		{
			m_sPin = null;
			m_fPinApproved = false;
		}

		/// <summary>
		/// The dialog failed for another reason: forget the PIN unless the bank already accepted it.
		/// </summary>
		public void DisputeStoredPin()
		{
			if (!m_fPinApproved)
				m_sPin = null;
		}

		private FinTanBeamerForm _ShowTanBeamer(Form aOwner, string sChallengeHHDUC)
		{
			FinTanBeamerForm aBeamerForm = null;
			_Invoke(aOwner, delegate
			{
				aBeamerForm = new FinTanBeamerForm();
				aBeamerForm.ChallengeHHDUC = FinChallengeHHDUC.FromString(sChallengeHHDUC);
				aBeamerForm.Show(aOwner);
			});
			return aBeamerForm;
		}

		private static void _Invoke(Form aOwner, MethodInvoker aMethod)
		{
			if (aOwner != null && aOwner.InvokeRequired)
				aOwner.Invoke(aMethod);
			else
				aMethod();
		}

		private IFinCredentialForm m_aCredentialForm;
		private FinContact m_aContact;
		private string m_sPin;
		private bool m_fPinApproved;
	}
}
