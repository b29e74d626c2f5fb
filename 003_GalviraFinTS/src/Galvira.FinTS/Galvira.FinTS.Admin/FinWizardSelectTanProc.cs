/*
 * A wizard page where the user picks a TAN procedure, says whether bank messages are signed, and
 * may enter a TAN media name. On entering, the combo box is filled from the wizard's server info
 * and preset from the contact's saved procedure. Changing the selection re-derives two things: the
 * signature checkbox and whether the media fields are shown. Activation hides the checkbox outside
 * expert mode. Leaving with Next writes all three values back to the contact. Pressing Enter moves
 * to the media field or advances the wizard.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Banks;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin 
{
    public class FinWizardSelectTanProc : FinWizardPanel
    {
        public FinWizardSelectTanProc() 
         : base("TAN-Verfahren",
                "Neben den klassischen TAN-Listen werden von vielen Banken auch noch andere TAN-Verfahren unterstützt.")
        {
            // The controls are placed absolutely in one column at x=48 and 404 pixels wide,
            // stacked top to bottom. Their Bounds values must be kept in step when a row is added
            // or moved.
            m_aTanProcLabel = new Label();
            m_aTanProcSubLabel = new Label();
            m_aTanProcComboBox = new ComboBox();
            m_aBankSigCheckBox = new CheckBox();
            m_aTanMediaLabel = new Label();
            m_aTanMediaSubLabel = new Label();
            m_aTanMediaTextBox = new TextBox();
            m_aTanProcLabel.Font = FinUI.HeadingTextFont;
            m_aTanProcLabel.ForeColor = FinUI.HeadingTextColor;
            m_aTanProcLabel.Bounds = new Rectangle(48, 80, 404, 24);
            m_aTanProcLabel.Text = "TAN-Verfahren";
            m_aTanProcSubLabel.Font = FinUI.FormFont;
            m_aTanProcSubLabel.ForeColor = FinUI.BodyTextColor;
            m_aTanProcSubLabel.Bounds = new Rectangle(48, 104, 404, 32);
            m_aTanProcSubLabel.Text = "Wählen Sie das von Ihrer Bank geforderte TAN-Verfahren aus.";
            m_aTanProcComboBox.Font = FinUI.FormFont;
            m_aTanProcComboBox.ForeColor = FinUI.ControlForeColor;
            m_aTanProcComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_aTanProcComboBox.Bounds = new Rectangle(48, 136, 404, 20);
            m_aBankSigCheckBox.Font = FinUI.FormFont;
            m_aBankSigCheckBox.ForeColor = FinUI.ControlForeColor;
            m_aBankSigCheckBox.Text = "Werden Banknachrichten im TAN-Verfahren signiert?";
            m_aBankSigCheckBox.FlatStyle = FlatStyle.System;
            m_aBankSigCheckBox.Bounds = new Rectangle(48, 172, 404, 20);
            m_aTanMediaLabel.Font = FinUI.HeadingTextFont;
            m_aTanMediaLabel.ForeColor = FinUI.HeadingTextColor;
            m_aTanMediaLabel.Bounds = new Rectangle(48, 208, 404, 24);
            m_aTanMediaLabel.Text = "Telefonbezeichnung";
            m_aTanMediaSubLabel.Font = FinUI.FormFont;
            m_aTanMediaSubLabel.ForeColor = FinUI.BodyTextColor;
            m_aTanMediaSubLabel.Bounds = new Rectangle(48, 232, 404, 32);
            m_aTanMediaSubLabel.Text = "Geben Sie hier die von Ihrem Institut genannte Bezeichnung des " +
                                      "TAN-Mediums ein, oder lassen Sie das Eingabefeld leer.";
            m_aTanMediaTextBox.Font = FinUI.FormFont;
            m_aTanMediaTextBox.ForeColor = FinUI.ControlForeColor;
            // Limits the entered media name to 32 characters. The value is trimmed only when it is
            // saved in OnPanelNext.
            m_aTanMediaTextBox.MaxLength = 32;
            m_aTanMediaTextBox.Bounds = new Rectangle(48, 264, 404, 20);
            // Assigning Parent adds each control to this panel's Controls collection. That is what
            // makes them show.
            m_aTanProcLabel.Parent = this;
            m_aTanProcSubLabel.Parent = this;
            m_aTanProcComboBox.Parent = this;
            m_aBankSigCheckBox.Parent = this;
            m_aTanMediaLabel.Parent = this;
            m_aTanMediaSubLabel.Parent = this;
            m_aTanMediaTextBox.Parent = this;
            // Selection changes keep the checkbox and the media fields consistent with the chosen
            // procedure.
            m_aTanProcComboBox.SelectedIndexChanged += TanProcComboBox_SelectedIndexChanged;
            m_aTanProcComboBox.KeyPress += TanProcComboBox_KeyPress;
            m_aTanMediaTextBox.KeyPress += TanMediaTextBox_KeyPress;
        }


        //
        // FinWizardPanel
        //

        internal override void OnPanelEnter(FinWizardForm aWiz)
        {
            // The combo box must be filled before _SelectTanProc runs, because _SelectTanProc
            // searches its Items. _UpdateTanBankSigState then sets Checked from the server flags,
            // so the contact's saved TanBankSignature is not what the checkbox shows on entry.
            _FillTanProcComboBox(aWiz);
            _SelectTanProc(aWiz.Contact.TanProcedure);
            _UpdateTanBankSigState();
            m_aTanMediaTextBox.Text = aWiz.Contact["TanMediaName"];
        }


        internal override void OnPanelActivate(FinWizardForm aWiz)
        {
            m_aTanProcComboBox.Select();
            // The cast requires the hosting wizard to be a FinWizardNewContactForm. Any other
            // FinWizardForm throws InvalidCastException here.
            FinWizardNewContactForm aNewContactWiz = (FinWizardNewContactForm)aWiz;
            m_aBankSigCheckBox.Visible = aNewContactWiz.ExpertMode;
            // Visibility is recomputed on every activation, so the media fields match the current
            // selection even after returning to this page.
            _UpdateTanMediaState();
        }


        internal override bool OnPanelNext(FinWizardForm aWiz)
        {
            // _ReadOutTanProc yields null when nothing is selected. The media name is stored even
            // when its fields are hidden.
            aWiz.Contact.TanProcedure = _ReadOutTanProc();
            aWiz.Contact.TanBankSignature = m_aBankSigCheckBox.Checked;
            aWiz.Contact["TanMediaName"] = m_aTanMediaTextBox.Text.Trim();
            return true;
        }



        private Label m_aTanProcLabel;
        private Label m_aTanProcSubLabel;
        private ComboBox m_aTanProcComboBox;
        private CheckBox m_aBankSigCheckBox;
        private Label m_aTanMediaLabel;
        private Label m_aTanMediaSubLabel;
        private TextBox m_aTanMediaTextBox;


        private void TanProcComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _UpdateTanBankSigState();
            _UpdateTanMediaState();
        }


        /// <summary>
        /// Enter goes to the media field when it is visible, otherwise it advances the wizard.
        /// Handled stops the default key processing.
        /// </summary>
        private void TanProcComboBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') {
                if (m_aTanMediaTextBox.Visible) {
                    m_aTanMediaTextBox.Select();
                }
                else {
                    // Relies on the panel's Parent being the FinWizardForm.
                    FinWizardForm aWiz = (FinWizardForm)this.Parent;
                    aWiz.Next();
                }
                e.Handled = true;
            }
        }


        private void TanMediaTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') {
                FinWizardForm aWiz = (FinWizardForm)this.Parent;
                aWiz.Next();
                e.Handled = true;
            }
        }


        private void _FillTanProcComboBox(FinWizardForm aWiz)
        {
            m_aTanProcComboBox.Items.Clear();
            // When the server has the PIN1 flag, the simple TAN list (security function 999) is
            // put first. It has a null ID and a null name, so its Name falls back to "Einfache
            // TAN-Liste".
            if ((aWiz.ServerInfo.Flags & FinBanksServerFlags.PIN1) != 0)
            {
                FinTanProcInfo aTanProc = new FinTanProcInfo(999, null, null);
                m_aTanProcComboBox.Items.Add(aTanProc);
            }
            // The server's own procedures follow in the order ServerInfo supplies them.
            m_aTanProcComboBox.Items.AddRange(aWiz.ServerInfo.TanProcInfos);
        }


        /// <summary>
        /// Matches with string ==, so a null sTanProcID matches the 999 entry's null ID. When
        /// nothing matches, index 0 is chosen, which is the simple list whenever PIN1 added it.
        /// </summary>
        private void _SelectTanProc(string sTanProcID)
        {
            for (int i = 0; i < m_aTanProcComboBox.Items.Count; i++) {
                FinTanProcInfo aTanProc = (FinTanProcInfo)m_aTanProcComboBox.Items[i];
                if (aTanProc.TechnicalIdentification == sTanProcID) {
                    m_aTanProcComboBox.SelectedIndex = i;
                    return;
                }
            }
            m_aTanProcComboBox.SelectedIndex = 0;
        }


        private string _ReadOutTanProc()
        {
            FinTanProcInfo aTanProc = (FinTanProcInfo)m_aTanProcComboBox.SelectedItem;
            return (aTanProc != null)
                   ? aTanProc.TechnicalIdentification
                   : null;
        }


        /// <summary>
        /// Rules: 999 means disabled and unchecked; any other procedure means enabled and checked
        /// exactly when the server has TanBankSignature; no selection means disabled and unchecked.
        /// </summary>
        private void _UpdateTanBankSigState()
        {
            int nSel = m_aTanProcComboBox.SelectedIndex;
            if (nSel >= 0) {
                FinTanProcInfo aTanProc = (FinTanProcInfo)m_aTanProcComboBox.Items[nSel];
                if (aTanProc.SecurityFunction == 999) {
                    m_aBankSigCheckBox.Enabled = false;
                    m_aBankSigCheckBox.Checked = false;     // entweder oder...
                }
                else {
                    m_aBankSigCheckBox.Enabled = true;
                    m_aBankSigCheckBox.Checked = false;
                    // Reads the wizard through Parent because the event handler path has no wizard
                    // argument.
                    FinWizardForm aWiz = (FinWizardForm)this.Parent;
                    if (aWiz.ServerInfo != null)
                        m_aBankSigCheckBox.Checked = (aWiz.ServerInfo.Flags & FinBanksServerFlags.TanBankSignature) != 0;
                }
            }
            else {
                m_aBankSigCheckBox.Enabled = false;
                m_aBankSigCheckBox.Checked = false;
            }
        }



        /// <summary>
        /// The label, the hint and the text box are shown together, and only while the selected
        /// procedure has TanMediaNameReqd. With no selection all three are hidden.
        /// </summary>
        private void _UpdateTanMediaState()
        {
            bool fVisible = false;
            int nSel = m_aTanProcComboBox.SelectedIndex;
            if (nSel >= 0) {
                FinTanProcInfo aTanProc = (FinTanProcInfo)m_aTanProcComboBox.Items[nSel];
                fVisible = aTanProc.TanMediaNameReqd;
            }
            m_aTanMediaLabel.Visible = fVisible;
            m_aTanMediaSubLabel.Visible = fVisible;
            m_aTanMediaTextBox.Visible = fVisible;
        }


    }           // FinWizardSelectTanProc
}
