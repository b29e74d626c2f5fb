using System;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Online;

namespace Galvira.FinTS.Admin
{
    /// <summary>
    /// Lets the user trigger the online execution of the profile change order.
    /// </summary>
    internal class FinWizardChangeUserKeys : FinWizardPanel
    {
        /// <summary>
        /// Command link prompting the user to perform the profile change online.
        /// </summary>
        private PictureBox m_aInitUserKeysPictureBox;
        private LinkLabel m_aInitUserKeysLabel;
        private Label m_aInitUserKeysSubLabel;


        /// <summary>
        /// Constructor.
        /// </summary>
        public FinWizardChangeUserKeys()
            : base("Sicherheitsprofilwechsel", "Die neue Schlüsseldatei wurde vorbereitet. In diesem Schritt werden der Wechsel des Sicherheitsprofils durchgeführt und Ihre bisherigen Kundenschlüssel gesperrt.")
        {
            // Initialize activation controls.
            m_aInitUserKeysPictureBox = new PictureBox();
            m_aInitUserKeysLabel = new LinkLabel();
            m_aInitUserKeysSubLabel = new Label();

            m_aInitUserKeysPictureBox.Cursor = Cursors.Hand;
            m_aInitUserKeysPictureBox.Bounds = new Rectangle(16, 80, 32, 56);
            // Clicking the bullet runs the order too, not only the link text.
            m_aInitUserKeysPictureBox.Click += new EventHandler(InitUserKeys_Click);

            m_aInitUserKeysLabel.Font = FinUI.HeadingTextFont;
            m_aInitUserKeysLabel.ForeColor = FinUI.MainInstructionColor;
            m_aInitUserKeysLabel.LinkColor = FinUI.MainInstructionColor;
            m_aInitUserKeysLabel.VisitedLinkColor = FinUI.MainInstructionColor;
            m_aInitUserKeysLabel.ActiveLinkColor = FinUI.MainInstructionColor;
            m_aInitUserKeysLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            m_aInitUserKeysLabel.Bounds = new Rectangle(45, 80, 404, 24);
            m_aInitUserKeysLabel.Text = "Sicherheitsprofilwechsel jetzt durchführen";
            m_aInitUserKeysLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(InitUserKeysLabel_LinkClicked);

            m_aInitUserKeysSubLabel.Cursor = Cursors.Hand;
            m_aInitUserKeysSubLabel.Font = FinUI.FormFont;
            m_aInitUserKeysSubLabel.ForeColor = FinUI.FormTextColor;
            m_aInitUserKeysSubLabel.FlatStyle = FlatStyle.System;
            m_aInitUserKeysSubLabel.Bounds = new Rectangle(48, 104, 404, 32);
            // The sub-label shares the handler, so a click anywhere on the command link starts the
            // order.
            m_aInitUserKeysSubLabel.Click += new EventHandler(InitUserKeys_Click);

            // Add private controls to parent control.
            m_aInitUserKeysPictureBox.Parent = (Control)this;
            m_aInitUserKeysLabel.Parent = (Control)this;
            m_aInitUserKeysSubLabel.Parent = (Control)this;
        }

        /// <summary>
        /// Is called as the user navigates to this panel.
        /// </summary>
        /// <param name="aWiz">Wizard instance.</param>
        internal override void OnPanelActivate(FinWizardForm aWiz)
        {
            // Refreshes on every visit, so coming back after the order has run shows the check
            // mark and keeps Next enabled.
            _UpdateNextButton();
        }

        /// <summary>
        /// Is called when the user clicks the [Next] button.
        /// </summary>
        /// <param name="aWiz">Wizard instance.</param>
        /// <returns>True if the page is complete. False forces the wizard to stay on the current page.</returns>
        internal override bool OnPanelNext(FinWizardForm aWiz)
        {
            // Uses the same key lookup as _UpdateNextButton; the two must stay in step, or the
            // button state and the page check disagree.
            FinSecureKey aNewCipherKey = aWiz.SecMedia.ObtainKey(aWiz.Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
            FinSecureKey aNewSignKey = aWiz.SecMedia.ObtainKey(aWiz.Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999);

            // Both new keys must exist and be Active. Any other state keeps the wizard on this
            // page, even if Next was enabled.
            if (aNewCipherKey == null || aNewCipherKey.KeyState != FinSecureKeyState.Active 
             || aNewSignKey == null || aNewSignKey.KeyState != FinSecureKeyState.Active)
            {
                return false;
            }
            return true;
        }

        #region Control Handler
        /// <summary>
        /// Lets the user perform the profile change online.
        /// </summary>
        /// <param name="sender">The <see cref="LinkLabel"/> instance.</param>
        /// <param name="e">Event information.</param>
        private void InitUserKeysLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Share the click-event handling with the bullet.
            InitUserKeys_Click(sender, e);
        }

        /// <summary>
        /// Lets the user perform the profile change online.
        /// </summary>
        /// <param name="sender">The <see cref="PictureBox"/> or <see cref="Label"/> instance.</param>
        /// <param name="e">Event information.</param>
        private void InitUserKeys_Click(object sender, EventArgs e)
        {
            // Retrieve the wizard from the parent container.
            FinWizardProfileChangeForm aWiz = (FinWizardProfileChangeForm)this.Parent;

            // Execute the order.
            FinScriptProfileChange.Execute(aWiz, aWiz.OldContact, aWiz.Contact);

            // Refreshes after the order: if both keys left the New state, the bullet becomes a
            // check and Next is enabled. Otherwise the link stays clickable for another try.
            _UpdateNextButton();
        }
        #endregion

        #region Helper
        /// <summary>
        /// Updates the [Next] button depending on the new activation state.
        /// </summary>
        private void _UpdateNextButton()
        {
            // Retrieve the wizard from the parent container.
            FinWizardForm aWiz = (FinWizardForm)this.Parent;
            // Parent is null until the panel is placed in the wizard, and there is nothing to
            // update then. A parent of another type throws on the cast.
            if (aWiz == null)
            {
                return;
            }

            FinSecureKey aNewCipherKey = aWiz.SecMedia.ObtainKey(aWiz.Contact, FinSecureKeyType.UserCipheringKey, 999, 999);
            FinSecureKey aNewSignKey = aWiz.SecMedia.ObtainKey(aWiz.Contact, FinSecureKeyType.UserAuthenticationKey, 999, 999);

            // Only a missing key or one still New counts as pending here. OnPanelNext is stricter
            // and accepts only Active.
            if (aNewCipherKey == null || aNewCipherKey.KeyState == FinSecureKeyState.New 
             || aNewSignKey == null || aNewSignKey.KeyState == FinSecureKeyState.New)
            {
                m_aInitUserKeysPictureBox.Image = FinUI.CommandLinkBullet;
                m_aInitUserKeysPictureBox.Enabled = true;
                m_aInitUserKeysLabel.Enabled = true;
                m_aInitUserKeysSubLabel.Enabled = true;
                m_aInitUserKeysSubLabel.Text = "Klicken Sie hier um den Sicherheitsprofilwechsel jetzt online durchzuführen.";
                // Next stays disabled until the order has run, so the user cannot skip the profile
                // change.
                aWiz.NextEnabled = false;
            }
            else
            {
                m_aInitUserKeysPictureBox.Image = FinUI.CommandLinkCheck;
                // Disabled controls raise no clicks, so the order cannot be started a second time
                // from this panel.
                m_aInitUserKeysPictureBox.Enabled = false;
                m_aInitUserKeysLabel.Enabled = false;
                m_aInitUserKeysSubLabel.Enabled = false;
                m_aInitUserKeysSubLabel.Text = "Der Sicherheitsprofilwechsel wurde erfolgreich durchgeführt. Klicken Sie jetzt auf [Weiter].";
                aWiz.NextEnabled = true;
            }
        }
        #endregion
    }
}
