/*
 * Shows a dialog listing the PC/SC smart-card readers installed on this PC. The controls are built
 * in _InitializeComponent. When the form loads, _FillReaderList opens a user-scoped resource
 * manager context through _GetCardResourceManager, asks it for reader names, releases the context
 * and fills the list box, or shows an error box if no context can be opened or no reader is found.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Online;
using Galvira.SmartCard;
using Galvira.SmartCard.PcSc;

namespace Galvira.FinTS.Admin
{
	public class FinSCardForm : Form
	{
		private Label m_aHeadingLabel;
		private Label m_aBodyLabel;
		private ListBox m_aReadersListBox;
		private Panel m_aCommandPanel;
		private Button m_aOKButton;

		public FinSCardForm()
			: this(null, "HBCI Chipkartenleser")
		{
		}
		
		public FinSCardForm(Icon aIcon, string sCaption)
		{
			this._InitializeComponent();
			
			this.Icon = aIcon;
			this.Text = sCaption;
		}

		/// <summary>
		/// OK is both accept and cancel button, so Enter and Escape both close the dialog with
		/// DialogResult.OK; the minimum size is the initial size, so the form can only grow.
		/// </summary>
		private void _InitializeComponent()
		{
			m_aHeadingLabel = new Label();
			m_aBodyLabel = new Label();
			m_aReadersListBox = new ListBox();
			m_aCommandPanel = new Panel();
			m_aOKButton = new Button();
			
            m_aCommandPanel.SuspendLayout();
            
			this.SuspendLayout();

			this.Font = FinUI.FormFont;
			this.BackColor = FinUI.FormFillColor;
			this.ForeColor = FinUI.FormTextColor;

			this.ClientSize = new Size(536, 368);
			this.MinimumSize = this.Size;
			this.AcceptButton = m_aOKButton;
			this.CancelButton = m_aOKButton;

			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.MainInstructionColor;
			m_aHeadingLabel.FlatStyle = FlatStyle.System;
			m_aHeadingLabel.Text = "Chipkartenleser";
			m_aHeadingLabel.Bounds = new Rectangle(16, 16, 504, 24);
			m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			m_aBodyLabel.Font = FinUI.FormFont;
			m_aBodyLabel.ForeColor = FinUI.BodyTextColor;
			m_aBodyLabel.FlatStyle = FlatStyle.System;
			m_aBodyLabel.Text = "Die folgenden PC/SC kompatiblen Chipkartenleser sind installiert. Ist ihr Chipkartenleser in dieser Liste nicht enthalten, dann müssen Sie ggf. noch den PC/SC Treiber des Herstellers installieren.";
			m_aBodyLabel.Bounds = new Rectangle(16, 48, 504, 48);
			m_aBodyLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			m_aReadersListBox.Font = FinUI.FormFont;
			m_aReadersListBox.ForeColor = FinUI.ControlForeColor;
			m_aReadersListBox.Bounds = new Rectangle(16, 112, 504, 184);
			m_aReadersListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			m_aCommandPanel.BackColor = FinUI.CommandPanelColor;
			m_aCommandPanel.Bounds = new Rectangle(0, 312, 536, 56);
			m_aCommandPanel.Dock = DockStyle.Bottom;

			m_aOKButton.Font = FinUI.FormFont;
			m_aOKButton.ForeColor = FinUI.ControlForeColor;
			m_aOKButton.FlatStyle = FlatStyle.System;
			m_aOKButton.DialogResult = DialogResult.OK;
			m_aOKButton.Text = "OK";
			m_aOKButton.Bounds = new Rectangle(432, 16, 88, 24);
			m_aOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			
			m_aHeadingLabel.Parent = this;
			m_aBodyLabel.Parent = this;
			m_aReadersListBox.Parent = this;

			m_aCommandPanel.Parent = this;
			m_aOKButton.Parent = m_aCommandPanel;

			m_aCommandPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_FillReaderList();
		}

		private int _FillReaderList()
		{
			m_aReadersListBox.Items.Clear();
			
			SCardResourceManager aResMgr = _GetCardResourceManager();
			if (aResMgr == null)
			{
				MessageBox.Show("Das PC/SC Chipkartensubsystem auf diesem PC funktioniert nicht oder der PC/SC Dienst wurde nicht gestartet!\r\n\r\nInstallieren Sie den Chipkartenleser mit der Treibersoftware des Herstellers. Stellen Sie sicher, dass ihr Chipkartenleser den PC/SC-Standard unterstützt und installieren Sie gegebenenfalls dafür zusätzlich erforderliche Treiber des Herstellers.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return 0;
			}

			ArrayList vReaders = new ArrayList();
			int nReaders = 0;
			
			try
			{
				// An exception from ListReaders is ignored, leaving nReaders at 0 so the no-reader
				// message appears.
				nReaders = aResMgr.ListReaders(vReaders);
			}
			catch 
			{
			}
			
			// The context is released and disposed before any message box, whatever the listing
			// returned.
			aResMgr.ReleaseContext();
			aResMgr.Dispose();
			aResMgr = null;

			if (nReaders == 0)
			{
				MessageBox.Show("Auf diesem PC ist kein PC/SC kompatibler Chipkartenleser installiert!\r\n\r\nInstallieren Sie den Chipkartenleser mit der Treibersoftware des Herstellers. Stellen Sie sicher, dass ihr Chipkartenleser den PC/SC-Standard unterstützt und installieren Sie gegebenenfalls dafür zusätzlich erforderliche Treiber des Herstellers.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				foreach (string sName in vReaders)
				{
					m_aReadersListBox.Items.Add(sName);
				}
			}

			return nReaders;
		}

		private SCardResourceManager _GetCardResourceManager()
		{
			SCardResourceManager aResMgr = new SCardResourceManager();
			try
			{
				// Returns null, after disposing, when the context cannot be established or
				// establishing it throws; a non-null manager belongs to the caller, who must
				// release it.
				if (!aResMgr.EstablishContext(SCardContextScope.User))
				{
					aResMgr.Dispose();
					aResMgr = null;
				}
			}
			catch
			{
				aResMgr.Dispose();
				aResMgr = null;
			}

			return aResMgr;
		}
	}
}
