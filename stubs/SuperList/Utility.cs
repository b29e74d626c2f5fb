// Stand-in for the helper namespaces of BinaryComponents SuperList (BinaryComponents.Utility, .Utility.Collections,
// .Utility.ObjectPool, .WinFormsUtility, .WinFormsUtility.Drawing): the list that reports its changes, the
// comparison of cell values for sorting, the pool of cell painters, the modifier keys and the vertical alignment.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace BinaryComponents.Utility
{
    /// <summary>Orders cell values: nulls first, like types by their own order, others by their text.</summary>
    public static class ValueComparer
    {
        public static int Compare(object a, object b)
        {
            if (a == null || a is DBNull) {
                return b == null || b is DBNull ? 0 : -1;
            }
            if (b == null || b is DBNull) {
                return 1;
            }
            if (a.GetType() == b.GetType() && a is IComparable) {
                return ((IComparable)a).CompareTo(b);
            }
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }
    }
}

namespace BinaryComponents.Utility.Collections
{
    /// <summary>A list that raises DataChanged after each change.</summary>
    public class EventingList<T> : Collection<T>
    {
        public event EventHandler DataChanged;

        protected void OnDataChanged()
        {
            if (DataChanged != null) {
                DataChanged(this, EventArgs.Empty);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnDataChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnDataChanged();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            OnDataChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnDataChanged();
        }
    }
}

namespace BinaryComponents.Utility.ObjectPool
{
    /// <summary>One instance per type, made on first use.</summary>
    public sealed class TypePool<T> where T : class
    {
        private readonly Dictionary<Type, T> instances = new Dictionary<Type, T>();

        public T Get(Type type)
        {
            T instance;
            if (!instances.TryGetValue(type, out instance)) {
                instance = (T)Activator.CreateInstance(type);
                instances.Add(type, instance);
            }
            return instance;
        }
    }
}

namespace BinaryComponents.WinFormsUtility
{
    public static class ModifierState
    {
        public static bool IsControlDown
        {
            get { return (Control.ModifierKeys & Keys.Control) == Keys.Control; }
        }

        public static bool IsShiftDown
        {
            get { return (Control.ModifierKeys & Keys.Shift) == Keys.Shift; }
        }
    }
}

namespace BinaryComponents.WinFormsUtility.Drawing
{
    public static class GdiPlusEx
    {
        public enum VAlignment { Top, Middle, Bottom }
    }
}
