/*
 * Lets the user choose the protocol version and security profile for a contact being set up in
 * FinWizardNewContactForm. On activation it fills two drop-down lists from the contact's stored
 * values or, where a value is not set, from the wizard's suggestions, and remembers the contact's
 * starting values. Changing the version re-suggests a profile unless the contact already has one.
 * On Next the chosen values are written back to the contact; if either differs from the starting
 * values, the contact's bank keys are deleted and the wizard is marked as having changed the
 * contact.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Wizard panel for selecting FinTS/HBCI version and security profile.
	/// </summary>
	public class FinWizardSelectVersion : FinWizardPanel
	{
	#region Private fields
		private Label m_aVersionLabel;
		private Label m_aVersionSubLabel;
		private ComboBox m_aVersionComboBox;

		private Label m_aProfileLabel;
		private Label m_aProfileSubLabel;
		private ComboBox m_aProfileComboBox;

		/// <summary>
		/// Starting values from the contact, compared in OnPanelNext to decide whether the bank
		/// keys must be deleted.
		/// </summary>
		private int m_nInitialFinTSVersion;
		private int m_nInitialSecProcVersion;
	#endregion

	#region Public constructors
		public FinWizardSelectVersion()
			: base("HBCI/FinTS-Version und Sicherheitsprofil",
				   "Wählen Sie die gewünschte HBCI/FinTS-Version und (wenn erforderlich) " +
				   "das HBCI Sicherheitsprofil. Übernehmen Sie im Zweifelsfall die Voreinstellung!")
		{
			m_aVersionLabel = new Label();
			m_aVersionSubLabel = new Label();
			m_aVersionComboBox = new ComboBox();
			m_aProfileLabel = new Label();
			m_aProfileSubLabel = new Label();
			m_aProfileComboBox = new ComboBox();

			m_aVersionLabel.Font = FinUI.HeadingTextFont;
			m_aVersionLabel.ForeColor = FinUI.FormTextColor;
			m_aVersionLabel.Bounds = new Rectangle(48, 80, 404, 24);
			m_aVersionLabel.Text = "HBCI/FinTS-Version des Banksystems";

			m_aVersionSubLabel.Font = FinUI.FormFont;
			m_aVersionSubLabel.ForeColor = FinUI.FormTextColor;
			m_aVersionSubLabel.Bounds = new Rectangle(48, 104, 404, 32);
			m_aVersionSubLabel.Text = "Wählen Sie die HBCI- oder FinTS-Version "+
									  "des Banksystems Ihres Kreditinstituts.";

			m_aVersionComboBox.Font = FinUI.FormFont;
			m_aVersionComboBox.ForeColor = FinUI.FormTextColor;
			m_aVersionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aVersionComboBox.Bounds = new Rectangle(48, 136, 404, 20);
			m_aVersionComboBox.Items.AddRange(new string[] {"HBCI 2.0.1", "HBCI 2.1", "HBCI 2.2",
															"FinTS 3.0"}
			);

			m_aProfileLabel.Font = FinUI.HeadingTextFont;
			m_aProfileLabel.ForeColor = FinUI.FormTextColor;
			m_aProfileLabel.Bounds = new Rectangle(48, 168, 404, 24);
			m_aProfileLabel.Text = "HBCI Sicherheitsprofil";

			m_aProfileSubLabel.Font = FinUI.FormFont;
			m_aProfileSubLabel.ForeColor = FinUI.FormTextColor;
			m_aProfileSubLabel.Bounds = new Rectangle(48, 192, 404, 32);
			m_aProfileSubLabel.Text = "Wählen Sie (falls erforderlich) "+
									  "das gewünschte HBCI Sicherheitsprofil.";

			m_aProfileComboBox.Font = FinUI.FormFont;
			m_aProfileComboBox.ForeColor = FinUI.FormTextColor;
			m_aProfileComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			m_aProfileComboBox.Bounds = new Rectangle(48, 224, 404, 20);
			
			m_aVersionLabel.Parent = this;
			m_aVersionSubLabel.Parent = this;
			m_aVersionComboBox.Parent = this;
			m_aProfileLabel.Parent = this;
			m_aProfileSubLabel.Parent = this;
			m_aProfileComboBox.Parent = this;

			m_aVersionComboBox.SelectedIndexChanged += new EventHandler(VersionComboBox_SelectedIndexChanged);
		}
	#endregion

	#region Protected methods
		internal override void OnPanelActivate(FinWizardForm aWiz)
		{
			// The cast throws InvalidCastException if this page is hosted by any other wizard form
			// type.
			FinWizardNewContactForm aWiz2 = (FinWizardNewContactForm)aWiz;

			// Read even when the contact has no version set, so a suggested value that differs
			// from whatever FinTSVersion then returns counts as a change on Next.
			m_nInitialFinTSVersion = aWiz.Contact.FinTSVersion;
			m_nInitialSecProcVersion = aWiz.Contact.SecurityProcVersion;

			int nFinTSVersion;
			if (aWiz.Contact.HaveFinTSVersion)
			{
				nFinTSVersion = aWiz.Contact.FinTSVersion;
			}
			else
			{
				nFinTSVersion = aWiz2.SuggestFinTSVersion();
			}
			_FillInVersion(nFinTSVersion);

			int nSecProcVersion;
			if (aWiz.Contact.HaveSecurityProcVersion)
			{
				nSecProcVersion = aWiz.Contact.SecurityProcVersion;
			}
			else
			{
				nSecProcVersion = aWiz2.SuggestSecProcVersion(nFinTSVersion);
			}
			// The profile suggestion depends on the chosen version, so the version list is filled
			// first.
			_FillInSecProc(aWiz.Contact.SecurityProcCode, nSecProcVersion);

			m_aVersionComboBox.Select();
			aWiz.NextEnabled = true;
		}

		internal override bool OnPanelNext(FinWizardForm aWiz)
		{
			FinWizardNewContactForm aWiz2 = (FinWizardNewContactForm)aWiz;

			// Both values are written every time, so passing this page sets them on the contact
			// even if the user touched nothing.
			int nFinTSVersion = _ReadOutVersion();
			aWiz.Contact.FinTSVersion = nFinTSVersion;
			int nSecProcVersion = _ReadOutSecProc();
			aWiz.Contact.SecurityProcVersion = nSecProcVersion;

			// changed version or secproc?
			if (m_nInitialFinTSVersion != nFinTSVersion ||
				m_nInitialSecProcVersion != nSecProcVersion)
			{
				//
				// was (possibly) changed, delete our old bank keys
				//
				aWiz.Contact.DeleteBankKeys();
				aWiz2.ContactChanged = true;
			}

			return true;
		}
	#endregion

	#region Private event handlers
		private void VersionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Assumes the page's Parent is the new-contact wizard; this handler can also run
			// during OnPanelActivate when _FillInVersion changes the selection, before the profile
			// is filled there explicitly.
			FinWizardNewContactForm aWiz = (FinWizardNewContactForm)this.Parent;

			// A profile already stored on the contact is kept across version changes; only an
			// unset one is re-suggested.
			if (!aWiz.Contact.HaveSecurityProcVersion)
			{
				int nSecProcVersion = aWiz.SuggestSecProcVersion(_ReadOutVersion());
				_FillInSecProc(aWiz.Contact.SecurityProcCode, nSecProcVersion);
			}
		}

	#endregion

	#region Private methods
		private void _FillInVersion(int nVersion)
		{
			// Version numbers other than the four listed fall back to index 2, so 250 selects
			// "HBCI 2.2".
			int nIndex = 2;

			switch (nVersion)
			{
				case 201:
				    nIndex = 0;
				    break;

				case 210: 
				    nIndex = 1;
				    break;

				case 220:
				    nIndex = 2;
				    break;

				case 300:
				    nIndex = 3;
				    break;
			}

			m_aVersionComboBox.SelectedIndex = nIndex;
		}

		private int _ReadOutVersion()
		{
			// Inverse of _FillInVersion; with no selection (index -1) the default 220 is returned.
			int nVersion = 220;

			switch (m_aVersionComboBox.SelectedIndex)
			{
				case 0:
					nVersion = 201;
					break;

				case 1:
					nVersion = 210;
					break;

				case 2:
					nVersion = 220;
					break;

				case 3:
					nVersion = 300;
					break;
			}

			return nVersion;
		}

		private void _FillInSecProc(string sSecProcCode, int nSecProcVersion)
		{
			m_aProfileComboBox.Items.Clear();

			switch (sSecProcCode)
			{
				case "DDV":
					m_aProfileComboBox.Items.Add("DDV-1");
					m_aProfileComboBox.Enabled = true;
					break;

				case "RDH":
					for (int nProf = 1; nProf <= 10; nProf++)
					{
						m_aProfileComboBox.Items.Add("RDH-"+nProf.ToString());
					}
					m_aProfileComboBox.Enabled = true;
					break;

				default:
					// Any other procedure code leaves the list empty and disabled.
					m_aProfileComboBox.Text = "Nicht zutreffend";
					m_aProfileComboBox.Enabled = false;
					break;
			}

			// Profile version n maps to index n-1: RDH with version 10 selects "RDH-10" at index
			// 9, while DDV with version 2 exceeds the single item and clears the selection.
			if (nSecProcVersion <= m_aProfileComboBox.Items.Count)
			{
				m_aProfileComboBox.SelectedIndex = nSecProcVersion - 1;
			}
			else
			{
				m_aProfileComboBox.SelectedIndex = -1;
			}
		}

		private int _ReadOutSecProc()
		{
			// With no selection this returns 0, so an empty or disabled list stores profile
			// version 0 on the contact.
			return m_aProfileComboBox.SelectedIndex + 1;
		}
		#endregion
	}
}
