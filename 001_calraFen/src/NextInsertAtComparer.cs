/*
 * Orders rows by ascending NextInsertAt using that value's own CompareTo; a null row throws.
 */
using System;
using System.Collections.Generic;
using calraFen;

public sealed class NextInsertAtComparer : IComparer<Data.OrdersRow> {

    public NextInsertAtComparer() {
    }

    #region IComparer<Data.OrdersRow> Members

    public int Compare(Data.OrdersRow x, Data.OrdersRow y) {
        return  x.NextInsertAt.CompareTo(y.NextInsertAt);
    }

    #endregion
}
