/*
 * Drives a security profile change as a forward-only wizard through a welcome page, the choice of
 * a new key file, bank key initialisation, the user key change and a finishing page. Each panel is
 * created on demand from its state value, and the old contact and new profile are handed in
 * through ShowDialog.
 */
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Wizard-style dialog box to change the security profile of a bank contact.
	/// </summary>
	internal class FinWizardProfileChangeForm : FinWizardForm
	{
		// Parameters...
		internal FinContact OldContact;
		internal FinSecurityProfile NewSecurityProfile;
		internal string Passphrase;
		internal string KeyFileName;

		//
		// Construction and initialization...
		//

		internal FinWizardProfileChangeForm(FinAdmin aAdmin)
			: base(aAdmin, "Sicherheitsprofilwechsel...")
		{
		}

		internal DialogResult ShowDialog(FinContact aContact, FinSecurityProfile aNewSecurityProfile)
		{
			// Passphrase and KeyFileName are reset on every show, so values from an earlier run do
			// not carry over into the next one.
			OldContact = aContact;
			NewSecurityProfile = aNewSecurityProfile;
			Passphrase = null;
			KeyFileName = null;

			return base.ShowDialog();
		}

		//
		// Overrides...
		//

		protected override FinWizardPanel OnCreateWizardPanel(int nState)
		{
			FinWizardPanel aPanel = null;

			FinWizardProfileChangeState eState = (FinWizardProfileChangeState)nState;
			switch (eState)
			{
				case FinWizardProfileChangeState.WelcomeProfileChange:
					{
						aPanel = new FinWizardWelcomeProfileChange();
						break;
					}
				case FinWizardProfileChangeState.SelectNewKeyFile:
					{
						aPanel = new FinWizardSelectNewKeyFile();
						break;
					}
				case FinWizardProfileChangeState.InitBankKeys:
					{
						aPanel = new FinWizardInitBankKeys();
						break;
					}
				case FinWizardProfileChangeState.ChangeUserKeys:
					{
						aPanel = new FinWizardChangeUserKeys();
						break;
					}
				case FinWizardProfileChangeState.FinishProfileChange:
					{
						aPanel = new FinWizardFinishProfileChange();
						break;
					}
			}
			// Any state not listed in the switch, such as Null, yields null.
			return aPanel;
		}

		protected override int OnDetermineNextState(int nState, ref bool fNeverComeBack)
		{
			// FinishProfileChange and any unlisted state leave Null as the result.
			FinWizardProfileChangeState eNextState = FinWizardProfileChangeState.Null;

			FinWizardProfileChangeState eState = (FinWizardProfileChangeState)nState;
			switch (eState)
			{
				case FinWizardProfileChangeState.Null:
					eNextState = FinWizardProfileChangeState.WelcomeProfileChange;
					break;
				case FinWizardProfileChangeState.WelcomeProfileChange:
					eNextState = FinWizardProfileChangeState.SelectNewKeyFile;
					break;
				case FinWizardProfileChangeState.SelectNewKeyFile:
					eNextState = FinWizardProfileChangeState.InitBankKeys;
					break;
				case FinWizardProfileChangeState.InitBankKeys:
					eNextState = FinWizardProfileChangeState.ChangeUserKeys;
					break;
				case FinWizardProfileChangeState.ChangeUserKeys:
					eNextState = FinWizardProfileChangeState.FinishProfileChange;
					break;
				case FinWizardProfileChangeState.FinishProfileChange:
					break;
			}

			// No way back to a previous panel...
			fNeverComeBack = true;

			return (int)eNextState;
		}
	}
}
