/*
 * A panel that paints its own rounded, vertically graded box with a bold title and a plain
 * subtitle. Selected state takes precedence over highlighted, which takes precedence over normal,
 * and each state has its own colour set. When hover is enabled, the border thickens while the
 * mouse is over the panel. Text, SetSubtitle and SetSelected repaint at once. SetHighlighted,
 * SetHoverEnabled and SetSubtitleBelow only take effect at the next repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public sealed class RoundedInfoPanel : Panel
{
    private bool selected;
    private string titleText;
    private string subtitle;
    private bool highlighted;
    private bool hoverEnabled;
    /// <summary>
    /// Changes only while hover is enabled, and picks a 2-pixel border instead of 1.
    /// </summary>
    private bool hovering;
    private IContainer components;

    /// <summary>
    /// Not read by the panel itself, so callers can use it to tie the panel to an item.
    /// </summary>
    public Guid ObjectGuid = Guid.Empty;

    private Color selectedTopColor = Color.FromArgb(193, 231, 187);
    private Color selectedBottomColor = Color.FromArgb(132, 209, 123);
    private Color selectedBorderColor = Color.FromArgb(55, 126, 45);
    private Color normalTopColor = Color.FromArgb(254, 254, 254);
    private Color normalBottomColor = Color.FromArgb(211, 214, 219);
    private Color normalBorderColor = Color.FromArgb(145, 153, 164);
    private Color highlightTopColor = Color.FromArgb(254, 254, 254);
    private Color highlightBottomColor = Color.FromArgb(192, 211, 234);
    private Color highlightBorderColor = Color.FromArgb(93, 140, 201);
    private bool subtitleBelow = true;

    public RoundedInfoPanel()
    {
        this.BackColor = Color.Transparent;
        // Height 49 leaves room for the title at y 5 and a subtitle at y 20 below it.
        this.Height = 49;
        this.Margin = new Padding(2);
        InitializeComponent();
    }

    public RoundedInfoPanel(string text, bool isHighlighted) : this()
    {
        Text = text;
        SetHighlighted(isHighlighted);
    }

    [DefaultValue("")]
    [Browsable(true)]
    public override string Text
    {
        get
        {
            return titleText;
        }
        set
        {
            titleText = value;
            // Invalidate makes the new title appear without waiting for another repaint.
            this.Invalidate();
        }
    }

    public bool GetHoverEnabled()
    {
        return hoverEnabled;
    }

    public void SetHoverEnabled(bool enabled)
    {
        hoverEnabled = enabled;
    }

    public bool GetHighlighted()
    {
        return highlighted;
    }

    public void SetHighlighted(bool isHighlighted)
    {
        highlighted = isHighlighted;
    }

    public bool GetSubtitleBelow()
    {
        return subtitleBelow;
    }

    public void SetSubtitleBelow(bool below)
    {
        subtitleBelow = below;
    }

    public string GetSubtitle()
    {
        return subtitle;
    }

    public void SetSubtitle(string text)
    {
        subtitle = text;
        this.Invalidate();
    }

    public bool GetSelected()
    {
        return selected;
    }

    public void SetSelected(bool isSelected)
    {
        selected = isSelected;
        this.Invalidate();
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);

        if (GetHoverEnabled())
        {
            hovering = true;
            this.Invalidate();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);

        if (GetHoverEnabled())
        {
            hovering = false;
            this.Invalidate();
        }
    }

    private GraphicsPath GetBorderPath()
    {
        Rectangle bounds = this.ClientRectangle;
        // Shrinking by one pixel on every side keeps the border stroke inside the client area. A
        // 200×49 panel gives 198×47 bounds, and radius 5 is well under 23.5, so the result is an
        // ordinary rounded rectangle.
        bounds.Inflate(-1, -1);
        return CreateRoundedRectangle(bounds, 5f);
    }

    private GraphicsPath CreateCapsule(RectangleF bounds)
    {
        GraphicsPath path = new GraphicsPath();

        try
        {
            // Wide bounds get a semicircle on the left, from 90° sweeping 180°, and one on the
            // right, from 270°. Tall bounds get them at top and bottom. A square becomes a circle.
            if (bounds.Width > bounds.Height)
            {
                float diameter = bounds.Height;
                RectangleF arc = new RectangleF(bounds.Location, new SizeF(diameter, diameter));
                path.AddArc(arc, 90f, 180f);
                arc.X = bounds.Right - diameter;
                path.AddArc(arc, 270f, 180f);
            }
            else if (bounds.Width < bounds.Height)
            {
                float diameter = bounds.Width;
                RectangleF arc = new RectangleF(bounds.Location, new SizeF(diameter, diameter));
                path.AddArc(arc, 180f, 180f);
                arc.Y = bounds.Bottom - diameter;
                path.AddArc(arc, 0f, 180f);
            }
            else
            {
                path.AddEllipse(bounds);
            }
        }
        catch
        {
            path.AddEllipse(bounds);
        }
        finally
        {
            // The figure is closed in every case, so the path is always a closed shape ready for
            // FillPath.
            path.CloseFigure();
        }

        return path;
    }

    private GraphicsPath CreateRoundedRectangle(RectangleF bounds, float radius)
    {
        if (radius <= 0f)
        {
            GraphicsPath rectanglePath = new GraphicsPath();
            rectanglePath.AddRectangle(bounds);
            rectanglePath.CloseFigure();
            return rectanglePath;
        }

        // Once the corner circles would meet, a capsule is drawn instead. For example, bounds
        // 198×8 with radius 5 reach the limit of 4.
        if (radius >= Math.Min(bounds.Width, bounds.Height) / 2d)
        {
            return CreateCapsule(bounds);
        }

        float diameter = radius * 2f;
        RectangleF arc = new RectangleF(bounds.Location, new SizeF(diameter, diameter));
        GraphicsPath path = new GraphicsPath();

        // Four quarter arcs run clockwise, from the top-left corner through top-right and
        // bottom-right to bottom-left. GraphicsPath fills the straight edges between them.
        path.AddArc(arc, 180f, 90f);
        arc.X = bounds.Right - diameter;
        path.AddArc(arc, 270f, 90f);
        arc.Y = bounds.Bottom - diameter;
        path.AddArc(arc, 0f, 90f);
        arc.X = bounds.Left;
        path.AddArc(arc, 90f, 90f);
        path.CloseFigure();

        return path;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

        if (GetSelected())
        {
            // The gradient spans the whole client rectangle from top to bottom, but only the
            // rounded path is filled, so the corners stay transparent.
            e.Graphics.FillPath(new LinearGradientBrush(this.ClientRectangle, selectedTopColor, selectedBottomColor, LinearGradientMode.Vertical), GetBorderPath());
            e.Graphics.DrawPath(new Pen(new SolidBrush(selectedBorderColor), hovering ? 2 : 1), GetBorderPath());
        }
        else if (GetHighlighted())
        {
            e.Graphics.FillPath(new LinearGradientBrush(this.ClientRectangle, highlightTopColor, highlightBottomColor, LinearGradientMode.Vertical), GetBorderPath());
            e.Graphics.DrawPath(new Pen(new SolidBrush(highlightBorderColor), hovering ? 2 : 1), GetBorderPath());
        }
        else
        {
            e.Graphics.FillPath(new LinearGradientBrush(this.ClientRectangle, normalTopColor, normalBottomColor, LinearGradientMode.Vertical), GetBorderPath());
            e.Graphics.DrawPath(new Pen(new SolidBrush(normalBorderColor), hovering ? 2 : 1), GetBorderPath());
        }

        SizeF titleSize;

        using (Font boldFont = new Font(this.Font, FontStyle.Bold))
        {
            // The bold title is measured so a subtitle placed beside it starts just after it.
            titleSize = e.Graphics.MeasureString(Text, boldFont);
            e.Graphics.DrawString(Text, boldFont, new SolidBrush(Color.Black), 5f, 5f);
        }

        // Below the title, the subtitle starts at (5, 20). Beside it, a title 80 pixels wide puts
        // the subtitle at (85, 5).
        e.Graphics.DrawString(GetSubtitle(), this.Font, new SolidBrush(Color.Black), subtitleBelow ? 5f : titleSize.Width + 5f, subtitleBelow ? 20f : 5f);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
    }
}
