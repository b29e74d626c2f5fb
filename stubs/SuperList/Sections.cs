// Stand-in for BinaryComponents SuperList (BinaryComponents.SuperList.Sections and SectionFactory): the painters of
// the list's parts - the header with the column captions and sort marks, the rows, and one cell (CellType of a column).
using System.Drawing;
using System.Windows.Forms;
using BinaryComponents.Utility.ObjectPool;

namespace BinaryComponents.SuperList
{
    /// <summary>Makes the sections a ListControl is drawn with.</summary>
    public class SectionFactory
    {
        private readonly TypePool<Sections.CellSection> cells = new TypePool<Sections.CellSection>();

        public virtual Sections.CellSection CreateCellSection(Column column)
        {
            return cells.Get(column.CellType);
        }
    }
}

namespace BinaryComponents.SuperList.Sections
{
    /// <summary>Paints one cell: its text, aligned as the column says.</summary>
    public class CellSection
    {
        public virtual void Paint(Graphics g, Rectangle bounds, Column column, object item, Font font, Color foreColor)
        {
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            if (column.Alignment == Alignment.Right) {
                flags |= TextFormatFlags.Right;
            } else if (column.Alignment == Alignment.Center) {
                flags |= TextFormatFlags.HorizontalCenter;
            }
            bounds.Inflate(-3, 0);
            TextRenderer.DrawText(g, column.GetText(item), font, bounds, foreColor, flags);
        }
    }

    /// <summary>The rows part of the list.</summary>
    public class ListSection
    {
        private readonly ListControl list;

        internal ListSection(ListControl owner)
        {
            list = owner;
        }

        public void Invalidate()
        {
            list.Invalidate();
        }
    }
}
