/*
 * An action rule that writes a stored value into one column of an entry row. When that column is
 * the category-ID column, the text is first resolved to a category ID. The value is set by the
 * constructor or by a text prompt in MatchesValue. Once set, the value is also the rule's display
 * text.
 */
using System;
using System.Windows.Forms;

public sealed class CategoryRule : ActionBase
{
    public CategoryRule()
    { }
    public CategoryRule(Object _value, String _column)
    {
        emptyText = ResourceStrings2.LocalizedText239();
        caption = _column;
        String _column_text = AppData.Database.GetBalancesTable().GetColumnLabel(_column).Text;
        displayFormat = String.Format(ResourceStrings2.LocalizedText226(), StringResolver.DecodeString(678237208), _column_text);
        value = _value;
    }

    public override void ApplyToEntry(Object _object)
    {
        calraFen.Data.EntriesRow _row = _object as calraFen.Data.EntriesRow;

        // Nothing is written when the object is not an entry row or no value is set.
        if (_row != null && HasValue())
        {
            if (caption == AppData.Database.GetTransactionsTable().GetCategoryIDColumn().ColumnName)
            {
                // The text is resolved through GetOrAdd on the entries table, and only a returned
                // ID is assigned. A null result leaves the row's category unchanged.
                Guid? category = AppData.Database.GetEntriesTable().GetOrAdd(value.ToString(), 0);

                if (category.HasValue)
                {
                    _row.CategoryID = category.Value;
                }
            }
            else
            {
                // Any other column receives the stored object as is, so its type must suit that
                // column.
                _row[caption] = value;
            }
        }
    }

    public override bool MatchesValue(Object _object)
    {
        Form _form = (Form)_object;

        TextInputDialog _dialog = new TextInputDialog();

        if (_dialog.ShowPrompt(_form, (HasValue() ? value.ToString() : String.Empty)) == DialogResult.OK)
        {
            // The entered text is stored without any check, even when empty.
            value = _dialog.EnteredText;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override String GetDisplayText()
    {
        if (!HasValue())
        {
            return base.GetDisplayText();
        }
        else
        {
            return value.ToString();
        }
    }

    public override System.Object Clone()
    {
        return new CategoryRule(value, caption);
    }
}
