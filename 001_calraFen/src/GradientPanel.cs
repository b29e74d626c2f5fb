using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace calraFen
{
    internal sealed class GradientPanel : Panel
    {
        private bool customGradient;
        private Color gradientStartColor = Color.FromArgb(193, 231, 187);
        private Color gradientEndColor = Color.FromArgb(132, 209, 123);

        public GradientPanel()
        {
        }

        public bool IsCustomGradient()
        {
            return customGradient;
        }

        public void SetCustomGradient(bool value)
        {
            customGradient = value;
            this.Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            System.Drawing.Drawing2D.LinearGradientBrush brush;
            Rectangle bounds = this.ClientRectangle;
            if (bounds.Width * this.ClientRectangle.Height > 0) {
                brush = null;
                if (IsCustomGradient()) {
                    brush = new System.Drawing.Drawing2D.LinearGradientBrush(this.ClientRectangle, gradientStartColor, gradientEndColor, LinearGradientMode.Vertical);
                } else {
                    brush = new System.Drawing.Drawing2D.LinearGradientBrush(this.ClientRectangle, Theme.colorTable.ToolStripGradientBegin, Theme.colorTable.GetGradientEnd(), LinearGradientMode.Vertical);
                }
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
        }
    }
    public static class Theme
    {
        public static ToolStripColorTable colorTable = new ToolStripColorTable();
    }
    public abstract class FormattedValue : ICloneable
    {
        public string displayFormat;
        public string emptyText;
        public object value;
        public string caption;

        public abstract object Clone();

        protected FormattedValue()
        {
        }

        public virtual bool HasValue()
        {
            return value != null;
        }

        public virtual string GetDisplayText()
        {
            if (!HasValue()) {
                return emptyText;
            }
            return value.ToString();
        }

        public virtual string FormatDisplay()
        {
            return string.Format(displayFormat, GetDisplayText());
        }

        public virtual int FindPlaceholderIndex()
        {
            return displayFormat.IndexOf(StringResolver.DecodeString(678237208));
        }

        public virtual bool MatchesValue(object other)
        {
            return false;
        }
    }
}
