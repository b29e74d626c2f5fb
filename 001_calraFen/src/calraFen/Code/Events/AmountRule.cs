/*
 * A filter rule that compares a decimal column of an entry row with a stored decimal value. It
 * uses one of three comparison types and can let the user re-enter that value through a text
 * prompt. The constructor builds the display text from the column label and the comparison.
 * Matches does the test, and Clone rebuilds an equal rule through the same constructor.
 */
using System;
using System.Windows.Forms;
using calraFen;

public sealed class AmountRule : ComparisonFilter
{
    public AmountRule()
    { }
    public AmountRule(Object _value, String _column, CompareType _type, bool _caseSensitiv)
    {
        // The flag is stored as Negate, and for each comparison type it also selects which of two
        // display texts is used.
        Negate = _caseSensitiv;

        // The column label comes from the balances table, but the column name itself is kept as
        // caption and read from entry rows in Matches.
        String _column_name = AppData.Database.GetBalancesTable().GetColumnLabel(_column).Text;

        if (_type == CompareType.Equals)
        {
            if(_caseSensitiv)
            {
                displayFormat = String.Format(ResourceStrings2.LocalizedText190(), StringResolver.DecodeString(678237208), _column_name);
            }
            else {
                displayFormat = String.Format(ResourceStrings2.LocalizedText186(), StringResolver.DecodeString(678237208), _column_name);
            }
        }
        else if (_type == CompareType.LowerThan)
        {
            if(_caseSensitiv)
            {
               displayFormat = String.Format(ResourceStrings2.LocalizedText193(), StringResolver.DecodeString(678237208), _column_name);
            }
            else {
                displayFormat = String.Format(ResourceStrings2.LocalizedText195(), StringResolver.DecodeString(678237208), _column_name);
            }
        }
        else if (_type == CompareType.GreaterThan)
        {
            if(_caseSensitiv)
            {
                displayFormat = String.Format(ResourceStrings2.LocalizedText192(), StringResolver.DecodeString(678237208), _column_name);
            }
            else {
                displayFormat = String.Format(ResourceStrings2.LocalizedText194(), StringResolver.DecodeString(678237208), _column_name);
            }
        }
        else
        {
            // Any comparison other than Equals, LowerThan or GreaterThan is rejected at
            // construction.
            throw new Exception(StringResolver.DecodeString(678254861) + _type + "!");
        }


        caption = _column;
        Comparison = _type;
        emptyText = StringResolver.DecodeString(678254885);
        value = _value;
    }

    public override bool Matches(Object _object)
    {
        calraFen.Data.EntriesRow _entry_row = _object as calraFen.Data.EntriesRow;

        if (_entry_row != null)
        {
            decimal value_ = 0;
            // A null, DBNull or non-decimal cell counts as 0. For example, an empty cell tested
            // with LowerThan 5 matches, because 0 < 5.
            if (_entry_row[caption] != null && _entry_row[caption] is Decimal)
            {
                value_ = (Decimal)_entry_row[caption];
            }

            // value must hold a decimal, because it is unboxed directly in each case. Matches
            // returns the plain comparison and does not read Negate.
            switch (Comparison)
            {
                case CompareType.LowerThan:
                    if (value_ < (Decimal)this.value)
                    {
                        return true;
                    }
                    break;
                case CompareType.GreaterThan:
                    if (value_ > (Decimal)this.value)
                    {
                        return true;
                    }
                    break;
                case CompareType.Equals:
                    if (value_ == (Decimal)value)
                    {
                        return true;
                    }
                    break;
            }
        }
        return false;
    }

    public override bool MatchesValue(Object _object)
    {
        // The argument is the owner form for the prompt. Anything other than a Form throws on this
        // cast.
        Form _form = (Form)_object;

        TextInputDialog _dialog = new TextInputDialog();

        if (_dialog.ShowPrompt(_form, (HasValue() ? value.ToString() : String.Empty)) == DialogResult.OK)
        {
            decimal value_;
            // Parsing follows the current culture. On failure value keeps its old content and
            // false is returned, the same as a cancelled prompt.
            if (Decimal.TryParse(_dialog.EnteredText, out value_))
            {
                value = value_;
                return true;
            }
            return false;
        }
        else
        {
            return false;
        }
    }

    public override System.Object Clone()
    {
        // Passing Negate back as the flag gives the clone the same display text.
        return new AmountRule(value, caption, Comparison, Negate);
    }
}
