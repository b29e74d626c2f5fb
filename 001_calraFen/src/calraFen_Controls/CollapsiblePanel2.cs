/*
 * A panel that paints its caption at the top left, followed by an etched horizontal line: a
 * highlight line offset by (lx, ly) drawn under a shadow line. When expandable, the caption acts
 * like a link: hovering shows a hand cursor and an underlined font, and a click toggles the height
 * between the caption height and 150. The caption size is measured only in OnPaint and stored in
 * textWidth and textHeight, which the mouse and click handlers read, so hover detection works only
 * after a paint. Every setter calls Invalidate to repaint.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

public sealed class CollapsiblePanel2 : Panel
{
    private Font cFont;
    private bool isHovered;
    private int textWidth;
    private int textHeight;
    private string caption;
    private IContainer components;
    private Color lcolor;
    private int llinethickness;
    private Color rcolor;
    private int lx;
    private int ly;
    private bool newAllowed;

    public CollapsiblePanel2()
    {

        lcolor = System.Drawing.SystemColors.ControlDark;
        llinethickness = 1;
        rcolor = System.Drawing.SystemColors.ControlLight;
        lx = 1;
        ly = 1;
        // Underlined copy of the font at construction time; later Font changes do not reach the
        // hover font.
        cFont = new Font(Font, FontStyle.Underline);

        InitializeComponent();

        // User painting with double buffering and all painting done in WM_PAINT avoids flicker;
        // ResizeRedraw repaints on every size change.
        SetStyle(ControlStyles.ContainerControl |
            ControlStyles.UserPaint |
            ControlStyles.ResizeRedraw |
            ControlStyles.SupportsTransparentBackColor |
            ControlStyles.AllPaintingInWmPaint |
            ControlStyles.DoubleBuffer, true);
        UpdateStyles();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            if (components != null)
                components.Dispose();
        base.Dispose(disposing);
    }


    [System.Diagnostics.DebuggerStepThrough()]
    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.Size = new System.Drawing.Size(100, 13);
        this.ResumeLayout(false);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        if (newAllowed == false)
            return;

        // Hover counts only inside the measured caption box from the top-left corner; both sizes
        // stay 0 until the first paint with text.
        this.isHovered = (e.X < textWidth) && (e.Y < textHeight);

        if (this.isHovered)
            this.Cursor = Cursors.Hand;
        else
            this.Cursor = Cursors.Default;

        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);

        if (newAllowed == false)
            return;


        this.isHovered = false;
        this.Cursor = Cursors.Default;
        Invalidate();
    }

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);

        if (newAllowed && this.isHovered)
        {
            // A panel exactly at caption height, say 13, grows to 150; any other height collapses
            // to 13.
            if (this.Height == textHeight)
                this.Height = 150;
            else
                this.Height = textHeight;
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        Font f = this.Font;

        if (isHovered && newAllowed)
            f = cFont;

        // Without text, textHeight becomes the full height so the line sits at mid-height, and
        // textWidth keeps its last measured value.
        if (string.IsNullOrEmpty(Text) == false)
        // draw text
        {
            StringFormat sf = new StringFormat();
            sf.Trimming = StringTrimming.EllipsisCharacter;
            sf.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;

            // Measured on one line and bounded by the control width, with an ellipsis where the
            // caption is cut.
            SizeF size = e.Graphics.MeasureString(caption, f, this.Width, sf);

            this.textWidth = (int)size.Width;
            this.textHeight = (int)size.Height;

            RectangleF rectangle = new RectangleF(0, 0, this.Width, this.textHeight);
            e.Graphics.DrawString(caption, f, new SolidBrush(Color.Black), rectangle, sf);
        }
        else
            this.textHeight = this.Height;

        // draw marked line
        PointF px = new PointF((float)textWidth + (int)DockPadding.Left, (float)(this.textHeight / 2));
        // The line runs from the caption's right edge plus the left padding to the width minus the
        // right padding, at half the caption height with integer division. A 40 by 13 caption in a
        // 100-wide panel without padding gives a shadow line from (40,6) to (100,6).
        PointF py = new PointF((float)(this.Width - DockPadding.Right), (float)(this.textHeight / 2));


        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

        this.SuspendLayout();

        // The highlight line is drawn first at the offset, then the shadow line over it; with the
        // default offsets of 1, the example's highlight runs from (41,7) to (101,7).
        PointF ao = new PointF(px.X + lx, px.Y + ly);
        PointF ai = new PointF(py.X + lx, py.Y + ly);
        e.Graphics.DrawLine(new Pen(rcolor, llinethickness), ao, ai);

        e.Graphics.DrawLine(new Pen(lcolor, llinethickness), px, py);


        this.ResumeLayout(true);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        Invalidate();
    }

    [Browsable(true)]
    [DefaultValue(typeof(string), "")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Appearance")]
    [Description("Linecaption")]
    public override string Text
    {
        get
        {
            return this.caption ?? string.Empty;
        }
        set
        {
            this.caption = value;

            Invalidate();
        }
    }

    public bool GetExpandable()
    {
        return newAllowed;
    }

    /// <summary>
    /// When the flag is off, the hover font, hand cursor and click toggle are all disabled.
    /// </summary>
    public void SetExpandable(bool value)
    {
        this.newAllowed = value;
        Invalidate();
    }

    public Color GetShadowColor()
    {
        return lcolor;
    }

    public void SetShadowColor(Color value)
    {
        lcolor = value;
        Invalidate();
    }

    public int GetShadowWidth()
    {
        return llinethickness;
    }

    public void SetShadowWidth(int value)
    {
        llinethickness = value;
        Invalidate();
    }

    public Color GetHighlightColor()
    {
        return rcolor;
    }

    public void SetHighlightColor(Color value)
    {
        rcolor = value;
        Invalidate();
    }

    public int GetOffsetX()
    {
        return lx;
    }

    public void SetOffsetX(int value)
    {
        lx = value;
        Invalidate();
    }

    public int GetOffsetY()
    {
        return ly;
    }

    public void SetOffsetY(int value)
    {
        ly = value;
        Invalidate();
    }
}
