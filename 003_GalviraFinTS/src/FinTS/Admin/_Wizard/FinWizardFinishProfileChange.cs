using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
    /// <summary>
    /// Lets the user finish the wizard when the security profile change is complete.
    /// </summary>
    internal class FinWizardFinishProfileChange : FinWizardPanel
    {
        /// <summary>
        /// Displays the name of the newly created contact.
        /// </summary>
        private Label m_aContactNameLabel;
        /// <summary>
        /// Read-only box that shows the contact's name.
        /// </summary>
        private TextBox m_aContactNameTextBox;

        /// <summary>
        /// The final line saying that work is done.
        /// </summary>
        private Label m_aGoodByeLabel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FinWizardFinishProfileChange()
            : base("Neues Sicherheitsprofil ist aktiv", "Der Wechsel des Sicherheitsprofils ist abgeschlossen. Ihre alten Kundenschlüssel wurden gesperrt und werden nicht mehr benötigt.")
        {
            // Inintialize controls.
            m_aContactNameLabel = new Label();
            // The text is filled in OnPanelEnter rather than here, because the wizard and its
            // contact are first passed in there.
            m_aContactNameTextBox = new TextBox();
            m_aGoodByeLabel = new Label();

            m_aContactNameLabel.Font = FinUI.HeadingTextFont;
            m_aContactNameLabel.ForeColor = FinUI.HeadingTextColor;
            m_aContactNameLabel.Bounds = new Rectangle(48, 80, 404, 24);
            m_aContactNameLabel.Text = "Name des Bankkontakts";

            m_aContactNameTextBox.Font = FinUI.FormFont;
            m_aContactNameTextBox.ForeColor = FinUI.ControlForeColor;
            // Read-only, so the user can select and copy the name but cannot edit it; changing it
            // here would have no effect on the contact.
            m_aContactNameTextBox.ReadOnly = true;
            m_aContactNameTextBox.Bounds = new Rectangle(48, 112, 404, 20);

            m_aGoodByeLabel.Font = FinUI.FormBoldFont;
            m_aGoodByeLabel.ForeColor = FinUI.BodyTextColor;
            m_aGoodByeLabel.Bounds = new Rectangle(48, 164, 404, 32);
            // On this last page the user only confirms; there is nothing left to enter.
            m_aGoodByeLabel.Text = "Klicken Sie auf Fertig um diesen Wizard zu beenden.";

            // Add controls to parent.
            m_aContactNameLabel.Parent = (Control)this;
            m_aContactNameTextBox.Parent = (Control)this;
            m_aGoodByeLabel.Parent = (Control)this;

            // This is the final page.
            PanelFinish = true;
        }

        /// <summary>
        /// Called when the Wizard panel is displayed for the first time.
        /// </summary>
        /// <param name="aWiz">The wizard instance.</param>
        internal override void OnPanelEnter(FinWizardForm aWiz)
        {
            // Update contact name text box contents.
            m_aContactNameTextBox.Text = aWiz.Contact.ContactName;
        }
    }
}
