/*
 * Lets the user edit a FilterDefinition in a modal, four-page dialog driven by ShowEditor. The
 * dialog works on a copy of the caller's definition and uses a second definition as a template
 * that lists every choice. Pages 0, 1 and 2 show the template's include rules, accepted values and
 * exclude rules as a checklist. Ticking or clearing a row changes the copy at once. The last page
 * holds the name and three flags, which are written back only in apply_click.
 */
using calraFen;
using System;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// Der Dialog zur Bearbeitung einer Filterdefinition
/// </summary>
public sealed class OptionsDialog : System.Windows.Forms.Form
{
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Button bt_cancel;
	private System.Windows.Forms.Button bt_prev;
	private System.Windows.Forms.Button bt_next;
	private System.Windows.Forms.Button bt_apply;
	private System.Windows.Forms.Label lb_header;
	private System.Windows.Forms.Label lb_head2;
	private System.Windows.Forms.Panel pn_list;
	private System.Windows.Forms.ListView li_options;
	private System.Windows.Forms.ColumnHeader column1;
	private System.Windows.Forms.Label lb_head3;
	private System.Windows.Forms.Panel pn_detail;
	private System.Windows.Forms.Panel pn_date;
	private System.Windows.Forms.TextBox te_search;
	private System.Windows.Forms.CheckBox cb_isregexp;
	private System.Windows.Forms.Label lb_info1;
	private System.Windows.Forms.Label lb_regexpgift;
	private System.Windows.Forms.Label lb_regexp;
	private System.Windows.Forms.Label lb_theathing;
	private System.Windows.Forms.Panel pn_editbox;
	private System.Windows.Forms.CheckBox cb_date_max;
	private System.Windows.Forms.CheckBox cb_date_min;

	/// <summary>
	/// Helper built around pn_editbox. It is rebuilt from _arg after every page change and every
	/// check change, so it always shows the current working copy.
	/// </summary>
	private LinkListPanel _state;

	/// <summary>
	/// Current page. The values 0 to 2 are the list pages, and any other value shows the name and
	/// flag page. ShowEditor does not reset it, so a reused dialog reopens on the last page shown.
	/// </summary>
	private int _page = 0;

	/// <summary>
	/// Working copy that the dialog edits. It is a clone, or a new definition, so the caller's
	/// object is never changed, even when the user cancels.
	/// </summary>
	private FilterDefinition _arg = null;
	/// <summary>
	/// Template passed as original. Its entries fill the checklists and become the Tag of each row.
	/// </summary>
	private FilterDefinition _defarg;

	/// <summary>
	/// Erstellung des Dialoges
	/// </summary>
	public OptionsDialog()
	{
		// Auslegung der Komponenten auf dem Dialog
		this.InitializeComponent();

		// Must run after InitializeComponent, because pn_editbox does not exist before that call.
		_state = new LinkListPanel( this, pn_editbox );
	}

	/// <summary>
	///  Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// components is disposed only when disposing is true. Finalizer calls must not touch other
		// managed objects.
		if( disposing && components != null )
		{
			components.Dispose();
		}
		base.Dispose( disposing );
	}

	/// <summary>
	/// Initialisierung der Komponenten auf dem Dialog
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDialog));
		this.bt_cancel = new System.Windows.Forms.Button();
		this.bt_prev = new System.Windows.Forms.Button();
		this.bt_next = new System.Windows.Forms.Button();
		this.bt_apply = new System.Windows.Forms.Button();
		this.lb_header = new System.Windows.Forms.Label();
		this.lb_head2 = new System.Windows.Forms.Label();
		this.pn_list = new System.Windows.Forms.Panel();
		this.lb_head3 = new System.Windows.Forms.Label();
		this.li_options = new System.Windows.Forms.ListView();
		this.column1 = new System.Windows.Forms.ColumnHeader();
		this.pn_detail = new System.Windows.Forms.Panel();
		this.pn_editbox = new System.Windows.Forms.Panel();
		this.pn_date = new System.Windows.Forms.Panel();
		this.cb_date_max = new System.Windows.Forms.CheckBox();
		this.cb_date_min = new System.Windows.Forms.CheckBox();
		this.te_search = new System.Windows.Forms.TextBox();
		this.cb_isregexp = new System.Windows.Forms.CheckBox();
		this.lb_info1 = new System.Windows.Forms.Label();
		this.lb_regexpgift = new System.Windows.Forms.Label();
		this.lb_regexp = new System.Windows.Forms.Label();
		this.lb_theathing = new System.Windows.Forms.Label();
		this.pn_list.SuspendLayout();
		this.pn_detail.SuspendLayout();
		this.pn_date.SuspendLayout();
		this.SuspendLayout();
		// 
		// bt_cancel
		// 
		resources.ApplyResources(this.bt_cancel, "bt_cancel");
		this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.bt_cancel.Name = "bt_cancel";
		this.bt_cancel.UseVisualStyleBackColor = true;
		this.bt_cancel.Click += new System.EventHandler(this.cancel_click);
		// 
		// bt_prev
		// 
		resources.ApplyResources(this.bt_prev, "bt_prev");
		this.bt_prev.Name = "bt_prev";
		this.bt_prev.UseVisualStyleBackColor = true;
		this.bt_prev.Click += new System.EventHandler(this.prev_click);
		// 
		// bt_next
		// 
		resources.ApplyResources(this.bt_next, "bt_next");
		this.bt_next.Name = "bt_next";
		this.bt_next.UseVisualStyleBackColor = true;
		this.bt_next.Click += new System.EventHandler(this.next_click);
		// 
		// bt_apply
		// 
		resources.ApplyResources(this.bt_apply, "bt_apply");
		this.bt_apply.Name = "bt_apply";
		this.bt_apply.UseVisualStyleBackColor = true;
		this.bt_apply.Click += new System.EventHandler(this.apply_click);
		// 
		// lb_header
		// 
		resources.ApplyResources(this.lb_header, "lb_header");
		this.lb_header.Name = "lb_header";
		// 
		// lb_head2
		// 
		resources.ApplyResources(this.lb_head2, "lb_head2");
		this.lb_head2.Name = "lb_head2";
		// 
		// pn_list
		// 
		this.pn_list.Controls.Add(this.lb_head3);
		this.pn_list.Controls.Add(this.li_options);
		this.pn_list.Controls.Add(this.lb_head2);
		this.pn_list.Controls.Add(this.lb_header);
		resources.ApplyResources(this.pn_list, "pn_list");
		this.pn_list.Name = "pn_list";
		// 
		// lb_head3
		// 
		resources.ApplyResources(this.lb_head3, "lb_head3");
		this.lb_head3.Name = "lb_head3";
		// 
		// li_options
		// 
		this.li_options.CheckBoxes = true;
		this.li_options.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.column1});
		this.li_options.FullRowSelect = true;
		this.li_options.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
		this.li_options.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
        ((System.Windows.Forms.ListViewItem)(resources.GetObject("li_options.Items")))});
		resources.ApplyResources(this.li_options, "li_options");
		this.li_options.Name = "li_options";
		this.li_options.UseCompatibleStateImageBehavior = false;
		this.li_options.View = System.Windows.Forms.View.Details;
		this.li_options.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.li_options_ic);
		// 
		// column1
		// 
		resources.ApplyResources(this.column1, "column1");
		// 
		// pn_detail
		// 
		this.pn_detail.BackColor = System.Drawing.SystemColors.MenuHighlight;
		this.pn_detail.Controls.Add(this.pn_editbox);
		resources.ApplyResources(this.pn_detail, "pn_detail");
		this.pn_detail.Name = "pn_detail";
		// 
		// pn_editbox
		// 
		resources.ApplyResources(this.pn_editbox, "pn_editbox");
		this.pn_editbox.BackColor = System.Drawing.SystemColors.Window;
		this.pn_editbox.Name = "pn_editbox";
		// 
		// pn_date
		// 
		this.pn_date.Controls.Add(this.cb_date_max);
		this.pn_date.Controls.Add(this.cb_date_min);
		this.pn_date.Controls.Add(this.te_search);
		this.pn_date.Controls.Add(this.cb_isregexp);
		this.pn_date.Controls.Add(this.lb_info1);
		this.pn_date.Controls.Add(this.lb_regexpgift);
		this.pn_date.Controls.Add(this.lb_regexp);
		this.pn_date.Controls.Add(this.lb_theathing);
		resources.ApplyResources(this.pn_date, "pn_date");
		this.pn_date.Name = "pn_date";
		// 
		// cb_date_max
		// 
		resources.ApplyResources(this.cb_date_max, "cb_date_max");
		this.cb_date_max.Checked = true;
		this.cb_date_max.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cb_date_max.Name = "cb_date_max";
		this.cb_date_max.UseVisualStyleBackColor = true;
		// 
		// cb_date_min
		// 
		resources.ApplyResources(this.cb_date_min, "cb_date_min");
		this.cb_date_min.Checked = true;
		this.cb_date_min.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cb_date_min.Name = "cb_date_min";
		this.cb_date_min.UseVisualStyleBackColor = true;
		// 
		// te_search
		// 
		resources.ApplyResources(this.te_search, "te_search");
		this.te_search.Name = "te_search";
		this.te_search.Enter += new System.EventHandler(this.te_search_enter);
		// 
		// cb_isregexp
		// 
		resources.ApplyResources(this.cb_isregexp, "cb_isregexp");
		this.cb_isregexp.Checked = true;
		this.cb_isregexp.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cb_isregexp.Name = "cb_isregexp";
		this.cb_isregexp.UseVisualStyleBackColor = true;
		// 
		// lb_info1
		// 
		resources.ApplyResources(this.lb_info1, "lb_info1");
		this.lb_info1.Name = "lb_info1";
		// 
		// lb_regexpgift
		// 
		resources.ApplyResources(this.lb_regexpgift, "lb_regexpgift");
		this.lb_regexpgift.Name = "lb_regexpgift";
		// 
		// lb_regexp
		// 
		resources.ApplyResources(this.lb_regexp, "lb_regexp");
		this.lb_regexp.Name = "lb_regexp";
		// 
		// lb_theathing
		// 
		resources.ApplyResources(this.lb_theathing, "lb_theathing");
		this.lb_theathing.Name = "lb_theathing";
		// 
		// OptionsDialog
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.pn_detail);
		this.Controls.Add(this.bt_apply);
		this.Controls.Add(this.bt_next);
		this.Controls.Add(this.bt_prev);
		this.Controls.Add(this.bt_cancel);
		this.Controls.Add(this.pn_date);
		this.Controls.Add(this.pn_list);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "kAccountSearchDialog";
		this.Paint += new System.Windows.Forms.PaintEventHandler(this.kAccountSetupDialog_Paint);
		this.Load += new System.EventHandler(this.do_loaded);
		this.pn_list.ResumeLayout(false);
		this.pn_list.PerformLayout();
		this.pn_detail.ResumeLayout(false);
		this.pn_date.ResumeLayout(false);
		this.pn_date.PerformLayout();
		this.ResumeLayout(false);

	}

	/// <summary>
	/// gibt die ursprüngliche Filterdefinition zurück
	/// </summary>
	public FilterDefinition GetOriginalConfig()
	{
		return _defarg;
	}

	/// <summary>
	/// gibt die bearbeitete Filterdefinition zurück
	/// </summary>
	public FilterDefinition GetWorkingConfig()
	{
		return _arg;
	}

	/// <summary>
	/// Öffnet den Dialog zur Bearbeitung einer Filterdefinition
	/// </summary>
	/// <param name="sender">übergeordnetes Fenster</param>
	/// <param name="original">Vorlage mit allen wählbaren Einträgen</param>
	/// <param name="working">zu bearbeitende Filterdefinition oder null</param>
	public DialogResult ShowEditor( IWin32Window sender, FilterDefinition original, FilterDefinition working )
	{
		// original is required, because every list page reads its rule or value collections from
		// _defarg.
		if( original == null )
			throw new ArgumentNullException( calraFen.Resources.ExceptionNoSearchArgument );

		if( working == null )
			_arg = new FilterDefinition();
		else
			_arg = (FilterDefinition)working.Clone();

		_defarg = original;

		// The checkbox mapping here (cb_isregexp to ShowInList, cb_date_min to IsDefault,
		// cb_date_max to IsEnabled) must match apply_click exactly, or the flags swap when the
		// user saves.
		this.te_search.Text = _arg.Name;
		this.cb_isregexp.Checked = _arg.ShowInList;
		this.cb_date_min.Checked = _arg.IsDefault;
		this.cb_date_max.Checked = _arg.IsEnabled;

		// Fills the checklist before the window appears.
		this.ChangePage( _page );

		this.StartPosition = FormStartPosition.CenterParent;
		this.ShowDialog( sender );

		// This is OK only if apply_click ran. bt_cancel sets Cancel, and closing a modal form any
		// other way also yields Cancel.
		return this.DialogResult;
	}

	private void ChangePage( int n )
	{
		_page= n;

		switch( _page )
		{
			case 0:
				pn_date.Visible = false;
				pn_list.Visible = true;

				bt_prev.Enabled = false;
				bt_next.Enabled = true;

				// On the list pages pn_detail spans y 246 to 357. The last page moves its top up
				// to 198 and uses height 159, so the bottom edge stays at 357.
				pn_detail.Bounds = new Rectangle( 10, 246, 400, 111 );

				// Rows come from the template, and the tick marks come from the working copy.
				_initCriteriaList( _defarg.GetIncludeRules(), _arg.GetIncludeRules() );

				lb_header.Text = ResourceStrings2.LocalizedText205();
				lb_head2.Text = ResourceStrings2.LocalizedText196();
				lb_head3.Text = ResourceStrings2.LocalizedText197();
				break;
			case 1:
				pn_date.Visible = false;
				pn_list.Visible = true;

				bt_prev.Enabled = true;
				bt_next.Enabled = true;

				pn_detail.Bounds = new Rectangle( 10, 246, 400, 111 );

				_initActionList( _defarg.GetAcceptedValues(), _arg.GetAcceptedValues() );

				lb_header.Text = ResourceStrings2.LocalizedText204();
				lb_head2.Text = ResourceStrings2.LocalizedText198();
				lb_head3.Text = ResourceStrings2.LocalizedText199();
				break;
			case 2:
				pn_date.Visible = false;
				pn_list.Visible = true;

				bt_prev.Enabled = true;
				bt_next.Enabled = true;

				pn_detail.SetBounds( 10, 246, 400, 111 );

				_initCriteriaList( _defarg.GetExcludeRules(), _arg.GetExcludeRules() );

				lb_header.Text = ResourceStrings2.LocalizedText206();
				lb_head2.Text = ResourceStrings2.LocalizedText200();
				lb_head3.Text = ResourceStrings2.LocalizedText201();
				break;
			// Reached for page 3. The next button is disabled here, so the user cannot step past
			// this page.
			default:
				pn_date.Visible = true;
				pn_list.Visible = false;

				bt_prev.Enabled = true;
				bt_next.Enabled = false;

				pn_detail.SetBounds( 10, 198, 400, 159 );

				lb_header.Text = ResourceStrings2.LocalizedText207();
				lb_head2.Text = ResourceStrings2.LocalizedText202();
				lb_head3.Text = ResourceStrings2.LocalizedText203();
				break;
		}

		_state.Populate( _arg );
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">bt_close</param>
	/// <param name="e">non</param>
	private void cancel_click( object sender, EventArgs e )
	{
		this.Close();
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">this</param>
	/// <param name="e">non</param>
	private void kAccountSetupDialog_Paint( object sender, PaintEventArgs e )
	{
		// Draws a 2-pixel sunken rule 400 pixels wide, starting at x 12 and 10 pixels above the
		// cancel button, so it follows the buttons if the layout moves.
		ControlPaint.DrawBorder3D( e.Graphics, 12, this.bt_cancel.Top - 10, 400, 2, Border3DStyle.SunkenOuter );
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">bt_prev</param>
	/// <param name="e">non</param>
	private void prev_click( object sender, EventArgs e )
	{
		// The prev button is disabled on page 0, so the page never goes below 0 through this
		// handler.
		this.ChangePage( _page - 1 );
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">bt_next</param>
	/// <param name="e">non</param>
	private void next_click( object sender, EventArgs e )
	{
		this.ChangePage( _page + 1 );
	}

	/// <summary>
	/// Liste der Aktionen bearbeiten
	/// </summary>
	private void _initActionList( DraftCollection all, DraftCollection selected )
	{
		li_options.Items.Clear();

		LinkLabel link;
		LinkListViewItem item;

		foreach( ActionBase action in all )
		{
			link = new LinkLabel();
			link.Text = action.FormatDisplay();
			// The link starts at the index given by FindPlaceholderIndex and is as long as
			// GetDisplayText.
			link.LinkArea = new LinkArea( action.FindPlaceholderIndex(), action.GetDisplayText().Length );

			item = new LinkListViewItem( link );
			item.Tag = action;

			// Entries match by displayFormat, not by object identity. A clone in the working copy
			// therefore still ticks the template row. The tick is set before Add, while the item
			// belongs to no ListView, so li_options_ic does not run for it.
			if( selected.FindByName( action.displayFormat ) != null )
				item.Checked = true;

			li_options.Items.Add( item );
		}
	}

	/// <summary>
	/// Liste der Kriterien bearbeiten
	/// </summary>
	private void _initCriteriaList( CriteriaList all, CriteriaList selected )
	{
		li_options.Items.Clear();

		LinkLabel link;
		LinkListViewItem item;

		foreach( ComparisonFilter filter in all )
		{
			link = new LinkLabel();
			link.Text = filter.FormatDisplay();
			link.LinkArea = new LinkArea( filter.FindPlaceholderIndex(), filter.GetDisplayText().Length );

			item = new LinkListViewItem( link );
			item.Tag = filter;

			// Same matching by displayFormat as in _initActionList, applied to rules.
			if( selected.FindByName( filter.displayFormat ) != null )
				item.Checked = true;

			li_options.Items.Add( item );
		}
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">this</param>
	/// <param name="e">non</param>
	private void apply_click( object sender, EventArgs e )
	{
		// Only the name and flags are copied here. List choices were already written into _arg by
		// li_options_ic.
		_arg.Name = te_search.Text;
		_arg.IsDefault = cb_date_min.Checked;
		_arg.ShowInList = cb_isregexp.Checked;
		_arg.IsEnabled = cb_date_max.Checked;

		DialogResult = System.Windows.Forms.DialogResult.OK;
		
		this.Close();
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">li_options</param>
	/// <param name="e">Argumente</param>
	private void li_options_ic( object sender, ItemCheckEventArgs e )
	{
		// Selects and focuses the toggled row, so the row the user ticked is also the highlighted
		// one.
		li_options.SelectedItems.Clear();
		li_options.Items[e.Index].Selected = true;
		li_options.Items[e.Index].Focused = true;

		// The Tag is the template entry set by the list builders, never an entry of _arg.
		FormattedValue value = (FormattedValue)li_options.Items[e.Index].Tag;

		switch( _page )
		{
			case 0:
				if( e.NewValue == CheckState.Checked )
				{
					// Cloning keeps _arg from sharing the template object. For example, later
					// edits to the include rule must not alter _defarg.
					ComparisonFilter include = (ComparisonFilter)value.Clone();

					// This guard stops a second copy of a rule whose displayFormat is already
					// present.
					if( _arg.GetIncludeRules().FindByName( include.displayFormat ) == null )
						_arg.GetIncludeRules().Add( include );
				}
				else
					_arg.GetIncludeRules().Remove( _arg.GetIncludeRules().FindByName( value.displayFormat ) );
				break;
			case 1:
				if( e.NewValue == CheckState.Checked )
				{
					ActionBase action = (ActionBase)value.Clone();

					if( _arg.GetAcceptedValues().FindByName( action.displayFormat ) == null )
						_arg.GetAcceptedValues().Add( action );
				}
				else
					_arg.GetAcceptedValues().Remove( _arg.GetAcceptedValues().FindByName( value.displayFormat ) );
				break;
			case 2:
				if( e.NewValue == CheckState.Checked )
				{
					ComparisonFilter exclude = (ComparisonFilter)value.Clone();

					if( _arg.GetExcludeRules().FindByName( exclude.displayFormat ) == null )
						_arg.GetExcludeRules().Add( exclude );
				}
				else
					_arg.GetExcludeRules().Remove( _arg.GetExcludeRules().FindByName( value.displayFormat ) );
				break;
		}

		// Refreshes the edit panel so it shows the new set of entries.
		_state.Populate( _arg );
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">te_search</param>
	/// <param name="e">non</param>
	private void te_search_enter( object sender, EventArgs e )
	{
		// Selecting the whole name on entry lets typing replace it, not append to it.
		te_search.SelectAll();
	}

	/// <summary>
	/// Ereignismethode
	/// </summary>
	/// <param name="sender">this</param>
	/// <param name="e">Argumente</param>
	private void do_loaded( object sender, EventArgs e )
	{
		// Runs on Load, once the list control exists and before the user works with it.
		LinkListViewItem.EnableOwnerDraw( li_options );
	}
}
