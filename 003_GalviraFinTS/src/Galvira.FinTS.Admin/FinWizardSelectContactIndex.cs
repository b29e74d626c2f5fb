/*
 * Shows the slots of the wizard's security medium in a details list and lets the user pick one for
 * a new bank contact. On activation the list is refilled from the medium, each slot number is
 * stored in the contact's "ContactIndex" property and each contact in its item's Tag, and the slot
 * the wizard held before is reselected. On Next the chosen contact and slot go back to the wizard.
 * Slots whose "Unavailable" property is true are greyed and block both Next and erasing, and the
 * erase menu is offered only for some media.
 */
using System;

using System.Xml;


using System.Windows.Forms;
using System.Drawing;
using Galvira.FinTS.Online;

using Galvira.SmartCard;


namespace Galvira.FinTS.Admin
{
    /// <summary>
    /// Wizard panel for selecting the storage slot of a new bank contact.
    /// </summary>
    public class FinWizardSelectContactIndex : FinWizardPanel
    {
        private Label m_aContactIndexLabel;
        private ListView m_aContactIndexListView;
        private ContextMenu m_aContextMenu;
        private MenuItem m_aEraseContactMenuItem;

        public FinWizardSelectContactIndex()
            : base ( "Speicherplatz auswählen", "Auf dem Sicherheitsmedium"
                + " können mehrere Bankkontakte gespeichert werden. Wählen"
                + " Sie jetzt einen Speicherplatz für den neuen Bankkontakt." )
        {
            m_aContactIndexLabel = new Label();
            m_aContactIndexListView = new ListView();

            m_aContextMenu = new ContextMenu();
            m_aEraseContactMenuItem = new MenuItem();
            m_aEraseContactMenuItem.Text = "Speicherplatz löschen";
            m_aContextMenu.MenuItems.Add ( m_aEraseContactMenuItem );

            m_aContactIndexLabel.Font = FinUI.HeadingTextFont;
            m_aContactIndexLabel.ForeColor = FinUI.HeadingTextColor;
            m_aContactIndexLabel.Bounds = new Rectangle ( 48, 80, 404, 24 );
            m_aContactIndexLabel.Text = "Verfügbare Speicherplätze";

            m_aContactIndexListView.Font = FinUI.FormFont;
            m_aContactIndexListView.ForeColor = FinUI.ControlForeColor;
            m_aContactIndexListView.FullRowSelect = true;
            m_aContactIndexListView.HideSelection = false;
            m_aContactIndexListView.View = View.Details;
            m_aContactIndexListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            m_aContactIndexListView.MultiSelect = false;
            m_aContactIndexListView.Bounds = new Rectangle ( 48, 104, 404, 112 );
            m_aContactIndexListView.Columns.Add ( "#", 24, HorizontalAlignment.Left );
            m_aContactIndexListView.Columns.Add ( "Benutzer", 160, HorizontalAlignment.Left );
            m_aContactIndexListView.Columns.Add ( "BLZ", 60, HorizontalAlignment.Left );
            // A width of -2 makes Windows Forms size this last column to fill the rest of the
            // list.
            m_aContactIndexListView.Columns.Add ( "Internetadresse", -2, HorizontalAlignment.Left );

            m_aContactIndexLabel.Parent = this;
            m_aContactIndexListView.Parent = this;

            // The menu is only built here; OnPanelActivate decides whether the list view gets it.
            m_aContextMenu.Popup += new EventHandler ( ContextMenu_Popup );
            m_aEraseContactMenuItem.Click += new EventHandler ( EraseContactMenuItem_Click );
            m_aContactIndexListView.SelectedIndexChanged += new EventHandler ( ContactIndexListView_SelectedIndexChanged );
            m_aContactIndexListView.ItemActivate += new EventHandler ( ContactIndexListView_ItemActivate );
        }


        internal override void OnPanelActivate ( FinWizardForm aWiz )
        {
            FinWizardNewContactForm aNewContactWiz = (FinWizardNewContactForm) aWiz;     // force cast exception if NOT FinWizardNewContactForm!
            FinSecurityMediaType nMediaType = aWiz.SecMedia.SecurityMediaType;
            FinSecurityMediaCaps nMediaCaps = aWiz.SecMedia.Capabilities;

            // Activate contacxt Context menu
            if ( nMediaType == FinSecurityMediaType.SmartCard
                || nMediaType == FinSecurityMediaType.Certgate )
            {
                // Erasing is offered only for RDH on a smart card or Certgate medium that can
                // store contacts; every other medium gets no context menu.
                if ( aWiz.SecMedia.SecurityProcCode == "RDH" && ( nMediaCaps & FinSecurityMediaCaps.CanStoreContact ) != 0 )
                    m_aContactIndexListView.ContextMenu = m_aContextMenu;
                else
                    m_aContactIndexListView.ContextMenu = null;
            }
            else
            {
                m_aContactIndexListView.ContextMenu = null;
            }

            // Must run before _Select, which picks an item by position and ignores positions the
            // list does not yet have.
            _FillListView ( aWiz );
            
            // The previous slot is read before the wizard's slot and contact are cleared, so the
            // old choice is only preselected and must be confirmed again through Next.
            int nContactIndex = aNewContactWiz.ContactIndex;
            aWiz.Contact = null;

            aNewContactWiz.ContactIndex = 0;
            aNewContactWiz.ContactChanged = false;

            _Select ( nContactIndex );
            _UpdateNextButton();

            m_aContactIndexListView.Select();
        }


        /// <summary>
        /// Returns false, keeping this panel, when no item is selected.
        /// </summary>
        internal override bool OnPanelNext ( FinWizardForm aWiz )
        {
            FinWizardNewContactForm aNewContactWiz = (FinWizardNewContactForm) aWiz;     // force cast exception if NOT FinWizardNewContactForm!
            
            FinContact aContact = _GetSelectedContact();
            if ( aContact == null ) return false;

            if ( aContact.SecurityMediaType == FinSecurityMediaType.SmartCard )
            {
                aContact.EnableSecurePinEntry = aNewContactWiz.EnableSecurePinEntry;
            }

            // Slot numbers are zero-based even though the list shows them from 1, e.g. the item
            // labelled "3" stores slot 2.
            aNewContactWiz.ContactIndex = _ContactIndex ( aContact );
            aWiz.Contact = aContact;
            aNewContactWiz.ContactChanged = false;

            return true;
        }


        private void ContextMenu_Popup ( object sender, EventArgs e )
        {
            FinContact aContact = _GetSelectedContact();
            m_aEraseContactMenuItem.Enabled = aContact != null && ! _Unavailable ( aContact );
        }


        private void EraseContactMenuItem_Click ( object sender, EventArgs e )
        {
            FinWizardForm aWiz = (FinWizardForm) Parent;
            if ( aWiz == null ) return;

            FinContact aContact = _GetSelectedContact();
            if ( aContact == null || _Unavailable ( aContact ) ) return;

            int nContactIndex = _ContactIndex ( aContact );

            DialogResult aDR = MessageBox.Show ( "Alle Kontaktdaten und Schlüssel des gewählten"
                + " Speicherplatzes werden jetzt unwiderruflich gelöscht.", Parent.Text,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning );

            if ( aDR != DialogResult.OK ) return;

            FinSecurityMediaCaps nMediaCaps = aWiz.SecMedia.Capabilities;

            // If the medium cannot store contacts, the confirmed erase does nothing.
            if ( ( nMediaCaps & FinSecurityMediaCaps.CanStoreContact ) != 0 )
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    aWiz.SecMedia.EraseContact ( nContactIndex );
                    // Refilling and reselecting the same slot keeps the erased slot, now shown as
                    // empty, selected; the wait cursor is reset in finally even if erasing throws.
                    _FillListView ( aWiz );
                    _Select ( nContactIndex );
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }            
        }


        private void ContactIndexListView_SelectedIndexChanged ( object sender, EventArgs e )
        {
            _UpdateNextButton();
        }


        private void ContactIndexListView_ItemActivate ( object sender, EventArgs e )
        {
            // Windows Forms raises ItemActivate on a double-click or Enter, so this moves the
            // wizard on just like its Next button.
            FinWizardForm aWiz = (FinWizardForm) Parent;
            aWiz.Next();
        }


        private void _FillListView ( FinWizardForm aWiz )
        {
            // Slots are read in order from 0 and reading stops at the first slot for which the
            // medium returns null, so the list may hold fewer items than the capacity. Because it
            // never skips a slot, each item's position equals its slot number, which _Select
            // relies on.
            int nMax = aWiz.SecMedia.ContactCapacity;

            m_aContactIndexListView.SuspendLayout();
            m_aContactIndexListView.Items.Clear();

            for ( int i = 0; i < nMax; i++ )
            {
                FinContact aContact = aWiz.SecMedia.ObtainContact ( i );
                if ( aContact == null ) break;

                aContact [ "ContactIndex" ] = i.ToString();

                ListViewItem aItem = new ListViewItem ( String.Format("{0}", i+1 ) );

                // A slot counts as empty only when user ID, bank code and address are all null;
                // empty slots stay selectable.
                if ( aContact.UserID == null && aContact.BankCode == null && aContact.CommAddress == null )
                {
                    aItem.SubItems.Add ( "--- leer ---" );
                    aItem.SubItems.Add ( "---" );
                    aItem.SubItems.Add ( "---" );
                }
                else
                {
                    aItem.SubItems.Add ( aContact.UserID );
                    aItem.SubItems.Add ( aContact.BankCode );
                    aItem.SubItems.Add ( aContact.CommAddress );

                    if ( _Unavailable ( aContact ) ) aItem.ForeColor = SystemColors.GrayText;
                }

                aItem.Tag = aContact;
                m_aContactIndexListView.Items.Add ( aItem );
            }
            
            m_aContactIndexListView.ResumeLayout();
        }


        private void _UpdateNextButton()
        {
            FinWizardForm aWiz = (FinWizardForm) Parent;
            if ( aWiz == null ) return;

            FinContact aContact = _GetSelectedContact();
            // Next is enabled only for a single selected slot that is not marked unavailable, and
            // is disabled while nothing is selected.
            aWiz.NextEnabled = aContact != null && ! _Unavailable ( aContact );
        }


        private FinContact _GetSelectedContact()
        {
            ListView.SelectedListViewItemCollection aSelectedItems = m_aContactIndexListView.SelectedItems;
            // MultiSelect is off, so the count is 0 or 1; 0 gives null.
            if ( aSelectedItems.Count != 1 ) return null;

            FinContact aContact = (FinContact) aSelectedItems[0].Tag;
            return aContact;
        }


        private static bool _Unavailable ( FinContact aContact )
        {
            string sUnavailable = aContact [ "Unavailable" ];
            // A missing or empty value means the slot is available; otherwise XmlConvert accepts
            // "true", "false", "1" or "0" and throws FormatException for anything else.
            if ( sUnavailable == null || sUnavailable == "" ) return false;
            return XmlConvert.ToBoolean ( sUnavailable );
        }


        private static int _ContactIndex ( FinContact aContact )
        {
            string sContactIndex = aContact [ "ContactIndex" ];
            // A missing or empty value falls back to slot 0.
            if ( sContactIndex == null || sContactIndex == "" ) return 0;
            return int.Parse ( sContactIndex );
        }


        private void _Select ( int nContactIndex )
        {
            // Out-of-range indexes, such as a saved slot beyond the refilled list, leave the
            // selection unchanged.
            if ( nContactIndex >= 0 && nContactIndex < m_aContactIndexListView.Items.Count )
            {
                m_aContactIndexListView.Items [ nContactIndex ].Selected = true;
            }
        }
    }
}
