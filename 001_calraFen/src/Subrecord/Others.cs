using calraFen;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

// Weitere Dialogfelder

#region "DatePromptForm"

// Erstellt ein Fenster, das ein Datum abfragt.
public sealed class DatePromptForm : System.Windows.Forms.Form
{

	private Button CancelButton;
	private Button OkButton;
	private DateTimePicker dateTimePicker;
	private Label label1;
	//Required by the Windows Form Designer
	private System.ComponentModel.Container components;

	public DatePromptForm()
	{

		//Required by the Windows Form Designer
		InitializeComponent();
	}

	// Setzt das Datum des Feldes
	public void SetSelectedDate(DateTime text)
	{
		// DateTimePicker throws ArgumentOutOfRangeException for a value outside its
		// MinDate/MaxDate.
		dateTimePicker.Value = text;
	}


	// Liefert das Datum des Feldes
	public System.DateTime GetSelectedDate()
	{
		return dateTimePicker.Value;
	}

	//Sets the dialog caption
	public void SetTitle(string text)
	{
		this.Text = text;
	}

	// Liefert die Ueberschrift des Feldes
	public string GetTitle()
	{
		return this.Text;
	}

	//Sets the text
	public void SetMessage(string text)
	{
		label1.Text = text;
	}

	// Liefert den Text des Dialogs
	public string GetMessage()
	{
		return label1.Text;
	}


	#region Eventverarbeitung

	/// <summary>
	/// ProcessCmdKey runs before the focused child control sees the key, so Return confirms and Esc
	/// cancels even while the date picker has focus. Returning true stops further handling of the
	/// key.
	/// </summary>
	protected override System.Boolean ProcessCmdKey(ref Message msg, Keys keyData)
	{
		// Abfangen von Return zur Bestaetigung
		if (keyData == Keys.Return)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
			return true;
		}
		// Abfangen von Esc
		if (keyData == Keys.Escape)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
			return true;
		}
		// Ansonsten nicht abfangen
		return base.ProcessCmdKey(ref msg, keyData);
	}

	#endregion

	#region "Dispose"
	//Clean up any resources being used.
	protected override void Dispose(System.Boolean disposing)
	{
		if (disposing)
		{
			if (!(components == null))
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}
	#endregion

	#region "Generated roles"

	// Required by the Windows Form Designer
	// NOTE: The following procedure is required by the Windows Form Designer
	// It can be modified using the Windows Form Designer.  
	// Do not modify it using the code editor.
	[System.Diagnostics.DebuggerStepThrough()]
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatePromptForm));
		this.CancelButton = new System.Windows.Forms.Button();
		this.OkButton = new System.Windows.Forms.Button();
		this.dateTimePicker = new System.Windows.Forms.DateTimePicker();
		this.label1 = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// CancelButton
		// 
		resources.ApplyResources(this.CancelButton, "CancelButton");
		this.CancelButton.Name = "CancelButton";
		this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
		// 
		// OkButton
		// 
		resources.ApplyResources(this.OkButton, "OkButton");
		this.OkButton.Name = "OkButton";
		this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
		// 
		// dateTimePicker
		// 
		this.dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
		resources.ApplyResources(this.dateTimePicker, "dateTimePicker");
		this.dateTimePicker.Name = "dateTimePicker";
		// 
		// label1
		// 
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		// 
		// EditSubDialog
		// 
		resources.ApplyResources(this, "$this");
		this.ControlBox = false;
		this.Controls.Add(this.label1);
		this.Controls.Add(this.dateTimePicker);
		this.Controls.Add(this.OkButton);
		this.Controls.Add(this.CancelButton);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		this.Name = "EditSubDialog";
		this.ShowInTaskbar = false;
		this.ResumeLayout(false);
	}

	/// <summary>
	/// The designer gives these buttons no DialogResult, so the handlers must set it themselves
	/// before closing.
	/// </summary>
	private void CancelButton_Click(object sender, System.EventArgs e)
	{
		this.DialogResult = DialogResult.Cancel;
		this.Close();
	}

	private void OkButton_Click(object sender, System.EventArgs e)
	{
		this.DialogResult = DialogResult.OK;
		this.Close();
	}
	#endregion


}
#endregion

#region "PagingOptions"

// Einstellungen für den angezeigten Bereich.
public sealed class PagingOptions : SettingsBase
{
	private int startIndex;
	private int endIndex;

	public PagingOptions()
	{
	}

	public int GetStartIndex()
	{
		return startIndex;
	}

	public void SetStartIndex(int value)
	{
		startIndex = value;
	}

	public int GetEndIndex()
	{
		return endIndex;
	}

	public void SetEndIndex(int value)
	{
		endIndex = value;
	}
}
#endregion

#region "NamedItemList"

// Liste von Werten, die über ihren Namen gesucht werden können.
public abstract class NamedItemList<T> : List<T>, ICloneable where T : FormattedValue
{
	public abstract object Clone();

	protected NamedItemList()
	{
	}

	// Sucht den Eintrag mit dem übergebenen Namen
	public T FindByName(string name)
	{
		// Exact, case-sensitive comparison on displayFormat. With duplicate names the first entry
		// wins, and default(T) is returned when none matches.
		foreach (T item in this)
		{
			if (item.displayFormat == name)
				return item;
		}
		return default(T);
	}

	// Prüft, ob alle Einträge einen Wert haben
	public bool AllValid()
	{
		// An empty list counts as valid.
		foreach (T item in this)
		{
			if (!item.HasValue())
				return false;
		}
		return true;
	}
}
#endregion

#region "FilterDefinition"

// Beschreibt einen Filter mit Einschluss- und Ausschlussregeln.
public sealed class FilterDefinition : ICloneable
{
	public string Name;
	public string Description;
	public bool IsEnabled;
	public bool ShowInList;
	public bool IsDefault;
	private DraftCollection acceptedValues;
	private CriteriaList includeRules;
	private CriteriaList excludeRules;

	public FilterDefinition() : this(ResourceStrings2.LocalizedText114())
	{
	}

	public FilterDefinition(string name)
	{
		Name = name;
		IsDefault = true;
		ShowInList = true;
		IsEnabled = true;
		Description = ResourceStrings2.LocalizedText007();
		acceptedValues = new DraftCollection();
		includeRules = new CriteriaList();
		excludeRules = new CriteriaList();
	}

	public override string ToString()
	{
		return Name;
	}

	public DraftCollection GetAcceptedValues()
	{
		return acceptedValues;
	}

	public void SetAcceptedValues(DraftCollection value)
	{
		acceptedValues = value;
	}

	public CriteriaList GetIncludeRules()
	{
		return includeRules;
	}

	public void SetIncludeRules(CriteriaList value)
	{
		includeRules = value;
	}

	public CriteriaList GetExcludeRules()
	{
		return excludeRules;
	}

	public void SetExcludeRules(CriteriaList value)
	{
		excludeRules = value;
	}

	// Ein Objekt passt, wenn keine Ausschlussregel und alle Einschlussregeln zutreffen
	public bool Matches(object item)
	{
		// Exclusion is checked first and overrides inclusion. An item that fits both kinds of rule
		// is rejected.
		if (excludeRules.AnyMatch(item))
			return false;
		return includeRules.AllMatch(item);
	}

	// Übernimmt das Objekt, wenn es zum Filter passt
	public bool TryAccept(object item)
	{
		// Only matching items are added, so a rejected item leaves acceptedValues unchanged.
		bool matched = Matches(item);
		if (matched)
			acceptedValues.AddItem(item);
		return matched;
	}

	public bool IsValid()
	{
		return includeRules.AllValid() && acceptedValues.AllValid() && excludeRules.AllValid();
	}

	public object Clone()
	{
		// The constructor's collections and defaults are all overwritten below. A field added to
		// the class must be copied here too, or the copy keeps the default.
		FilterDefinition copy = new FilterDefinition();
		copy.acceptedValues = (DraftCollection)acceptedValues.Clone();
		copy.includeRules = (CriteriaList)includeRules.Clone();
		copy.excludeRules = (CriteriaList)excludeRules.Clone();
		copy.Name = Name;
		copy.IsDefault = IsDefault;
		copy.ShowInList = ShowInList;
		copy.IsEnabled = IsEnabled;
		copy.Description = Description;
		return copy;
	}
}
#endregion

#region "AccountPickerForm"

// Mit diesem Dialog wählt man ein anderes Konto aus.
public sealed class AccountPickerForm : System.Windows.Forms.Form
{

	#region "Members"
	private System.ComponentModel.IContainer components;
	private Button CancelButton;
	private Button OkButton;
	private ComboBox AccountComboBox;
	private Label label1;
	private Label AccountLabel;
	private CollapsiblePanel2 detailsPanel;

	private Guid? m_SelID;
	#endregion

	#region Aufbau der Benutzeroberfläche
	/// <summary>
	/// The passed account is left out, so only a different account can be chosen. The first entry
	/// is preselected. Without other accounts the list stays empty and the result stays null.
	/// </summary>
	public AccountPickerForm(Guid AccID)
	{

		// Create controls
		InitializeComponent();

		// Alle Konten außer dem übergebenen in die Auswahlliste aufnehmen
		foreach (calraFen.Data.AccountsRow oResult in AppData.Database.GetAccountsTable())
			if(oResult.ID != AccID)
				AccountComboBox.Items.Add(new NamedValue<Guid>(oResult.Accountname, oResult.ID));
		// Erster Eintrag selektieren
		if (AccountComboBox.Items.Count > 0)
			AccountComboBox.SelectedIndex = 0;
	}

	// Dispose controls that could hold objects
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}
	#endregion

	#region "VBResourceManager generated"

	// Required by the Windows Form Designer
	// NOTE: The following procedure is required by the Windows Form Designer
	// It can be modified using the Windows Form Designer.  
	// Do not modify it using the code editor.
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountPickerForm));
		this.CancelButton = new System.Windows.Forms.Button();
		this.OkButton = new System.Windows.Forms.Button();
		this.AccountComboBox = new System.Windows.Forms.ComboBox();
		this.label1 = new System.Windows.Forms.Label();
		this.AccountLabel = new System.Windows.Forms.Label();
		this.detailsPanel = new CollapsiblePanel2();
		this.SuspendLayout();
		// 
		// CancelButton
		// 
		this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		resources.ApplyResources(this.CancelButton, "CancelButton");
		this.CancelButton.Name = "CancelButton";
		this.CancelButton.UseVisualStyleBackColor = true;
		// 
		// OkButton
		// 
		this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
		resources.ApplyResources(this.OkButton, "OkButton");
		this.OkButton.Name = "OkButton";
		this.OkButton.UseVisualStyleBackColor = true;
		// 
		// AccountComboBox
		// 
		this.AccountComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.AccountComboBox.FormattingEnabled = true;
		resources.ApplyResources(this.AccountComboBox, "AccountComboBox");
		this.AccountComboBox.Name = "AccountComboBox";
		// 
		// label1
		// 
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		// 
		// AccountLabel
		// 
		resources.ApplyResources(this.AccountLabel, "AccountLabel");
		this.AccountLabel.Name = "AccountLabel";
		// 
		// detailsPanel
		// 
		resources.ApplyResources(this.detailsPanel, StringResolver.DecodeString(678239437));
		this.detailsPanel.SetExpandable(false);
		this.detailsPanel.Name = StringResolver.DecodeString(678239437);
		this.detailsPanel.Text = null;
		// 
		// FinAccountChoice
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.detailsPanel);
		this.Controls.Add(this.AccountLabel);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.AccountComboBox);
		this.Controls.Add(this.OkButton);
		this.Controls.Add(this.CancelButton);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "FinAccountChoice";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FinAccountChoice_FormClosing);
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion

	#region "Getter"
	/// <summary>
	/// Null after Cancel or when nothing was selected.
	/// </summary>
	public Guid? GetSelectedAccountId()
	{
		return m_SelID;
	}
	#endregion

	#region "Eventverarbeitung"
	// Wir fangen die Events ab - ansonsten wird die Eingabe natürlich nicht gelesen
	private void FinAccountChoice_FormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
	{
		// The selection is read while the form closes, and only for OK. The OK and Cancel buttons
		// set DialogResult themselves, so it is already known here.
		if (DialogResult == System.Windows.Forms.DialogResult.OK && AccountComboBox.SelectedItem != null)
		{
			// Daten zurückgeben
			m_SelID = ((NamedValue<Guid>)AccountComboBox.SelectedItem).GetValue();
		}
		return;
	}
	#endregion


}
#endregion

#region "TagTextBox"
// Ein spezielles TextBox-Control zur Verfügung stellt das Autocompletion einen anderen Wert
// vorschlägt. Diese Autocompletions beziehen sich auf eine Liste in den String mit Kommas getrennt
// werden. Die jeweilige Änderung in der Eingabe wird erkannt und via Popup ein Wert im Autocompletion-Menü
// zum Autocompleten angezeigt.
public sealed class TagTextBox : TextBox
{
	private SuggestionPopup _container;
	private SuggestionListControl _controller;

	// Flag for suppressing events
	private bool m_bSuppressTextEvents;

	// Setupmethode für das Control.
	public void SetUpSuggestions()
	{
		// settings for autcompleted strings
		this.KeyDown += tbMain_KeyDown;

		// Event Handler wenn der Text im Textfeld sich ändern sollen
		this.TextChanged += delegate(object sender2, System.EventArgs e2)
	   {
		   // Suppress raising this event
		   if(m_bSuppressTextEvents)
			   return;

		   // The handlers use _container and _controller, so SetUpSuggestions must run before any
		   // text change or key press reaches the box.
		   string SearchToken = String.Empty;

		   // get current text
		   string[] source = GetTextCategories();
		   int currentPos = this.SelectionStart;

		   // find current token during typing
		   int currentToken = FindCurrentToken(source, currentPos);
		   // Cursor offset inside the current token. For "ab,cd" with the cursor at 4, the token
		   // is 1, the previous length is 3 (2 plus the comma), charsLeft is 1 and the search text
		   // is "c".
		   int charsLeft = currentPos - FindLengthOfPreviousTokens(source, currentToken);

		   // find query string
		   if (charsLeft <= source[currentToken].Length)
			   SearchToken = source[currentToken].Substring(0, charsLeft);

		   // search the list of items
		   _controller.FilterItems(SearchToken.Trim());
		   _container.Height = _controller.GetListHeight();
		   _container.Width = this.Width;
		   // The popup is shown only when the filter leaves entries, otherwise it is closed.
		   if (_controller.GetItemCount() > 0)
		   {
			   _container.ShowBelow(this);
			   return;
		   }
		   _container.Close();
	   };

		// event handler for losing focus, hide menu
		this.Leave += delegate(object sender2, System.EventArgs e2)
	   {
		   _container.Close();
	   };

		// controller for searching and displaying the items
		_container = new SuggestionPopup(_controller = new SuggestionListControl());

		// Übernahme des Vorschlags, wenn ein Eintrag angeklickt wird
		_controller.AddItemClicked(new EventHandler(_controller_ItemSelected));

		// Follows the system setting for combo box animation.
		if (SystemInformation.IsComboBoxAnimationEnabled)
		{
			_container.SetShowingAnimation(PopupAnimation.Slide | PopupAnimation.TopToBottom);
			_container.SetHidingAnimation(PopupAnimation.Slide | PopupAnimation.BottomToTop);
		}
		else
		{
			_container.SetHidingAnimation(PopupAnimation.None);
			_container.SetShowingAnimation(PopupAnimation.None);
		}
		// The popup neither closes on its own nor takes focus, so typing continues in the text
		// box. It is closed explicitly on Leave, Escape, a finished selection or an empty match
		// list.
		_container.AutoClose = false;
		_container.SetFocusOnOpen(false);
	}

	// Tab wird als Eingabe behandelt, solange ein Vorschlag angezeigt und ausgewählt ist.
	protected override System.Boolean IsInputKey(Keys keyData)
	{
		Keys keys = keyData;
		if (keys == Keys.Tab)
			return _container.Visible && !String.IsNullOrEmpty(_controller.GetSelectedText());
		return base.IsInputKey(keyData);
	}

	// wenn ein item in der popup liste angeklickt wird
	private void _controller_ItemSelected(object sender, EventArgs e)
	{
		SelectCurrentValue(true);
	}

	// NextKey-Behandler
	private void tbMain_KeyDown(Object sender, KeyEventArgs e)
	{
		// Comma accepts a suggestion only under the same condition as Tab. Otherwise it is typed
		// as a normal character.
		bool isOemComma = e.KeyCode == Keys.Oemcomma && _container.Visible && !String.IsNullOrEmpty(_controller.GetSelectedText());
		if (e.KeyCode == Keys.Down)
		{
			// show suggest menu if not already visible
			if (!_container.Visible)
				_container.ShowBelow(this);

			// navigate menu
			_controller.SelectNext();

			// mark key as handled
			e.Handled = true;
		}
		else if (e.KeyCode == Keys.Up)
		{
			// show suggest menu if not already visible
			if (!_container.Visible)
				_container.ShowBelow(this);

			// navigate menu
			_controller.SelectPrevious();

			// mark key as handled
			e.Handled = true;
		}
		else if (e.KeyCode == Keys.Next)
		{
			// show suggest menu if not already visible
			if (!_container.Visible)
				_container.ShowBelow(this);

			// navigate menu
			_controller.PageDown();

			// mark key as handled
			e.Handled = true;
		}
		else if (e.KeyCode == Keys.Prior)
		{
			// show suggest menu if not already visible
			if (!_container.Visible)
				_container.ShowBelow(this);

			// navigate menu
			_controller.PageUp();

			// mark key as handled
			e.Handled = true;
		}
		else if (e.KeyCode == Keys.Tab || e.KeyCode == Keys.Return || isOemComma)
		{
			// only select when menu is visible
			if (!_container.Visible)
				return;

			// select item
			SelectCurrentValue(!isOemComma);

			// mark key as handled
			e.Handled = true;
			// Without this, the accepting key would also be inserted into the text after the
			// replacement.
			e.SuppressKeyPress = true;
		}
		else if (e.KeyCode == Keys.Escape)
		{
			// hide menu
			_container.Close();

			// mark key as handled
			e.Handled = true;
			e.SuppressKeyPress = true;
		}
	}

	// Liefert ein String-Array zurück welches alle eingegebenen Einträge im Textbereich
	// wiederspiegelt.
	private string[] GetTextCategories()
	{
		// Split keeps empty entries, so token indices stay aligned with the comma positions the
		// cursor arithmetic relies on.
		return this.Text.Split(new[] { ',' });
	}

	// Sucht den aktuell fokussierten Textbereich anhand der Positionsangabe des Cursors heraus.
	// Ein Textbereich ist durch Kommata voneinander getrennt. Jeder Textbereich enthält ohne die Kommata alle
	// bisherigen Zeichen des Textbereichs.
	private int FindCurrentToken(string[] cur, int pos)
	{
		int currentStart = 0;

		// Find current token
		for (int i = 0; i < cur.Length; i++)
		{
			// The +1 counts the comma after each token, so a cursor directly before a comma still
			// belongs to the token on its left. For "ab,cd", positions 0 to 2 give token 0.
			currentStart += cur[i].Length + 1;
			if (pos < currentStart)
				return i;
		}

		// Reached only when pos lies past the end of the text, because the token lengths plus
		// commas add up to the text length plus one.
		return 0;
	}

	// Sucht bei einem übergebenen Cursor-Wert im Text die Anzahl der bisher eingegebenen Zeichen heraus.
	private int FindLengthOfPreviousTokens(string[] source, int pos)
	{
		int previousLength = 0;
		for (int i = 0; i < pos; i++)
		{
			// A single token has no separating comma, so only its length counts.
			if (source.Length == 1)
				previousLength += source[i].Length;
			else
				previousLength += source[i].Length + 1;
		}
		return previousLength;
	}

	// selektiere das aktuelle Item und füge das Resultat an die Textstelle des Curser im Tag-Feld ein.
	private void SelectCurrentValue(bool fClosePopup)
	{
		// Liefert den manipulierte Eintrag der Liste.
		string currentLineText = _controller.GetSelectedText();

		// Source tokens
		string[] source = GetTextCategories();

		// Index des aktuell bearbeiteten Textblocks holen
		int currentPos = this.SelectionStart;
		int currentToken = FindCurrentToken(source, currentPos);

		// Pro Token wird 1 hinzugefügt
		source[currentToken] = (currentToken > 0 ? " " : String.Empty) + currentLineText + (!fClosePopup ? ", " : String.Empty);

		// Die neue Cursorstelle bestimmen, dabei die bisherig in der Positionierung addierten Token abziehen.
		int newPos = FindLengthOfPreviousTokens(source, currentToken + 1);

		// Einfügen des Tokens im Textbereich mit jeweiligem abschließenden Komma.
		// Danach Cursor auf die neue Position setzen.
		this.Text = String.Join(",", source);
		this.SelectionStart = newPos;
		this.SelectionLength = 0;

		// close popup
		if (fClosePopup)
			_container.Close();
	}

	// Setzt ein Source-List-Collection als Standardauswahl. Diese wird angezeigt wenn im leeren
	// Textfeld ein Enter gedrückt wird.
	public void SetAutoCompleteSource(AutoCompleteStringCollection value)
	{
		// Refiltering with an empty string makes the whole new source the current list.
		_controller.suggestions = value;
		_controller.FilterItems(String.Empty);
	}

	// Setzt den String für das bearbeitete Feld im Textfeld.
	internal void SetTags(StringCollection value)
	{
		// Set Shallow-Property
		m_bSuppressTextEvents = true;

		// String 
		string[] strArray = new string[value.Count];
		value.CopyTo(strArray, 0);

		// Combine the strings
		this.Text = String.Join(", ", strArray);

		// TextChanged fires while Text is assigned, so the flag must stay set until after that
		// assignment. Programmatic text then never opens the popup.
		m_bSuppressTextEvents = false;
	}

	// Clears list context
	public void ClearTags()
	{
		// Disable event raising
		m_bSuppressTextEvents = true;

		// Clear the text
		this.Clear();

		// Resets the filter so the full suggestion list is available again for the empty field.
		_controller.FilterItems(string.Empty);

		m_bSuppressTextEvents = false;
	}

	// Liefert un Erstellt aus dem angetippten Text-Eingaben ein StringCollection
	internal StringCollection GetTagCollection()
	{
		// Tokens are trimmed, and empty ones are dropped. Duplicates keep only their first
		// occurrence, compared case-sensitively. ", a, b,,a " gives "a", "b".
		StringCollection fillSource = new StringCollection();

		// Create array of tokens, trim them and remove empties
		foreach (string strItem in this.Text.Split(new[] {','}))
			if (!String.IsNullOrEmpty(strItem.Trim()) && !fillSource.Contains(strItem.Trim()))
				fillSource.Add(strItem.Trim());
		return fillSource;
	}
}
#endregion
