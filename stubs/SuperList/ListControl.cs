// Stand-in for BinaryComponents SuperList (BinaryComponents.SuperList.ListControl): a list of objects shown in
// columns whose accessors give each cell's value, with a header that sorts on click, alternating row colours,
// single or multiple selection by mouse and keys, and a vertical scroll bar.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BinaryComponents.SuperList.ColumnWidthScheme;
using BinaryComponents.SuperList.Sections;
using BinaryComponents.Utility;
using BinaryComponents.WinFormsUtility;
using BinaryComponents.WinFormsUtility.Drawing;

namespace BinaryComponents.SuperList
{
    public class ListControl : Control
    {
        public bool AllowRowDragDrop;
        public bool AllowSorting = true;
        public Color AlternatingRowColor = Color.Empty;
        public RowIdentifier FocusedItem;
        /// <summary>
        /// The group settings (font, fore colour, singular and plural text, vertical alignment) are
        /// only stored in this stub: nothing here reads them, so it never groups rows or draws
        /// group headers, whereas SuperList shows grouped rows under group sections drawn with
        /// these settings.
        /// </summary>
        public Font GroupSectionFont;
        public Color GroupSectionForeColor = SystemColors.WindowText;
        public string GroupSectionTextPlural;
        public string GroupSectionTextSingular;
        public GdiPlusEx.VAlignment GroupSectionVerticalAlignment;
        public Color IndentColor = Color.LightGoldenrodYellow;
        public bool MultiSelect = true;
        public SectionFactory SectionFactory = new SectionFactory();
        public Color SeparatorColor = SystemColors.ControlDark;
        public bool ShowCustomizeSection;
        public bool ShowHeaderSection = true;

        public readonly ColumnList Columns = new ColumnList();
        public readonly ItemList Items = new ItemList();
        public readonly SelectedItemsCollection SelectedItems;
        public readonly ListSection ListSection;

        private readonly List<object> rows = new List<object>();
        private bool rowsChanged;
        internal readonly HashSet<object> SelectedObjects = new HashSet<object>();
        private readonly VScrollBar scrollBar = new VScrollBar();
        private BorderStyle borderStyle = BorderStyle.None;
        private int anchorRow = -1;

        public ListControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            SelectedItems = new SelectedItemsCollection(this);
            ListSection = new ListSection(this);
            scrollBar.Dock = DockStyle.Right;
            scrollBar.ValueChanged += (s, e) => Invalidate();
            Controls.Add(scrollBar);
            Items.DataChanged += (s, e) => { rowsChanged = true; Invalidate(); };
            Items.Synchronise += (s, e) => RefreshRows();
            Columns.DataChanged += (s, e) => Invalidate();
            Columns.VisibleItems.DataChanged += (s, e) => Invalidate();
            Columns.SortChanged += (s, e) => RefreshRows();
        }

        public BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; Invalidate(); }
        }

        private int RowHeight
        {
            get { return Font.Height + 6; }
        }

        private int HeaderHeight
        {
            get { return ShowHeaderSection ? Font.Height + 8 : 0; }
        }

        private int VisibleRowCount
        {
            get { return Math.Max(1, (ClientSize.Height - HeaderHeight) / RowHeight); }
        }

        /// <summary>The items in the order of the sorting column (sorted again after the items changed).</summary>
        internal List<object> Rows
        {
            get {
                if (rowsChanged) {
                    RefreshRows();
                }
                return rows;
            }
        }

        private void RefreshRows()
        {
            rowsChanged = false;
            rows.Clear();
            rows.AddRange(Items);
            Column sort = Columns.SortColumn;
            if (sort != null && sort.ColumnItemAccessor != null) {
                List<KeyValuePair<int, object>> keyed = new List<KeyValuePair<int, object>>();
                for (int i = 0; i < rows.Count; i++) {
                    keyed.Add(new KeyValuePair<int, object>(i, rows[i]));
                }
                int sign = sort.SortOrder == SortOrder.Descending ? -1 : 1;
                keyed.Sort((a, b) => {
                    int c = ValueComparer.Compare(sort.ColumnItemAccessor(a.Value), sort.ColumnItemAccessor(b.Value));
                    return c != 0 ? sign * c : a.Key.CompareTo(b.Key);
                });
                rows.Clear();
                foreach (KeyValuePair<int, object> pair in keyed) {
                    rows.Add(pair.Value);
                }
            }
            SelectedObjects.IntersectWith(rows);
            UpdateScrollBar();
            Invalidate();
        }

        private void UpdateScrollBar()
        {
            scrollBar.Maximum = Math.Max(0, Rows.Count - 1);
            scrollBar.LargeChange = VisibleRowCount;
            scrollBar.Enabled = Rows.Count > VisibleRowCount;
            if (scrollBar.Value > Math.Max(0, Rows.Count - VisibleRowCount)) {
                scrollBar.Value = Math.Max(0, Rows.Count - VisibleRowCount);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBar();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            IList<Column> columns = Columns.VisibleItems;
            int[] lefts = FixedWidthScheme.GetLefts(columns, 0);
            int width = ClientSize.Width - scrollBar.Width;
            if (ShowHeaderSection) {
                Rectangle header = new Rectangle(0, 0, width, HeaderHeight);
                g.FillRectangle(SystemBrushes.Control, header);
                for (int i = 0; i < columns.Count; i++) {
                    Rectangle cell = new Rectangle(lefts[i], 0, columns[i].Width, HeaderHeight);
                    string caption = columns[i].Caption + (columns[i].SortOrder == SortOrder.Ascending ? " \u25B2" : columns[i].SortOrder == SortOrder.Descending ? " \u25BC" : string.Empty);
                    TextRenderer.DrawText(g, caption, Font, Rectangle.Inflate(cell, -3, 0), SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                    g.DrawLine(SystemPens.ControlDark, cell.Right - 1, 2, cell.Right - 1, HeaderHeight - 3);
                }
                g.DrawLine(SystemPens.ControlDark, 0, HeaderHeight - 1, width, HeaderHeight - 1);
            }
            int first = scrollBar.Value;
            for (int r = first; r < Rows.Count && r - first <= VisibleRowCount; r++) {
                Rectangle row = new Rectangle(0, HeaderHeight + (r - first) * RowHeight, width, RowHeight);
                bool selected = SelectedObjects.Contains(Rows[r]);
                Color back = selected ? SystemColors.Highlight : (r % 2 == 1 && !AlternatingRowColor.IsEmpty ? AlternatingRowColor : BackColor);
                using (Brush brush = new SolidBrush(back)) {
                    g.FillRectangle(brush, row);
                }
                for (int i = 0; i < columns.Count; i++) {
                    Rectangle cell = new Rectangle(lefts[i], row.Y, columns[i].Width, RowHeight);
                    SectionFactory.CreateCellSection(columns[i]).Paint(g, cell, columns[i], Rows[r], Font, selected ? SystemColors.HighlightText : ForeColor);
                }
                using (Pen pen = new Pen(SeparatorColor)) {
                    g.DrawLine(pen, 0, row.Bottom - 1, width, row.Bottom - 1);
                }
            }
            if (borderStyle != BorderStyle.None) {
                ControlPaint.DrawBorder(g, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Y < HeaderHeight) {
                int index = FixedWidthScheme.ColumnAt(Columns.VisibleItems, 0, e.X);
                if (AllowSorting && index >= 0) {
                    Column column = Columns.VisibleItems[index];
                    column.SortOrder = column.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                }
                return;
            }
            int row = scrollBar.Value + (e.Y - HeaderHeight) / RowHeight;
            if (row < Rows.Count) {
                SelectRow(row, ModifierState.IsControlDown, ModifierState.IsShiftDown);
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int value = scrollBar.Value - Math.Sign(e.Delta) * 3;
            scrollBar.Value = Math.Max(0, Math.Min(Math.Max(0, Rows.Count - VisibleRowCount), value));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            return key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.A && e.Control && MultiSelect) {
                SelectedObjects.UnionWith(Rows);
                Invalidate();
            } else if ((e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) && Rows.Count > 0) {
                int row = Math.Max(0, Math.Min(Rows.Count - 1, anchorRow + (e.KeyCode == Keys.Up ? -1 : 1)));
                SelectRow(row, false, e.Shift);
                if (row < scrollBar.Value) {
                    scrollBar.Value = row;
                } else if (row >= scrollBar.Value + VisibleRowCount) {
                    scrollBar.Value = Math.Min(scrollBar.Maximum, row - VisibleRowCount + 1);
                }
            }
        }

        // Click: only this row; Ctrl: toggle it; Shift: the range from the last clicked row
        private void SelectRow(int row, bool toggle, bool range)
        {
            if (!MultiSelect) {
                toggle = range = false;
            }
            if (range && anchorRow >= 0) {
                SelectedObjects.Clear();
                for (int i = Math.Min(anchorRow, row); i <= Math.Max(anchorRow, row); i++) {
                    SelectedObjects.Add(Rows[i]);
                }
            } else {
                if (toggle && SelectedObjects.Contains(Rows[row])) {
                    SelectedObjects.Remove(Rows[row]);
                } else {
                    if (!toggle) {
                        SelectedObjects.Clear();
                    }
                    SelectedObjects.Add(Rows[row]);
                }
                anchorRow = row;
            }
            FocusedItem = new RowIdentifier(new object[] { Rows[row] }, null);
            Invalidate();
        }
    }
}
