/*
 * Hosts a modal, fixed-size wizard in which subclasses create one panel per integer state and pick
 * the state that follows. This base class shows one panel at a time, caches the panels it has
 * built, and keeps a stack of earlier states for the Back button. Loading the form clears
 * everything and enters state 1, while state 0 stands for no panel. Next asks the current panel
 * for consent and then either finishes with OK or moves on, and Back pops the stack.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.FinTS.Banks;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Wizard-style window base class to manage wizard panels.
	/// </summary>
	internal abstract class FinWizardForm : Form
	{
		// References...
		internal FinAdmin Admin;
		internal FinBanksInfo BankInfo;
		internal FinBanksServer ServerInfo;
		internal FinContact Contact;
		internal IFinSecurityMedia SecMedia;

		// State...
		private FinWizardPanel m_aCurrentPanel;
		private int m_nState;
		private Stack m_vStateStack;
		private Hashtable m_vWizardPanels;

		// Controls...
		private Button m_aBackButton;
		private Button m_aNextButton;
		private Button m_aCancelButton;

		//
		// Abstraction interface...
		//

		protected abstract FinWizardPanel OnCreateWizardPanel(int nState);

		/// <summary>
		/// Returns the state that follows nState, or 0 to stay on the current panel; setting
		/// fNeverComeBack drops the whole back history instead of pushing the current state.
		/// </summary>
		protected abstract int OnDetermineNextState(int nState, ref bool fNeverComeBack);

		//
		// Construction and initialization...
		//

		protected FinWizardForm(FinAdmin aAdmin, string sCaption)
		{
			Admin = aAdmin;

			// State...
			m_vStateStack = new Stack();
			m_vWizardPanels = new Hashtable();

			_InitializeComponent(sCaption);
		}

		private void _InitializeComponent(string sCaption)
		{
			m_aBackButton = new Button();
			m_aNextButton = new Button();
			m_aCancelButton = new Button();
			SuspendLayout();

			// Form...
			this.Font = FinUI.FormFont;
			this.ForeColor = FinUI.FormTextColor;
			this.BackColor = FinUI.CommandPanelColor;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			Text = sCaption;
			// Dimensions of a nice Windows Wizard 97 dialog box...
			ClientSize = new Size(468, 368);
			MinimumSize = Size;
			MaximumSize = Size;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = m_aCancelButton;

			// Buttons...
			m_aBackButton.Font = FinUI.FormFont;
			m_aBackButton.ForeColor = FinUI.ControlForeColor;
			m_aBackButton.FlatStyle = FlatStyle.System;
			m_aBackButton.Text = "< Zurück";
			m_aBackButton.Bounds = new Rectangle(176, 328, 80, 24);
			m_aBackButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			m_aNextButton.Font = FinUI.FormFont;
			m_aNextButton.ForeColor = FinUI.ControlForeColor;
			m_aNextButton.FlatStyle = FlatStyle.System;
			m_aNextButton.Text = "Weiter >";
			m_aNextButton.Bounds = new Rectangle(264, 328, 80, 24);
			m_aNextButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			m_aCancelButton.Font = FinUI.FormFont;
			m_aCancelButton.ForeColor = FinUI.ControlForeColor;
			m_aCancelButton.FlatStyle = FlatStyle.System;
			m_aCancelButton.Text = "Abbrechen";
			m_aCancelButton.DialogResult = DialogResult.Cancel;
			m_aCancelButton.Bounds = new Rectangle(368, 328, 80, 24);
			m_aCancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);

			// Hosting...
			m_aBackButton.Parent = this;
			m_aNextButton.Parent = this;
			m_aCancelButton.Parent = this;
			ResumeLayout(false);

			// Event handling...
			m_aBackButton.Click += new EventHandler(BackButton_Click);
			m_aNextButton.Click += new EventHandler(NextButton_Click);
		}

		//
		// Event handling...
		//

		private void BackButton_Click(object sender, EventArgs e)
		{
			Back();
		}

		private void NextButton_Click(object sender, EventArgs e)
		{
			Next();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The reset makes the current state 0, so the switch to state 1 below is not skipped
			// as a switch to the same state.
			_Clear();

			_SwitchToState(1);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// Release security media...
			if (SecMedia != null)
			{
				SecMedia.Release();
				SecMedia = null;
			}

			_Clear();
		}

		//
		// Properties...
		//

		internal int State
		{
			get
			{
				return m_nState;
			}
		}

		internal bool BackEnabled
		{
			get
			{
				return m_aBackButton.Enabled;
			}
			set
			{
				m_aBackButton.Enabled = value;
			}
		}
	
		internal bool NextEnabled
		{
			get
			{
				return m_aNextButton.Enabled;
			}
			set
			{
				m_aNextButton.Enabled = value;
			}
		}

		//
		// Methods...
		//

		internal void ClearBackStack()
		{
			m_vStateStack.Clear();
		}

		/// <summary>
		/// The current state is pushed before switching so that _SwitchToState sees a non-empty
		/// stack and enables Back; with fNeverComeBack the stack is emptied and Back ends up
		/// disabled.
		/// </summary>
		internal void NavigateTo(int nNewState, bool fNeverComeBack)
		{
			if (fNeverComeBack)
			{
				m_vStateStack.Clear();
			}
			else
			{
				m_vStateStack.Push(m_nState);
			}

			_SwitchToState(nNewState);
		}

		internal void Next()
		{
			// A panel returning false keeps the wizard on its current state without asking the
			// subclass for a next one.
			if (!m_aCurrentPanel.OnPanelNext(this))
			{
				// Go nowhere...
				return;
			}
			// Setting DialogResult on a finishing panel closes the modal dialog with OK, and no
			// next state is requested.
			if (m_aCurrentPanel.PanelFinish)
			{
				// Finish now...
				DialogResult = DialogResult.OK;
				return;
			}

			bool fNeverComeBack = false;
			int nNewState = OnDetermineNextState(m_nState, ref fNeverComeBack);
			if (nNewState != 0)
			{
				// Continue with selected state...
				NavigateTo(nNewState, fNeverComeBack);
			}
		}

		internal void Back()
		{
			if (m_vStateStack.Count > 0)
			{
				// Continue with state from stack...
				int nNewState = (int)m_vStateStack.Pop();
				// Back pushes nothing, so from state 3 with history 1, 2 it returns to 2 and
				// leaves only 1 on the stack.
				_SwitchToState(nNewState);
			}
		}

		//
		// Privates...
		//

		private void _Clear()
		{
			m_aCurrentPanel = null;
			m_nState = 0;
			m_vStateStack.Clear();
			m_vWizardPanels.Clear();
		}

		private void _SwitchToState(int nNewState)
		{
			if (nNewState == m_nState)
			{
				return;
			}

			// Deactivate and hide current wizard panel...
			if (m_aCurrentPanel != null)
			{
				m_aCurrentPanel.OnPanelDeactivate(this);
				m_aCurrentPanel.Visible = false;
				m_aCurrentPanel = null;
			}

			// Switch to new wizard panel...
			m_aCurrentPanel = _GetWizardPanel(nNewState);
			m_nState = nNewState;

			// Update navigation buttons...
			m_aBackButton.Enabled = (m_vStateStack.Count > 0);
			// Next is re-enabled on each switch before OnPanelActivate runs, so a panel may
			// disable it again there.
			m_aNextButton.Enabled = true;
			m_aNextButton.Text = (m_aCurrentPanel.PanelFinish ? "Fertig" : "Weiter >");

			// Show and activate new wizard panel...
			m_aCurrentPanel.Visible = true;
			m_aCurrentPanel.OnPanelActivate(this);
		}

		private FinWizardPanel _GetWizardPanel(int nState)
		{
			FinWizardPanel aWizardPanel = (FinWizardPanel)m_vWizardPanels[nState];
			// Panels are built once per state and reused on later visits, so OnPanelEnter runs on
			// the first visit only while OnPanelActivate runs on every visit.
			if (aWizardPanel == null)
			{
				// First time switching to this wizard state, so create it...
				aWizardPanel = OnCreateWizardPanel(nState);
				aWizardPanel.Parent = this;
				aWizardPanel.OnPanelEnter(this);
				m_vWizardPanels.Add(nState, aWizardPanel);
			}

			return aWizardPanel;
		}
	}
}
