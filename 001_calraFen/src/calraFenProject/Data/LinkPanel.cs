/*
 * Shows a panel with a cost link, a usage label and a small "?" link, and forwards clicks on the
 * two links to handlers registered through the Add and Remove methods. Clicking _costs invokes the
 * first pair's handlers, clicking the electCash link invokes the second pair's, and the usage
 * label has no click. Handler lists are updated atomically with a compare-and-swap loop, and the
 * paint handler draws an icon and a bottom rule.
 */
using calraFen;
public sealed class LinkPanel : System.Windows.Forms.UserControl
{
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.EventHandler electCashHandler;
    /// <summary>
    /// Invoked when the electCash link is clicked, while electCashHandler is invoked for the _costs
    /// link.
    /// </summary>
    private System.EventHandler usageHandler;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.LinkLabel _costs;
    private System.Windows.Forms.Label usage;
    private System.Windows.Forms.LinkLabel electCash;

    public LinkPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// the elect cash label click
    /// </summary>
    public void AddFirstLinkClicked(System.EventHandler e)
    {
        System.EventHandler handler2;
        System.EventHandler handler = this.electCashHandler;
        // Compare-and-swap loop: the combined delegate is stored only if the field still holds the
        // value read; if another thread changed it meanwhile, CompareExchange returns that newer
        // value and the loop retries with it.
        do
        {
            handler2 = handler;
            System.EventHandler handler3 = (System.EventHandler)System.Delegate.Combine(handler2, e);
            handler = System.Threading.Interlocked.CompareExchange(ref this.electCashHandler, handler3, handler2);
        }
        while (handler != handler2);
    }

    /// <summary>
    /// the elect cash label click
    /// </summary>
    public void RemoveFirstLinkClicked(System.EventHandler e)
    {
        System.EventHandler handler2;
        System.EventHandler handler = this.electCashHandler;
        do
        {
            handler2 = handler;
            // Delegate.Remove drops the last occurrence of e; if e is not registered, the list
            // stays as it was.
            System.EventHandler handler3 = (System.EventHandler)System.Delegate.Remove(handler2, e);
            handler = System.Threading.Interlocked.CompareExchange(ref this.electCashHandler, handler3, handler2);
        }
        while (handler != handler2);
    }

    /// <summary>
    /// the usage label click
    /// </summary>
    public void AddSecondLinkClicked(System.EventHandler e)
    {
        System.EventHandler handler2;
        System.EventHandler handler = this.usageHandler;
        do
        {
            handler2 = handler;
            System.EventHandler handler3 = (System.EventHandler)System.Delegate.Combine(handler2, e);
            // Same atomic update as for the first pair, applied to usageHandler.
            handler = System.Threading.Interlocked.CompareExchange(ref this.usageHandler, handler3, handler2);
        }
        while (handler != handler2);
    }

    /// <summary>
    /// the usage label click
    /// </summary>
    public void RemoveSecondLinkClicked(System.EventHandler e)
    {
        System.EventHandler handler2;
        System.EventHandler handler = this.usageHandler;
        do
        {
            handler2 = handler;
            System.EventHandler handler3 = (System.EventHandler)System.Delegate.Remove(handler2, e);
            handler = System.Threading.Interlocked.CompareExchange(ref this.usageHandler, handler3, handler2);
        }
        while (handler != handler2);
    }

    /// <summary>
    /// Displayed cost text
    /// </summary>
    public string GetFirstLinkText()
    {
        // Reads the _costs link, whose clicks go to the first pair's handlers.
        return _costs.Text;
    }

    /// <summary>
    /// Displayed cost text
    /// </summary>
    public void SetFirstLinkText(string e)
    {
        _costs.Text = e;
    }

    /// <summary>
    /// Displayed usage text
    /// </summary>
    public string GetDetailText()
    {
        // Reads the plain usage label, not the "?" link.
        return usage.Text;
    }

    /// <summary>
    /// Displayed usage text
    /// </summary>
    public void SetDetailText(string e)
    {
        usage.Text = e;
    }

    private void _panel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
        // The icon is drawn without scaling from the panel's left edge, starting 3 pixels above
        // the top.
        e.Graphics.DrawIconUnstretched(ResourceStrings2.LocalizedIcon011(), new System.Drawing.Rectangle(0, -3, Width, Height + 3));

        // A one-pixel rule along the bottom row runs from the _costs link's left edge to the right
        // padding, in a theme color.
        e.Graphics.DrawLine(new System.Drawing.Pen(new System.Drawing.SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)), _costs.Left, Height - 1, Width - Padding.Right, Height - 1);
    }

    /// <summary>
    /// Forwards the event for the electCash label
    /// </summary>
    private void _electCash_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        // Clicks are dropped when no handler is registered; subscribers get the panel as sender
        // and empty event args.
        if (electCashHandler != null)
        {
            electCashHandler(this, new System.EventArgs());
        }
    }

    /// <summary>
    /// Forwards the event for the usage label
    /// </summary>
    private void _usage_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        // Reached from the "?" link, since only that link is wired to this method.
        if (usageHandler != null)
        {
            usageHandler(this, new System.EventArgs());
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this._costs = new System.Windows.Forms.LinkLabel();
        this.usage = new System.Windows.Forms.Label();
        this.electCash = new System.Windows.Forms.LinkLabel();
        this.SuspendLayout();
        // 
        // _costs
        // 
        this._costs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this._costs.AutoEllipsis = true;
        this._costs.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
        this._costs.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(146)))));
        this._costs.Location = new System.Drawing.Point(12, 0);
        this._costs.Name = "_costs";
        this._costs.Size = new System.Drawing.Size(135, 16);
        this._costs.TabIndex = 0;
        this._costs.TabStop = true;
        this._costs.Text = "linkLabel1";
        this._costs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._electCash_LinkClicked);
        // 
        // usage
        // 
        this.usage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                    | System.Windows.Forms.AnchorStyles.Right)));
        this.usage.AutoEllipsis = true;
        this.usage.Location = new System.Drawing.Point(12, 15);
        this.usage.Name = "_crecal";
        this.usage.Size = new System.Drawing.Size(117, 16);
        this.usage.TabIndex = 1;
        this.usage.Text = "_crecal";
        // 
        // electCash
        // 
        this.electCash.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.electCash.AutoEllipsis = true;
        this.electCash.AutoSize = true;
        this.electCash.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
        this.electCash.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(146)))));
        this.electCash.Location = new System.Drawing.Point(135, 15);
        this.electCash.Name = "_compare";
        this.electCash.Size = new System.Drawing.Size(12, 13);
        this.electCash.TabIndex = 2;
        this.electCash.TabStop = true;
        this.electCash.Text = "?";
        this.electCash.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._usage_LinkClicked);
        // 
        // LinkPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.electCash);
        this.Controls.Add(this.usage);
        this.Controls.Add(this._costs);
        this.Margin = new System.Windows.Forms.Padding(0);
        this.Name = "IndicatorPanel";
        this.Size = new System.Drawing.Size(150, 32);
        this.Paint += new System.Windows.Forms.PaintEventHandler(this._panel_Paint);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
