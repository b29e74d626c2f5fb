/*
 * Shows the bank contacts held by a FinAdmin's contact folder in a list, and starts admin actions
 * on them from a context menu and from two clickable command areas on a bottom panel. Each control
 * event goes to a small handler that calls one of the underscore action methods. Those methods
 * check m_aSelectedContact and its type flags, hand the work to FinAdmin, and then usually rebuild
 * the list through _UpdateListView. That rebuild restores the selection and refreshes
 * m_aSelectedContact through _UpdateSelectedContact. m_aSelectedContact is the shared state every
 * action reads, and ContextMenu_Popup recomputes which menu items are enabled from it each time
 * the menu opens. The constructor must store the admin before building the controls, and must run
 * the import before the first list load.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using Galvira.FinTS.Online;
using Galvira.FinTS.Banks;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// Summary description for FinAdminMainForm.
	/// </summary>
	///
	public class FinAdminMainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Used by both the export and the import file dialog: two display/pattern pairs separated
		/// by pipes, XML contact files first, then all files.
		/// </summary>
		private const string CONTACTFILEFILTER	=
					"XML Bankkontakt (*.xml)|*.xml|Alle Dateien (*.*)|*.*";

							// Admin object:

		private FinAdmin			m_aAdmin;

					
		/// <summary>
		/// Attached to the contacts list view; which items are enabled is recomputed from the
		/// current selection in ContextMenu_Popup.
		/// </summary>
		private System.Windows.Forms.ContextMenu m_aContextMenu;
		private System.Windows.Forms.MenuItem m_aEditContactMenuItem;
		private System.Windows.Forms.MenuItem m_aDeleteContactMenuItem;
		private System.Windows.Forms.MenuItem m_aExportContactMenuItem;
		private System.Windows.Forms.MenuItem m_aImportContactMenuItem;
		private System.Windows.Forms.MenuItem m_aSyncContactMenuItem;
		private System.Windows.Forms.MenuItem m_aCreateContactIniLetterMenuItem;
		private System.Windows.Forms.MenuItem m_aRequestBankKeysMenuItem;
		private System.Windows.Forms.MenuItem m_aSubmitUserKeysMenuItem;
		private System.Windows.Forms.MenuItem m_aKeyChangeMenuItem;
		private System.Windows.Forms.MenuItem m_aProfileChangeMenuItem;
		private System.Windows.Forms.MenuItem m_aChangePinMenuItem;
		private System.Windows.Forms.MenuItem m_aTanListEnableMenuItem;
		private System.Windows.Forms.MenuItem m_aRevokePinBlockMenuItem;
        private System.Windows.Forms.MenuItem m_aReadersMenuItem;
		/// <summary>
		/// Holds 15 bitmaps in groups of three per media kind (success, warning, critical overlay);
		/// _UpdateListView picks images by index into this order.
		/// </summary>
		private System.Windows.Forms.ImageList m_aImageList;
		private System.Windows.Forms.Label m_aHeadingLabel;
		private System.Windows.Forms.ListView m_aContactsListView;
		private System.Windows.Forms.Panel m_aCommandPanel;
		private System.Windows.Forms.PictureBox m_aNewContactPictureBox;
		private System.Windows.Forms.Label m_aNewContactLabel;
		private System.Windows.Forms.Label m_aNewContactBodyText;
		/// <summary>
		/// The three sync command controls are enabled only while exactly one contact is selected,
		/// as set in _UpdateSelectedContact.
		/// </summary>
		private System.Windows.Forms.PictureBox m_aSyncPictureBox;
		private System.Windows.Forms.Label m_aSyncLabel;
		private System.Windows.Forms.Label m_aSyncBodyText;

		/// <summary>
		/// Contact behind the single selected list row, or null; assigned only in
		/// _UpdateSelectedContact and read by every action method.
		/// </summary>
		private FinContact			m_aSelectedContact;
		
		/// <summary>
		/// Represent the main dialog for administering HBCI/FinTS bank contacts.
		/// </summary>
		/// <param name="aAdmin">
		/// The FinAdmin object that is used for storing the HBCI/FinTS bank contacts
		/// and data files.
		/// </param>
		///
		public FinAdminMainForm(FinAdmin aAdmin)
		{
			// Rejects a null admin before anything reads it.
			if (aAdmin == null)
			    throw new ArgumentNullException();

			m_aAdmin = aAdmin;
			// _InitializeComponent reads m_aAdmin.DefaultCaption for the window text, so the admin
			// must be stored first.
			_InitializeComponent();

            // If contact folder is empty, import the existing DDBAC contacts.
            //
            if (m_aAdmin.ContactCount == 0)
            {
 				// Runs only when the folder has no contacts; the list is loaded at the end of the
 				// constructor, so imported contacts appear in the first view.
 				FinAdminImporter aImporter = new FinAdminImporter( m_aAdmin.ContactFolder );
                aImporter.ImportDDBACContacts();
            }

			// Initialize help provider if needed:
			//
			if (m_aAdmin.HelpProvider == null)
			{
				// The help provider is stored on the admin, so a second form built on the same
				// FinAdmin skips this block and keeps the existing one.
				HelpProvider aHelpProvider = new HelpProvider();
				aHelpProvider.HelpNamespace = "FinAdmin.chm";
                aHelpProvider.SetShowHelp(this, true);
    			aHelpProvider.SetHelpKeyword(this, "FinAdminMainForm");
				m_aAdmin.HelpProvider = aHelpProvider;
			}

				// Load the contact list:
				//
			_UpdateListView(null);
		}


		/// <summary>
		/// Represent the main dialog for administering HBCI/FinTS bank contacts.
		/// </summary>
		/// <remarks>
		/// This constructor is a convenience version of the real constructor. It
		/// instantiates a FinAdmin object internally using the supplied parameters.
		/// </remarks>
		/// <param name="aContactFolder">
		/// The HBCI/FinTS bank contact folder to operate on.
		/// </param>
		/// <param name="aBanksFile">
		/// The FinBanksFile object to use for searching bank by BLZ and bank server
		/// addresses.
		/// </param>
		/// <param name="aIcon">
		/// The icon to display on the main form and any secondary dialogs.
		/// </param>
		/// <param name="sCaption">
		/// The base caption text for the main form and any secondary window.
		/// </param>
		///
		public FinAdminMainForm(IFinContactFolder aContactFolder, FinBanksFile aBanksFile, Icon aIcon, String sCaption) : this( new FinAdmin(aContactFolder, aBanksFile) )
		{
			// The chained constructor has already run, so these replace the icon and caption set
			// in _InitializeComponent.
			Icon = aIcon;
			Text = sCaption;
		}


		/// <summary>
		/// Retrieve the FinAdmin object used for administering HBCI/FinTS bank
		/// contacts.
		/// </summary>
		/// <value>
		/// The original FinAdmin object passed to the constructor.
		/// </value>
		///
		public FinAdmin Admin
		{
			get { return m_aAdmin; }
		}


		/// <summary>
		/// Designer-generated user interface initialization.
		/// </summary>
		///
		private void _InitializeComponent()
		{
							// Context menu sub components:
							//
			m_aContextMenu = new ContextMenu();
			m_aEditContactMenuItem = new MenuItem();
			m_aDeleteContactMenuItem = new MenuItem();
			m_aExportContactMenuItem = new MenuItem();
			m_aImportContactMenuItem = new MenuItem();
			m_aSyncContactMenuItem = new MenuItem();
			m_aCreateContactIniLetterMenuItem = new MenuItem();
			m_aRequestBankKeysMenuItem = new MenuItem();
			m_aSubmitUserKeysMenuItem = new MenuItem();
			m_aKeyChangeMenuItem = new MenuItem();
			m_aProfileChangeMenuItem = new MenuItem();
			m_aChangePinMenuItem = new MenuItem();
			m_aTanListEnableMenuItem = new MenuItem();
			m_aRevokePinBlockMenuItem = new MenuItem();
            m_aReadersMenuItem = new MenuItem();
			m_aImageList = new ImageList();
			m_aHeadingLabel = new Label();
			m_aContactsListView = new ListView();
			m_aCommandPanel = new Panel();
			m_aNewContactPictureBox = new PictureBox();
			m_aNewContactLabel = new Label();
			m_aNewContactBodyText = new Label();
			m_aSyncPictureBox = new PictureBox();
			m_aSyncLabel = new Label();
			m_aSyncBodyText = new Label();
			m_aCommandPanel.SuspendLayout();
			this.SuspendLayout();

							// Main context menu:
							//
			m_aEditContactMenuItem.Text = "Bearbeiten";
			m_aDeleteContactMenuItem.Text = "Löschen";
			m_aExportContactMenuItem.Text = "Exportieren...";
			m_aImportContactMenuItem.Text = "Importieren...";
			m_aSyncContactMenuItem.Text = "Synchronisieren";
			m_aCreateContactIniLetterMenuItem.Text = "Ini-Brief erstellen";
			m_aRequestBankKeysMenuItem.Text = "Öffentliche Bankschlüssel abrufen";
			m_aSubmitUserKeysMenuItem.Text = "Öffentliche Kundenschlüssel übermitteln";
			m_aKeyChangeMenuItem.Text = "Schlüsseländerung";
			m_aProfileChangeMenuItem.Text = "Sicherheitsprofilwechsel...";
			m_aChangePinMenuItem.Text = "PIN/Passwort ändern...";
			m_aTanListEnableMenuItem.Text = "TAN-Liste aktivieren";
			m_aRevokePinBlockMenuItem.Text = "PIN-Sperre aufheben";
            m_aReadersMenuItem.Text = "Chipkartenleser";
			m_aContextMenu.MenuItems.Add( m_aEditContactMenuItem );
			m_aContextMenu.MenuItems.Add( m_aDeleteContactMenuItem );
			m_aContextMenu.MenuItems.Add( "-" );
			m_aContextMenu.MenuItems.Add( m_aExportContactMenuItem );
			m_aContextMenu.MenuItems.Add( m_aImportContactMenuItem );
			m_aContextMenu.MenuItems.Add( "-" );
			m_aContextMenu.MenuItems.Add( m_aSyncContactMenuItem );
			m_aContextMenu.MenuItems.Add( m_aCreateContactIniLetterMenuItem );
			m_aContextMenu.MenuItems.Add( "-" );
			m_aContextMenu.MenuItems.Add( m_aRequestBankKeysMenuItem );
			m_aContextMenu.MenuItems.Add( m_aSubmitUserKeysMenuItem );
			m_aContextMenu.MenuItems.Add( m_aKeyChangeMenuItem );
			m_aContextMenu.MenuItems.Add( m_aProfileChangeMenuItem );
			m_aContextMenu.MenuItems.Add( "-" );
			m_aContextMenu.MenuItems.Add( m_aChangePinMenuItem );
			m_aContextMenu.MenuItems.Add( m_aTanListEnableMenuItem );
			m_aContextMenu.MenuItems.Add( m_aRevokePinBlockMenuItem );
			m_aContextMenu.MenuItems.Add( "-" );
            m_aContextMenu.MenuItems.Add( m_aReadersMenuItem );

							// Main image list:
							//
			m_aImageList.ColorDepth = ColorDepth.Depth32Bit;
			m_aImageList.ImageSize = new Size(16,16);
			Icon aTanIcon = _LoadIconResource( "TanList.ico" );
			Icon aRdhIcon = _LoadIconResource( "RdhFile.ico" );
			Icon aSCardIcon = _LoadIconResource( "HbciCard.ico" );
			Icon aCertgateIcon = _LoadIconResource( "Certgate.ico" );
			Icon aRdhKeyIcon = _LoadIconResource( "RdhKey.ico" );
			Icon aSuccessOverlayIcon = _LoadIconResource( "SuccessOverlay.ico" );
			Icon aWarningOverlayIcon = _LoadIconResource( "WarningOverlay.ico" );
			Icon aCriticalOverlayIcon = _LoadIconResource( "CriticalOverlay.ico" );

			m_aImageList.Images.Add( _OverlayIcon(aTanIcon, aSuccessOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aTanIcon, aWarningOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aTanIcon, aCriticalOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aRdhIcon, aSuccessOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aRdhIcon, aWarningOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aRdhIcon, aCriticalOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aSCardIcon, aSuccessOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aSCardIcon, aWarningOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aSCardIcon, aCriticalOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aCertgateIcon, aSuccessOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aCertgateIcon, aWarningOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aCertgateIcon, aCriticalOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aRdhKeyIcon, aSuccessOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aRdhKeyIcon, aWarningOverlayIcon) );
			m_aImageList.Images.Add( _OverlayIcon(aRdhKeyIcon, aCriticalOverlayIcon) );


							// Dialog form:
							//
			Icon = _LoadIconResource( "FinAdmin.ico" );
			Text = m_aAdmin.DefaultCaption;
			Font = FinUI.FormFont;
			BackColor = FinUI.FormFillColor;
			ForeColor = FinUI.FormTextColor;
			ClientSize = new Size(536, 382);
			MinimumSize = this.Size;

							// Heading text:
							//
			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.MainInstructionColor;
			m_aHeadingLabel.FlatStyle = FlatStyle.System;
			m_aHeadingLabel.Text = "HBCI und FinTS Bankkontakte";
			m_aHeadingLabel.Bounds = new Rectangle(16, 16, 360, 24);
            m_aHeadingLabel.Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right );

							// Contacts list view:
							//
			m_aContactsListView.Font = FinUI.FormFont;
			m_aContactsListView.ForeColor = FinUI.ControlForeColor;
			m_aContactsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			m_aContactsListView.View = View.Details;
			m_aContactsListView.MultiSelect = false;
			m_aContactsListView.FullRowSelect = true;
			m_aContactsListView.Sorting = SortOrder.Ascending;
			m_aContactsListView.ContextMenu = m_aContextMenu;
			m_aContactsListView.SmallImageList = m_aImageList;
            m_aContactsListView.Bounds = new Rectangle(16, 48, 504, 184);
			m_aContactsListView.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			m_aContactsListView.Columns.Add( "Kontaktname", 240, HorizontalAlignment.Left );
			m_aContactsListView.Columns.Add( "BLZ", 64, HorizontalAlignment.Left );
			m_aContactsListView.Columns.Add( "Benutzerkennung", 176, HorizontalAlignment.Left );


							// Lower command panel:
							//
			m_aCommandPanel.BackColor = FinUI.CommandPanelColor;
            m_aCommandPanel.Bounds = new Rectangle(0, 246, 536, 136);
            m_aCommandPanel.Dock = DockStyle.Bottom;

							// New contact command link:
							//
			m_aNewContactPictureBox.BackColor = Color.Transparent;
			m_aNewContactPictureBox.Cursor = Cursors.Hand;
			m_aNewContactPictureBox.Image = FinUI.CommandLinkBullet;
			m_aNewContactPictureBox.Bounds = new Rectangle(16, 16, 32, 56);

			m_aNewContactLabel.Font = FinUI.HeadingTextFont;
			m_aNewContactLabel.ForeColor = FinUI.MainInstructionColor;
			m_aNewContactLabel.FlatStyle = FlatStyle.System;
			m_aNewContactLabel.Cursor = Cursors.Hand;
			m_aNewContactLabel.Text = "Neuen Bankkontakt einrichten...";
			m_aNewContactLabel.Bounds = new Rectangle(48, 16, 472, 24);
			m_aNewContactLabel.Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right );

			m_aNewContactBodyText.Font = FinUI.FormFont;
			m_aNewContactBodyText.ForeColor = FinUI.FormTextColor;
			m_aNewContactBodyText.FlatStyle = FlatStyle.System;
			m_aNewContactBodyText.Cursor = Cursors.Hand;
			m_aNewContactBodyText.Text = "Klicken Sie hier um einen neuen Bankkontakt für das Onlinebanking mit HBCI oder FinTS einzurichten.";
			m_aNewContactBodyText.Bounds = new Rectangle(48, 40, 472, 32);
			m_aNewContactBodyText.Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right );

							// Sync command link:
							//
			m_aSyncPictureBox.BackColor = Color.Transparent;
			m_aSyncPictureBox.Cursor = Cursors.Hand;
			m_aSyncPictureBox.Image = FinUI.CommandLinkRefresh;
			m_aSyncPictureBox.Bounds = new Rectangle(16, 72, 32, 56);

			m_aSyncLabel.Font = FinUI.HeadingTextFont;
			m_aSyncLabel.ForeColor = FinUI.MainInstructionColor;
			m_aSyncLabel.FlatStyle = FlatStyle.System;
			m_aSyncLabel.Cursor = Cursors.Hand;
			m_aSyncLabel.Text = "Bankkontakt synchronisieren...";
			m_aSyncLabel.Bounds = new Rectangle(48, 72, 472, 24);
			m_aSyncLabel.Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right );

			m_aSyncBodyText.Font = FinUI.FormFont;
			m_aSyncBodyText.ForeColor = FinUI.FormTextColor;
			m_aSyncBodyText.FlatStyle = FlatStyle.System;
			m_aSyncBodyText.Cursor = Cursors.Hand;
			m_aSyncBodyText.Text = "Klicken Sie hier um den oben gewählten Bankkontakt zu synchronisieren. Alle mit einem Ausrufezeichen markierten Bankkontakte müssen noch synchronisiert werden!";
			m_aSyncBodyText.Bounds = new Rectangle(48, 96, 472, 32);
			m_aSyncBodyText.Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right );

							// Parent-child hierarchy:
							//
			m_aHeadingLabel.Parent = this;
			m_aContactsListView.Parent = this;
			m_aCommandPanel.Parent = this;

			m_aNewContactPictureBox.Parent = m_aCommandPanel;
			m_aNewContactLabel.Parent = m_aCommandPanel;
			m_aNewContactBodyText.Parent = m_aCommandPanel;
			m_aSyncPictureBox.Parent = m_aCommandPanel;
			m_aSyncLabel.Parent = m_aCommandPanel;
			m_aSyncBodyText.Parent = m_aCommandPanel;
			m_aCommandPanel.ResumeLayout(false);
			this.ResumeLayout(false);

							// Some event handlers:
							//
			m_aContextMenu.Popup			+= new EventHandler( this.ContextMenu_Popup );
			m_aEditContactMenuItem.Click	+= new EventHandler( this.EditContactMenuItem_Click );
			m_aDeleteContactMenuItem.Click	+= new EventHandler( this.DeleteContactMenuItem_Click );
			m_aExportContactMenuItem.Click	+= new EventHandler( this.ExportContactMenuItem_Click );
			m_aImportContactMenuItem.Click	+= new EventHandler( this.ImportContactMenuItem_Click );
			m_aSyncContactMenuItem.Click	+= new EventHandler( this.SyncContactMenuItem_Click );
			m_aCreateContactIniLetterMenuItem.Click
					+= new EventHandler( this.CreateContactIniLetterMenuItem_Click );
			m_aRequestBankKeysMenuItem.Click
					+= new EventHandler( this.RequestBankKeysMenuItem_Click );
			m_aSubmitUserKeysMenuItem.Click
					+= new EventHandler( this.SubmitUserKeysMenuItem_Click );
			m_aKeyChangeMenuItem.Click
					+= new EventHandler( this.KeyChangeMenuItem_Click );
			m_aProfileChangeMenuItem.Click
					+= new EventHandler( this.ProfileChangeMenuItem_Click );
			m_aChangePinMenuItem.Click		+= new EventHandler( this.ChangePinMenuItem_Click );
			m_aTanListEnableMenuItem.Click	+= new EventHandler( this.TanListEnableMenuItem_Click );
			m_aRevokePinBlockMenuItem.Click	+= new EventHandler( this.RevokePinBlockMenuItem_Click );
			m_aReadersMenuItem.Click        += new EventHandler( this.ReadersMenuItem_Click );
			m_aContactsListView.SelectedIndexChanged
					+= new EventHandler( this.ContactsListView_SelectedIndexChanged );
			m_aContactsListView.ItemActivate	+= new EventHandler( this.ContactsListView_ItemActivate );
            m_aContactsListView.KeyDown     += new KeyEventHandler( this.ContactsListView_KeyDown );
			m_aNewContactPictureBox.Click	+= new EventHandler( this.NewContactPictureBox_Click );
			m_aNewContactLabel.Click		+= new EventHandler( this.NewContactLabel_Click );
			m_aNewContactBodyText.Click		+= new EventHandler( this.NewContactBodyText_Click );
			m_aSyncPictureBox.Click			+= new EventHandler( this.SyncPictureBox_Click );
			m_aSyncLabel.Click				+= new EventHandler( this.SyncLabel_Click );
			m_aSyncBodyText.Click			+= new EventHandler( this.SyncBodyText_Click );
		}



				/// <summary>
				/// Handle context menu popup: update menu item availability.
				/// </summary>
		private void ContextMenu_Popup(object sender, EventArgs e)
		{
			// Recomputed on every popup, so enabled states always follow the contact selected at
			// that moment.
			bool bContact = (m_aSelectedContact != null);
			bool bRdh = (bContact && m_aSelectedContact.IsRDH);

			m_aEditContactMenuItem.Enabled = bContact;
			m_aDeleteContactMenuItem.Enabled = bContact;
			m_aExportContactMenuItem.Enabled = bContact;
			m_aSyncContactMenuItem.Enabled = bContact;
			m_aCreateContactIniLetterMenuItem.Enabled = bRdh;
			// Allowed for RDH contacts and for contacts with TanBankSignature set;
			// _RequestBankKeys checks the same condition.
			m_aRequestBankKeysMenuItem.Enabled = (bRdh || (bContact && m_aSelectedContact.TanBankSignature));
			m_aSubmitUserKeysMenuItem.Enabled = bRdh;
			// Key change and profile change start disabled and are turned on only by the checks
			// below.
			m_aKeyChangeMenuItem.Enabled = false;
			m_aProfileChangeMenuItem.Enabled = false;

			if (bContact)
			{
				// Both operations need a synchronised RDH contact, the same condition _KeyChange
				// and _ProfileChange test before acting.
				if (bRdh && m_aSelectedContact.IsSynchronised)
				{
					IFinSecurityMedia aMedia = m_aSelectedContact.SecurityMedia;
					if (aMedia != null)
					{
						// Bit test on the media's capability flags; without a media object the key
						// change item stays disabled.
						if ((aMedia.Capabilities & FinSecurityMediaCaps.CanChangeUserKeys) != 0)
						{
						    m_aKeyChangeMenuItem.Enabled = true;
						}
					}

					// Profile change is offered only for these three SecurityProcVersion values;
					// any other value leaves it disabled.
					if ((m_aSelectedContact.SecurityProcVersion == 1) ||
						(m_aSelectedContact.SecurityProcVersion == 2) ||
					    (m_aSelectedContact.SecurityProcVersion == 5))
					{
 						m_aProfileChangeMenuItem.Enabled = true;
					}
				}

                // Stays false unless the RDH media allows a passphrase change or the PIN/TAN
                // builder reports support.
                bool   bChangePin = false;

                if (m_aSelectedContact.IsRDH)
				{
					IFinSecurityMedia aMedia = m_aSelectedContact.SecurityMedia;
					if (aMedia != null)
					{
						if ((aMedia.PassphraseFlags & FinSecurityMediaPassphraseFlags.CanChange) != 0)
						{
						    bChangePin = true;
						}
					}
				}
                else if (m_aSelectedContact.IsPinTan && m_aSelectedContact.BPD != null)
                {
                    // The builder is consulted only when BPD is present; a PIN/TAN contact without
                    // BPD leaves the item disabled.
                    FinChangePinBuilder   aChangePinBuilder = new FinChangePinBuilder( m_aSelectedContact );

                    bChangePin = aChangePinBuilder.IsSupported;
                }

                m_aChangePinMenuItem.Enabled = bChangePin;

                // TAN list activation and PIN block revocation use the same BPD guard and take
                // their state from their builders' IsSupported.
                if (m_aSelectedContact.IsPinTan && m_aSelectedContact.BPD != null)
                {
                    FinTanListEnableBuilder aEnableBuilder = new FinTanListEnableBuilder( m_aSelectedContact );
                    m_aTanListEnableMenuItem.Enabled = aEnableBuilder.IsSupported;

                    FinRevokePinBlockBuilder aRevokeBuilder = new FinRevokePinBlockBuilder( m_aSelectedContact );
                    m_aRevokePinBlockMenuItem.Enabled = aRevokeBuilder.IsSupported;
                }
                else
                {
                    m_aTanListEnableMenuItem.Enabled = false;
                    m_aRevokePinBlockMenuItem.Enabled = false;
                }
            }
            else
            {
                // With no selection the three PIN/TAN items are switched off; the items above were
                // already disabled through bContact.
                m_aChangePinMenuItem.Enabled = false;
                m_aTanListEnableMenuItem.Enabled = false;
                m_aRevokePinBlockMenuItem.Enabled = false;
            }
        }


				/// <summary>
				/// Handle menu command: Edit Key Administration contact.
				/// </summary>
		private void EditContactMenuItem_Click(object sender, EventArgs e)
		{
			// The menu item text is passed along and becomes the caption of the edit dialog.
			_EditSelectedContact();
		}


				/// <summary>
				/// Handle menu command: Delete Key Administration contact.
				/// </summary>
		private void DeleteContactMenuItem_Click(object sender, EventArgs e)
		{
			_DeleteSelectedContact();
		}


				/// <summary>
				/// Handle menu command: Export Key Administration contact.
				/// </summary>
		private void ExportContactMenuItem_Click(object sender, EventArgs e)
		{
			_ExportSelectedContact();
		}


				/// <summary>
				/// Handle menu command: Import Key Administration contact.
				/// </summary>
		private void ImportContactMenuItem_Click(object sender, EventArgs e)
		{
			_ImportContact();
		}


				/// <summary>
				/// Handle menu command: Sync Key Administration contact.
				/// </summary>
		private void SyncContactMenuItem_Click(object sender, EventArgs e)
		{
			_SyncSelectedContact();
		}


				/// <summary>
				/// Handle menu command: Create Ini Letter for contact.
				/// </summary>
		private void CreateContactIniLetterMenuItem_Click(object sender, EventArgs e)
		{
			_CreateIniLetter();
		}


				/// <summary>
				/// Handle menu command: Request Bank's Key Files.
				/// </summary>
		private void RequestBankKeysMenuItem_Click(object sender, EventArgs e)
		{
			_RequestBankKeys();
		}


                /// <summary>
                /// Handle menu command: Submit User Keys.
                /// </summary>
		private void SubmitUserKeysMenuItem_Click(object sender, EventArgs e)
		{
			_SubmitUserKeys();
		}


                /// <summary>
                /// Handle menu command: Key Change.
                /// </summary>
		private void KeyChangeMenuItem_Click(object sender, EventArgs e)
		{
			_KeyChange();
		}


                /// <summary>
                /// Handle menu command: Security Profile Change.
                /// </summary>
		private void ProfileChangeMenuItem_Click(object sender, EventArgs e)
		{
			_ProfileChange();
		}


				/// <summary>
				/// Handle menu command: Change Bank Passphrase for PIN/TAN.
				/// </summary>
		private void ChangePinMenuItem_Click(object sender, EventArgs e)
		{
			_ChangePin();
		}


				/// <summary>
				/// Handle menu command: Enable TAN List for PIN/TAN.
				/// </summary>
		private void TanListEnableMenuItem_Click(object sender, EventArgs e)
		{
			_TanListEnable();
		}


				/// <summary>
				/// Handle menu command: Revoke PIN Block for PIN/TAN.
				/// </summary>
		private void RevokePinBlockMenuItem_Click(object sender, EventArgs e)
		{
			_RevokePinBlock();
		}


				/// <summary>
				/// Handle listview selection change event.
				/// </summary>
		private void ContactsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			_UpdateSelectedContact();
		}


				/// <summary>
				/// Handle list item activation (double-click or Enter).
				/// </summary>
		private void ContactsListView_ItemActivate(object aSender, EventArgs e)
		{
			// Enter or double-click opens the same edit as F2 and the Edit menu item.
			_EditSelectedContact();
		}


				/// <summary>
				/// Handle keyboard events for contacts list view.
				/// </summary>
		private void ContactsListView_KeyDown(object sender, KeyEventArgs e)
		{
			// Keyboard shortcuts for the list; any other key is left unhandled and gets default
			// list view behaviour.
			switch (e.KeyCode)
			{
				case Keys.Delete:	_DeleteSelectedContact();   e.Handled = true; break;
				case Keys.F2:		_EditSelectedContact();		e.Handled = true; break;
				case Keys.F3:		_SyncSelectedContact();		e.Handled = true; break;
				// F5 reloads the folder and keeps the current contact selected.
				case Keys.F5:		_UpdateListView( m_aSelectedContact );
                                                                e.Handled = true; break;
			}
		}


				/// <summary>
				/// New contact command link were clicked.
				/// </summary>
		private void NewContactPictureBox_Click(object sender, EventArgs e)
		{
			_NewContact();
		}


				/// <summary>
				/// New contact command link were clicked.
				/// </summary>
		private void NewContactLabel_Click(object sender, EventArgs e)
		{
			_NewContact();
		}


				/// <summary>
				/// New contact command link were clicked.
				/// </summary>
		private void NewContactBodyText_Click(object sender, EventArgs e)
		{
			_NewContact();
		}


				/// <summary>
				/// Synchronize contact command link were clicked.
				/// </summary>
		private void SyncPictureBox_Click(object sender, EventArgs e)
		{
			_SyncSelectedContact();
		}


				/// <summary>
				/// Synchronize contact command link were clicked.
				/// </summary>
		private void SyncLabel_Click(object sender, EventArgs e)
		{
			_SyncSelectedContact();
		}


				/// <summary>
				/// Synchronize contact command link were clicked.
				/// </summary>
		private void SyncBodyText_Click(object sender, EventArgs e)
		{
			_SyncSelectedContact();
		}


        /// <summary>
        /// Handle Readers menu item click.
        /// </summary>
        private void ReadersMenuItem_Click(object sender, EventArgs e)
        {
            // The reader form takes this form's icon and caption; it is disposed explicitly
            // because closing a modal form does not dispose it.
            FinSCardForm aForm = new FinSCardForm( this.Icon, this.Text );
            aForm.ShowDialog(this);
			aForm.Dispose();
        }


				/// <summary>
				/// Refresh the HBCI/FinTS bank contact list from the folder.
				/// </summary>
				/// <param name="aSelectContact">
				/// The HBCI/FinTS bank contact to initially select.
				/// </param>
		private void _UpdateListView(FinContact aSelectContact)
		{
			// Painting is suspended while all rows are cleared and rebuilt from the folder.
			m_aContactsListView.BeginUpdate();
			m_aContactsListView.Items.Clear();

			// One bold font is created per refresh and shared by every contact name in that pass.
			Font aBoldFont = new Font( m_aContactsListView.Font.Name,
									   m_aContactsListView.Font.Size,
									   FontStyle.Bold );

			// Stays -1 unless a row matches aSelectContact, which skips the scroll below.
			int iSelected = -1;

			ListViewItem aItem;
			FinSecurityMediaType aMediaType;
			String sMediaId;
			int iImageIndex;

			// Rows are added in folder order; with Sorting set to Ascending, the list view orders
			// them by contact name.
			foreach (FinContact aContact in m_aAdmin.ContactFolder){
			  aItem = new ListViewItem( aContact.ContactName );
				aItem.Tag = aContact;
				aItem.Font = aBoldFont;
				// Without this, the BLZ and user ID columns would inherit the bold font of the
				// name column.
				aItem.UseItemStyleForSubItems = false;

				aMediaType = aContact.SecurityMediaType;
				sMediaId = aContact.SecurityMediaID;
				iImageIndex = 0;

				// Picks the first of the three images for the media kind: 0 TAN, 3 RDH file, 6
				// smart card, 9 Certgate, 12 RDH key, matching the order images were added.
				switch ( aMediaType )
				{
					case FinSecurityMediaType.None:
						iImageIndex = 0;
						break;
					case FinSecurityMediaType.KeyFile:
						iImageIndex = 3;
						break;
					case FinSecurityMediaType.SmartCard:
						iImageIndex = 6;
						break;
					case FinSecurityMediaType.Certgate:
						iImageIndex = 9;
						break;
					case FinSecurityMediaType.Void:
						iImageIndex = 12;
						break;
					default:
						iImageIndex = 0;
						break;
				}

				// Plus one selects the warning overlay of the same kind, e.g. an unsynchronised
				// smart card contact moves from 6 to 7.
				if ( ! aContact.IsSynchronised )
				{
					iImageIndex = iImageIndex + 1;
				}

				if ( aMediaType == FinSecurityMediaType.KeyFile )
				{
					// An empty or absent key file path overrides the choice with 5, the RDH file
					// with critical overlay, whatever the sync state; e.g. unsynchronised with a
					// missing file goes 3, 4, then 5.
					if ((sMediaId == null) || (sMediaId == "") || ! File.Exists( sMediaId ))
					{
						iImageIndex = 5;
					}
				}

				aItem.ImageIndex = iImageIndex;

				aItem.SubItems.Add( aContact.BankCode );
				aItem.SubItems.Add( aContact.UserID );
				m_aContactsListView.Items.Add( aItem );

				// Callers pass null when they want no row selected.
				if (aContact == aSelectContact)
				{
					aItem.Selected = true;
					iSelected = m_aContactsListView.Items.Count - 1;
				}
			}

			m_aContactsListView.EndUpdate();

			if (iSelected >= 0)
			{
				// Runs after EndUpdate so the list can scroll the selected row into view.
				m_aContactsListView.EnsureVisible( iSelected );
			}

			// Items.Clear dropped the old selection, so this re-reads it to keep
			// m_aSelectedContact and the sync controls consistent with the rebuilt list.
			_UpdateSelectedContact();
		}


				/// <summary>
				/// Admin-related action: create new HBCI/FinTS bank contact.
				/// </summary>
		private void _NewContact()
		{
			// The label text serves as the dialog caption; a null result means no contact was
			// created and the list is left as is.
			FinContact aNewContact = m_aAdmin.NewContact( this, m_aNewContactLabel.Text );
			if (aNewContact != null)
			{
				_UpdateListView( aNewContact );
			}
		}


				/// <summary>
				/// Admin-related action: edit selected HBCI/FinTS bank contact.
				/// </summary>
		private void _EditSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// Only an OK result rebuilds the list; a cancelled edit leaves it unchanged.
				DialogResult eResult = m_aAdmin.EditContact( m_aSelectedContact, m_aEditContactMenuItem.Text );

				if (  eResult == DialogResult.OK )
				{
					_UpdateListView( m_aSelectedContact );
				}
			}
		}


				/// <summary>
				/// Admin-related action: delete selected HBCI/FinTS bank contact.
				/// </summary>
		private void _DeleteSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// After a confirmed delete the list reloads with no selection, so
				// m_aSelectedContact becomes null.
				DialogResult eResult = m_aAdmin.DeleteContact( m_aSelectedContact, m_aDeleteContactMenuItem.Text );
				if (  eResult == DialogResult.OK )
				{
					_UpdateListView( null );
				}
			}
		}


				/// <summary>
				/// Admin-related action: export selected HBCI/FinTS bank contact to file.
				/// </summary>
		private void _ExportSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// A cancelled save dialog writes nothing.
				SaveFileDialog aSaveDlg = new SaveFileDialog();
				aSaveDlg.Filter = CONTACTFILEFILTER;
				DialogResult eResult = aSaveDlg.ShowDialog(this);
				if (eResult == DialogResult.OK)
				{
					m_aSelectedContact.SaveAs( aSaveDlg.FileName );
				}
			}
		}


				/// <summary>
				/// Admin-related action: import HBCI/FinTS bank contact from file.
				/// </summary>
		private void _ImportContact()
		{
			OpenFileDialog aOpenDlg = new OpenFileDialog();
			aOpenDlg.Filter = CONTACTFILEFILTER;
			DialogResult eResult = aOpenDlg.ShowDialog(this);
			if (eResult == DialogResult.OK)
			{
				// The list reloads with the imported contact selected; a null return simply leaves
				// no row selected.
				FinContact aNewContact = m_aAdmin.ImportContact( aOpenDlg.FileName );
				_UpdateListView( aNewContact );
			}
		}


				/// <summary>
				/// Admin-related action: synchronize selected contact with bank.
				/// </summary>
		private void _SyncSelectedContact()
		{
			if (m_aSelectedContact != null)
			{
				// Clearing UPD and BPD first makes SyncContact fetch both again; the list is
				// rebuilt afterwards because the sync result is not checked.
				m_aSelectedContact.UPD = null;	// force fresh download:
				m_aSelectedContact.BPD = null;	// force fresh download:
				m_aAdmin.SyncContact( this, m_aSelectedContact );
				_UpdateListView( m_aSelectedContact );
			}
		}


				/// <summary>
				/// Admin-related action: Change PIN or Passphrase.
				/// </summary>
		private void _ChangePin()
		{
			if (m_aSelectedContact != null)
			{
				// Contacts with no security media change their PIN online with the bank; all
				// others go through ChangeMediaPin, with the menu text as caption.
				if (m_aSelectedContact.SecurityMediaType == FinSecurityMediaType.None)
				{
					m_aAdmin.ChangeOnlinePin( this, m_aSelectedContact );
				}
				else
				{
					m_aAdmin.ChangeMediaPin( m_aSelectedContact, m_aChangePinMenuItem.Text );
				}
			}
		}


				/// <summary>
				/// Admin-related action: Enable TAN List for PIN/TAN.
				/// </summary>
		private void _TanListEnable()
		{
			// Repeats only the PIN/TAN check from the popup; builder support is not re-tested
			// here.
			if (m_aSelectedContact != null && m_aSelectedContact.IsPinTan)
			{
				m_aAdmin.TanListEnable( this, m_aSelectedContact );
			}
		}


				/// <summary>
				/// Admin-related action: Revoke PIN Block for PIN/TAN.
				/// </summary>
		private void _RevokePinBlock()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsPinTan)
			{
				m_aAdmin.RevokePinBlock( this, m_aSelectedContact );
			}
		}


                /// <summary>
				/// Admin-related action: Submit User Keys.
				/// </summary>
		private void _SubmitUserKeys()
		{
			// Only RDH contacts can submit user keys, matching the popup's bRdh condition.
			if (m_aSelectedContact != null && m_aSelectedContact.IsRDH)
			{
				m_aAdmin.SubmitUserKeys( this, m_aSelectedContact );
			}
		}


                /// <summary>
				/// Admin-related action: Key Change.
				/// </summary>
		private void _KeyChange()
		{
			// Same synchronised RDH condition under which the popup enables this command.
			if (m_aSelectedContact != null && m_aSelectedContact.IsRDH && m_aSelectedContact.IsSynchronised)
			{
				m_aAdmin.KeyChange( this, m_aSelectedContact );
			}
		}


                /// <summary>
				/// Admin-related action: Security Profile Change.
				/// </summary>
		private void _ProfileChange()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsRDH && m_aSelectedContact.IsSynchronised)
			{
				// A non-null result is selected in the rebuilt list; null leaves the list
				// untouched.
				FinContact aProfileContact = m_aAdmin.ProfileChange( this, m_aSelectedContact );
				if (aProfileContact != null)
				{
					_UpdateListView( aProfileContact );
				}
			}
		}


				/// <summary>
				/// Admin-related action: request bank's HBCI key files.
				/// </summary>
		private void _RequestBankKeys()
		{
			if (m_aSelectedContact != null)
			{
				// Mirrors the popup rule: RDH contacts or contacts with TanBankSignature set.
				if (m_aSelectedContact.IsRDH || m_aSelectedContact.TanBankSignature)
				{
					m_aAdmin.RequestBankKeys( this, m_aSelectedContact );
				}
			}
		}


				/// <summary>
				/// Admin-related action: create ini letter.
				/// </summary>
		private void _CreateIniLetter()
		{
			if (m_aSelectedContact != null && m_aSelectedContact.IsRDH)
			{
				// The credential form is created for this one call and disposed as soon as
				// GenerateIniLetter returns.
				FinCredentialForm aCredentialForm = new FinCredentialForm();
				m_aAdmin.GenerateIniLetter( m_aSelectedContact, aCredentialForm, m_aCreateContactIniLetterMenuItem.Text );
				aCredentialForm.Dispose();
			}
		}


				/// <summary>
				/// Update selected HBCI/FinTS bank contact.
				/// </summary>
		private void _UpdateSelectedContact()
		{
			ListView.SelectedListViewItemCollection aSel = m_aContactsListView.SelectedItems;

			// MultiSelect is off, so the count is 0 or 1; 0 clears the selected contact.
			if (aSel.Count == 1)
			{
				ListViewItem aItem = aSel[0];
				// Every row's Tag is set to its FinContact in _UpdateListView, so the cast holds
				// for rows built there.
				m_aSelectedContact = (FinContact)aItem.Tag;

				// The sync command controls follow the selection, so sync can be clicked only with
				// a contact chosen.
				m_aSyncPictureBox.Enabled = true;
				m_aSyncLabel.Enabled = true;
				m_aSyncBodyText.Enabled = true;
			}
			else
			{
				m_aSelectedContact = null;

				m_aSyncPictureBox.Enabled = false;
				m_aSyncLabel.Enabled = false;
				m_aSyncBodyText.Enabled = false;
			}
		}


				/// <summary>
				/// Load an icon from a named resource.
				/// </summary>
		private Icon _LoadIconResource(String sIconName)
		{
			Assembly aAssembly = Assembly.GetExecutingAssembly();
			// Resource names are the namespace prefix plus the icon's file name, e.g.
			// "Galvira.FinTS.Admin.TanList.ico".
			Stream aReadStream = aAssembly.GetManifestResourceStream( "Galvira.FinTS.Admin." + sIconName );
			// Picks the system small icon size from the icon stream to fit the 16 by 16 image
			// list.
			return new Icon( aReadStream, SystemInformation.SmallIconSize );
		}


				/// <summary>
				/// Draw an overlay icon over a base icon.
				/// </summary>
		private static Image _OverlayIcon(Icon aIcon, Icon aOverlay)
		{
			// Works on a bitmap copy of the base icon, so the base icon stays usable for its other
			// two overlay variants.
			Bitmap aBitmap = aIcon.ToBitmap();
			using (Graphics aGraph = Graphics.FromImage( aBitmap ))
			{
				// The overlay is drawn at the top-left corner at its own size over the base image.
				aGraph.DrawIcon( aOverlay, 0, 0 );
			}
			// The Graphics object is already disposed, and the finished bitmap is handed to the
			// caller to add to the image list.
			return aBitmap;
		}
	}
}
