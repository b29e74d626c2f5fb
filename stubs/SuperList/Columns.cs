// Stand-in for BinaryComponents SuperList (BinaryComponents.SuperList): columns with their value accessors,
// the column list with its visible and grouped columns, the item list, and the row identifier of a selection;
// BinaryComponents.SuperList.ColumnWidthScheme: the fixed-width layout of the columns.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BinaryComponents.SuperList.Sections;
using BinaryComponents.Utility.Collections;

namespace BinaryComponents.SuperList
{
    public enum Alignment { Left, Center, Right }

    public delegate object ColumnItemValueAccessor(object item);
    public delegate string ColumnItemFormattedValueAccessor(object item);
    public delegate Color ColumnItemColorAccessor(object item);

    public class Column
    {
        public string Name;
        public string Caption;
        public int Width;
        public Alignment Alignment = Alignment.Left;
        public Type CellType = typeof(CellSection);
        public ColumnItemValueAccessor ColumnItemAccessor;
        public ColumnItemFormattedValueAccessor ColumnItemFormattedAccessor;
        public ColumnItemColorAccessor ColumnItemBackgroundColorAccessor;
        private SortOrder sortOrder = SortOrder.None;

        internal event EventHandler SortOrderChanged;

        public Column(string name, string caption, int width, ColumnItemValueAccessor accessor)
        {
            Name = name;
            Caption = caption;
            Width = width;
            ColumnItemAccessor = accessor;
        }

        public SortOrder SortOrder
        {
            get { return sortOrder; }
            set {
                sortOrder = value;
                if (SortOrderChanged != null) {
                    SortOrderChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>The cell's text: the formatted accessor, else the value's text.</summary>
        public string GetText(object item)
        {
            if (ColumnItemFormattedAccessor != null) {
                return ColumnItemFormattedAccessor(item);
            }
            object value = ColumnItemAccessor == null ? null : ColumnItemAccessor(item);
            return value == null ? string.Empty : value.ToString();
        }
    }

    public class ColumnList : EventingList<Column>
    {
        /// <summary>
        /// GroupedItems is only held here, and no row is ever grouped by it; SuperList shows group
        /// rows for the columns in this list.
        /// </summary>
        public readonly EventingList<Column> GroupedItems = new EventingList<Column>();
        public readonly EventingList<Column> VisibleItems = new EventingList<Column>();

        internal event EventHandler SortChanged;

        protected override void InsertItem(int index, Column column)
        {
            column.SortOrderChanged += OnSortOrderChanged;
            VisibleItems.Add(column);
            base.InsertItem(index, column);
        }

        protected override void ClearItems()
        {
            foreach (Column column in this) {
                column.SortOrderChanged -= OnSortOrderChanged;
            }
            VisibleItems.Clear();
            base.ClearItems();
        }

        // only one column sorts the list at a time
        private void OnSortOrderChanged(object sender, EventArgs e)
        {
            Column sorted = (Column)sender;
            if (sorted.SortOrder != SortOrder.None) {
                foreach (Column column in this) {
                    if (column != sorted && column.SortOrder != SortOrder.None) {
                        column.SortOrderChanged -= OnSortOrderChanged;
                        column.SortOrder = SortOrder.None;
                        column.SortOrderChanged += OnSortOrderChanged;
                    }
                }
            }
            if (SortChanged != null) {
                SortChanged(this, EventArgs.Empty);
            }
        }

        internal Column SortColumn
        {
            get {
                foreach (Column column in this) {
                    if (column.SortOrder != SortOrder.None) {
                        return column;
                    }
                }
                return null;
            }
        }
    }

    public class ItemList : EventingList<object>
    {
        internal event EventHandler Synchronise;

        /// <summary>Shows the items' current values now (sorting them again).</summary>
        public void SynchroniseWithUINow()
        {
            if (Synchronise != null) {
                Synchronise(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A row of the list: the items it stands for; LastColumn is the grouping column of a group row, null for an item row.</summary>
    public class RowIdentifier
    {
        public readonly object[] Items;
        public readonly Column LastColumn;

        public RowIdentifier(object[] items, Column lastColumn)
        {
            Items = items;
            LastColumn = lastColumn;
        }
    }

    public class SelectedItemsCollection : IEnumerable<RowIdentifier>
    {
        private readonly ListControl list;

        internal SelectedItemsCollection(ListControl owner)
        {
            list = owner;
        }

        public int Count
        {
            get { return list.SelectedObjects.Count; }
        }

        public IEnumerator<RowIdentifier> GetEnumerator()
        {
            foreach (object item in list.Rows) {
                if (list.SelectedObjects.Contains(item)) {
                    yield return new RowIdentifier(new object[] { item }, null);
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace BinaryComponents.SuperList.ColumnWidthScheme
{
    /// <summary>Columns side by side, each as wide as its Width.</summary>
    public static class FixedWidthScheme
    {
        public static int[] GetLefts(IList<Column> columns, int origin)
        {
            int[] lefts = new int[columns.Count + 1];
            lefts[0] = origin;
            for (int i = 0; i < columns.Count; i++) {
                lefts[i + 1] = lefts[i] + Math.Max(0, columns[i].Width);
            }
            return lefts;
        }

        public static int ColumnAt(IList<Column> columns, int origin, int x)
        {
            int[] lefts = GetLefts(columns, origin);
            for (int i = 0; i < columns.Count; i++) {
                if (x >= lefts[i] && x < lefts[i + 1]) {
                    return i;
                }
            }
            return -1;
        }
    }
}
