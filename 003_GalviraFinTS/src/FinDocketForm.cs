/*
 * Shows the progress of an online-banking job in a two-tab window: an "Ablauf" list of icon-tagged
 * messages and a read-only "Trace" log, with a close button and a cancel button. A private state
 * field drives the window. InitDocket resets it to Ready, ShowDocket shows it as Running, Cancel
 * moves Running to Cancelled, and Finish moves Running or Cancelled to Finished, after which the
 * close button hides it back to Ready. Public methods reject Closed with ObjectDisposedException
 * and a wrong state with InvalidOperationException. Cancel, Append and the trace methods marshal
 * worker-thread calls onto the UI thread with Invoke.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;


namespace Galvira.FinTS.Online
{
public class FinDocketForm : Form,IFinDocket
{
//-- Constructor.

public                  FinDocketForm                   ()
    : this("HBCI/FinTS Online-Banking")
{
}

public                  FinDocketForm                   (string
                                                            sCaption)
{
    this._InitializeComponent(sCaption);
    // Reading Handle forces the window handle to exist at once. Without a handle, InvokeRequired
    // reports false, and calls arriving from another thread before the first Show would touch the
    // controls directly.
    IntPtr handle = this.Handle; // Create handle NOW.
}

//-- Initialization.

private void            _InitializeComponent            (string
                                                            sCaption)
{
    // The order here fixes the indices: Success 0, Info 1, Warning 2, Critical 3. _Append casts
    // the FinDocketIcon value straight to this index, so the enum's numbers must follow the same
    // order.
    ImageList aStateImageList = new ImageList();
    aStateImageList.ColorDepth = ColorDepth.Depth32Bit;
    aStateImageList.ImageSize = new Size(16,16);
    aStateImageList.Images.Add(_LoadIcon("Success.ico"));
    aStateImageList.Images.Add(_LoadIcon("Info.ico"));
    aStateImageList.Images.Add(_LoadIcon("Warning.ico"));
    aStateImageList.Images.Add(_LoadIcon("Critical.ico"));

    m_aTabControl = new TabControl();
    m_aDocketTabPage = new TabPage();
    m_aDocketListView = new ListView();
    m_aTraceTabPage = new TabPage();
    m_aTraceTextBox = new TextBox();
    m_aFinishButton = new Button();
    m_aCancelButton = new Button();
    m_aTabControl.SuspendLayout();
    m_aDocketTabPage.SuspendLayout();
    m_aTraceTabPage.SuspendLayout();
    this.SuspendLayout();
    // 
    // Docket form
    // 
    this.Font = FinUI.FormFont;
    this.ForeColor = FinUI.FormTextColor;
    this.BackColor = FinUI.CommandPanelColor;
    this.FormBorderStyle = FormBorderStyle.Sizable;
    // With no control box there is no title-bar close, so the window is left only through the two
    // buttons, whose handlers keep the state field in step.
    this.ControlBox = false;
    this.ShowInTaskbar = false;
    this.Text = sCaption;
    this.SizeGripStyle = SizeGripStyle.Hide;
    this.ClientSize = new Size(440,328);
    this.MinimumSize = new Size(240,100);
    // Enter and Escape press the close and cancel buttons. Because both buttons have DialogResult
    // None, a press only runs their Click handlers and never sets the form's DialogResult.
    this.AcceptButton = m_aFinishButton;
    this.CancelButton = m_aCancelButton;
    this.StartPosition = FormStartPosition.CenterParent;
    // 
    // m_aFinishButton
    // 
    m_aFinishButton.DialogResult = DialogResult.None;
    // 
    // m_aCancelButton
    // 
    m_aCancelButton.DialogResult = DialogResult.None;
    // 
    // m_aTabControl
    // 
    m_aTabControl.Bounds =
        new Rectangle(8,8,424,280);
    m_aTabControl.Anchor =
        AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
    // 
    // m_aDocketTabPage
    // 
    m_aDocketTabPage.Text = "Ablauf";
    m_aDocketTabPage.BackColor = FinUI.FormFillColor;
    m_aDocketTabPage.Bounds =
        new Rectangle(4,22,416,254);
    // 
    // m_aTraceTabPage
    // 
    m_aTraceTabPage.Text = "Trace";
    m_aTraceTabPage.BackColor = FinUI.FormFillColor;
    m_aTraceTabPage.Bounds =
        new Rectangle(4,22,416,254);
    // 
    // m_aDocketListView
    // 
    m_aDocketListView.Font = FinUI.FormFont;
    m_aDocketListView.HeaderStyle = ColumnHeaderStyle.None;
    m_aDocketListView.View = View.Details;
    m_aDocketListView.SmallImageList = aStateImageList;
    m_aDocketListView.Bounds =
        new Rectangle(0,0,416,254);
    m_aDocketListView.Dock =
        DockStyle.Fill;
    m_aDocketListView.Columns.Add("",380,HorizontalAlignment.Left);
    // 
    // m_aTraceTextBox
    // 
    m_aTraceTextBox.Font = FinUI.FormFont;
    m_aTraceTextBox.Multiline = true;
    m_aTraceTextBox.ScrollBars = ScrollBars.Vertical;
    m_aTraceTextBox.ReadOnly = true;
    m_aTraceTextBox.Bounds =
        new Rectangle(0,0,416,254);
    m_aTraceTextBox.Dock =
        DockStyle.Fill;
    // 
    // m_aFinishButton
    // 
    m_aFinishButton.Font = FinUI.FormFont;
    m_aFinishButton.FlatStyle = FlatStyle.System;    
    m_aFinishButton.Text = "Schließen";
    m_aFinishButton.Bounds =
        new Rectangle(248,296,88,24);
    m_aFinishButton.Anchor =
        AnchorStyles.Bottom|AnchorStyles.Right;
    // 
    // m_aCancelButton
    // 
    m_aCancelButton.Font = FinUI.FormFont;
    m_aCancelButton.FlatStyle = FlatStyle.System;    
    m_aCancelButton.Text = "Abbrechen";
    m_aCancelButton.Bounds =
        new Rectangle(344,296,88,24);
    m_aCancelButton.Anchor =
        AnchorStyles.Bottom|AnchorStyles.Right;
    // Child and parent relationships.
    m_aTabControl.Parent = this;
    m_aDocketTabPage.Parent = m_aTabControl;
    m_aTraceTabPage.Parent = m_aTabControl;
    m_aDocketListView.Parent = m_aDocketTabPage;
    m_aTraceTextBox.Parent = m_aTraceTabPage;
    m_aFinishButton.Parent = this;
    m_aCancelButton.Parent = this;
    // Resume layout.
    m_aTabControl.ResumeLayout(false);
    m_aDocketTabPage.ResumeLayout(false);
    m_aTraceTabPage.ResumeLayout(false);
    this.ResumeLayout(false);
    // Events.
    m_aFinishButton.Click += new EventHandler(FinishButton_Click);
    m_aCancelButton.Click += new EventHandler(CancelButton_Click);
}

//-- State.

public FinDocketState   State
{
    get
    {
        return(m_nState);
    }
}

//-- Public.

public void             InitDocket                      (string
                                                            sHeading)
{
    // Only Null or Ready pass, so a docket that is running or finished must first go back to
    // Ready, as _Hide does, before it is reused. Both tabs are then cleared and the message tab is
    // selected.
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    else if (m_nState!=FinDocketState.Null &&
        m_nState!=FinDocketState.Ready)
            throw new InvalidOperationException();
    m_aDocketListView.Items.Clear();
    m_aTraceTextBox.Text = null;
    m_aTabControl.SelectedIndex = 0;
    this.Text = sHeading;
    _SwitchToState(FinDocketState.Ready);
}

public void             ShowDocket                      ()
{
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    else if (m_nState!=FinDocketState.Ready)
        throw new InvalidOperationException();
    // The state switches before Show, so the buttons already match Running when the window
    // appears. Reading Handle afterwards makes sure Invoke has a window to post to.
    _SwitchToState(FinDocketState.Running);
    base.Show();
    IntPtr handle = this.Handle; // Make sure the handle exists.
}

public void             HideDocket                      ()
{
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    else if ((m_nState&FinDocketState.Visible)==0)
        throw new InvalidOperationException();
    _Hide();
}

public void             Finish                          ()
{
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    else if ((m_nState&(FinDocketState.Running|
        FinDocketState.Cancelled))==0)
            throw new InvalidOperationException();
    _Append(FinDocketIcon.Info,
        "Klicken Sie jetzt auf [Schließen]");
    _SwitchToState(FinDocketState.Finished);
}

public void             Cancel                          ()
{
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    else if (m_nState!=FinDocketState.Running)
        throw new InvalidOperationException();
    // Allowed only while Running. From a worker thread, the switch runs on the UI thread through
    // Invoke, which blocks until _Cancel has returned.
    if (this.InvokeRequired)
        this.Invoke(new MethodInvoker(Delegate_Cancel));
    else
        _Cancel();
}

public void             Append                          (FinDocketIcon
                                                            nIcon,
                                                        string
                                                            sText)
{
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    else if ((m_nState&FinDocketState.Visible)==0)
        throw new InvalidOperationException();
    // MethodInvoker takes no arguments, so icon and text are parked in fields that Delegate_Append
    // reads on the UI thread. Invoke waits for it before this method returns.
    if (this.InvokeRequired)
    {
        m_nAppendScriptIcon = nIcon;
        m_sAppendScriptText = sText;
        this.Invoke(new MethodInvoker(Delegate_Append));
    }
    else
        _Append(nIcon,sText);
}

public void             TraceAppend                     (string
                                                            sText)
{
    // Unlike Append, tracing needs no Visible state, so trace text can be collected while the
    // window is hidden, for example between InitDocket and ShowDocket.
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    if (this.InvokeRequired)
    {
        m_sTraceText = sText;
        this.Invoke(new MethodInvoker(Delegate_Trace));
    }
    else
        _Trace(sText);
}

public void             TraceAppendLine                 (string
                                                            sText)
{
    if (m_nState==FinDocketState.Closed)
        throw new ObjectDisposedException("FinDocketForm");
    sText += Environment.NewLine;
    if (this.InvokeRequired)
    {
        m_sTraceText = sText;
        this.Invoke(new MethodInvoker(Delegate_Trace));
    }
    else
        _Trace(sText);
}

//-- FinishButton.

private void            FinishButton_Click              (object
                                                            aSender,
                                                        EventArgs
                                                            aEventArgs)
{
    // Closing hides the form instead of disposing it and returns it to Ready, so InitDocket can
    // reuse the same window.
    _Hide();
}

//-- Private.

private void            Delegate_Cancel                 ()
{
    _Cancel();
}

private void            Delegate_Append                 ()
{
    _Append(m_nAppendScriptIcon,
        m_sAppendScriptText);
}

private void            Delegate_Trace                  ()
{
    _Trace(m_sTraceText);
}

private void            _Hide                           ()
{
    _SwitchToState(FinDocketState.Ready);
    base.Hide();
}

private void            CancelButton_Click              (object
                                                            aSender,
                                                        EventArgs
                                                            aEventArgs)
{
    // Runs _Cancel directly on the UI thread. The button is disabled in Cancelled, Finished and
    // Closed, so a second click cannot repeat it.
    _Cancel();
}

private void            _Cancel                         ()
{
    // Cancelled disables both buttons, so the window has no enabled button until the worker calls
    // Finish.
    _SwitchToState(FinDocketState.Cancelled);
    _Append(FinDocketIcon.Info,
        "Vorgang wird abgebrochen. Bitte warten...");
}

private void            _Append                         (FinDocketIcon
                                                            nIcon,
                                                        string
                                                            sText)
{
    ListViewItem aItem = new ListViewItem(sText,(int)nIcon);
    m_aDocketListView.Items.Add(aItem);
    // Width -1 makes the ListView size the column to its longest item, so long messages are not
    // cut off. EnsureVisible then scrolls the newest line into view.
    m_aDocketListView.Columns[0].Width = -1;
    m_aDocketListView.EnsureVisible(m_aDocketListView.Items.Count-1);
}

private void            _Trace                          (string
                                                            sText)
{
    m_aTraceTextBox.AppendText(sText);
    // SelectionStart is clamped to the text length, so Int32.MaxValue puts the caret after the
    // last character and keeps the newest trace text in view.
    m_aTraceTextBox.SelectionStart = Int32.MaxValue;
}

private void            _SwitchToState                  (FinDocketState
                                                            nNewState)
{
    if (nNewState!=m_nState)
    {
        // Ready and Running enable only cancel, Cancelled and Closed enable neither, and Finished
        // enables only close. An unchanged state skips all of this, including Activate.
        switch (nNewState)
        {
        case FinDocketState.Ready:
            m_aFinishButton.Enabled = false;
            m_aCancelButton.Enabled = true;
            break;
        case FinDocketState.Running:
            m_aFinishButton.Enabled = false;
            m_aCancelButton.Enabled = true;
            m_aDocketListView.Select();
            break;
        case FinDocketState.Cancelled:
            m_aFinishButton.Enabled = false;
            m_aCancelButton.Enabled = false;
            break;
        case FinDocketState.Finished:
            m_aFinishButton.Enabled = true;
            m_aCancelButton.Enabled = false;
            m_aFinishButton.Select();
            break;
        case FinDocketState.Closed:
            m_aFinishButton.Enabled = false;
            m_aCancelButton.Enabled = false;
            break;
        }
        m_nState = nNewState;
        this.Activate();
    }
}

private static Icon     _LoadIcon                       (string
                                                            sName)
{
    // Resources are looked up as "Galvira.FinTS.Online." plus the file name, so each icon must be
    // embedded under exactly that name. It is read at 16×16 to match the image list.
    Assembly aAssembly =
        Assembly.GetExecutingAssembly();
    System.IO.Stream aStream =
        aAssembly.GetManifestResourceStream(
            "Galvira.FinTS.Online."+sName);
    return(new Icon(aStream,16,16));
}

private FinDocketState  m_nState;
/// <summary>
/// Hand-over fields: the calling thread writes them just before Invoke, and the Delegate_ methods
/// read them on the UI thread.
/// </summary>
private FinDocketIcon   m_nAppendScriptIcon;
private string          m_sAppendScriptText;
private string          m_sTraceText;

private TabControl      m_aTabControl;
private TabPage         m_aDocketTabPage;
private ListView        m_aDocketListView;
private TabPage         m_aTraceTabPage;
private TextBox         m_aTraceTextBox;
private Button          m_aFinishButton;
private Button          m_aCancelButton;
}
}
