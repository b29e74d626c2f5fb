/*
 * Cuts a stored rectangle into 6-pixel bands along its four edges and 12-pixel squares at its four
 * corners. Each method works on a copy of the bounds, and Rectangle is a value type, so the stored
 * value never changes.
 */
using System.Drawing;
using System.Windows.Forms;

internal struct EntryEdgeBounds {
    
    private Rectangle _bounds;
    public EntryEdgeBounds(Rectangle bounds) {
        _bounds = bounds;
    }

    public Rectangle GetBounds() {
        return _bounds;
    }

    /// <summary>
    /// Bottom is Y plus Height, so it is read before Height shrinks. For bounds at Y 0 with height
    /// 50, Bottom is 50 and the band starts at Y 45.
    /// </summary>
    public Rectangle BottomEdge() {
        Rectangle rect = GetBounds();
        rect.Y = rect.Bottom - 6 + 1;
        rect.Height = 6;
        return rect;
    }

    public Rectangle BottomRightCorner() {
        Rectangle rect = GetBounds();
        rect.Y = rect.Bottom - 12 + 1;
        rect.Height = 12;
        // X comes from Right while Width is still the original, because Right depends on the
        // current Width; Y and Bottom follow the same order above.
        rect.X = rect.Right - 12 + 1;
        rect.Width = 12;
        return rect;
    }

    public Rectangle TopEdge() {
        Rectangle rect = GetBounds();
        rect.Height = 6;
        return rect;
    }

    public Rectangle TopRightCorner() {
        Rectangle rect = GetBounds();
        rect.Height = 12;
        rect.X = rect.Right - 12 + 1;
        rect.Width = 12;
        return rect;
    }

    public Rectangle LeftEdge() {
        Rectangle rect = GetBounds();
        rect.Width = 6;
        return rect;
    }

    public Rectangle BottomLeftCorner() {
        Rectangle rect = GetBounds();
        rect.Width = 12;
        rect.Y = rect.Bottom - 12 + 1;
        rect.Height = 12;
        return rect;
    }

    public Rectangle RightEdge() {
        Rectangle rect = GetBounds();
        rect.X = rect.Right - 6 + 1;
        rect.Width = 6;
        return rect;
    }

    public Rectangle TopLeftCorner() {
        Rectangle rect = GetBounds();
        rect.Width = 12;
        rect.Height = 12;
        return rect;
    }
}
