/*
 * A filter rule that matches entry rows carrying a tag with a given name, ignoring case. It can
 * let the user pick a new tag value through a tag dialog.
 */
using System;
using System.Windows.Forms;

public sealed class TagRule : ComparisonFilter
{
    public TagRule()
    { }
    public TagRule(Object _value, bool _caseSensitiv)
    {
        // The flag is stored as Negate and picks one of two display texts.
        this.Negate = _caseSensitiv;

        if (_caseSensitiv)
        {
            displayFormat = ResourceStrings2.LocalizedText189();
        }
        else
        {
            displayFormat = ResourceStrings2.LocalizedText185();
        }

        emptyText = StringResolver.DecodeString(678237938);
        value = _value;
    }

    public override bool Matches(Object _object)
    {
        calraFen.Data.EntriesRow _entry_row = _object as calraFen.Data.EntriesRow;

        if (_entry_row != null)
        {
            foreach (calraFen.Data.TagsRow row in _entry_row.GetTagsRows())
            {
                // Both sides are lower-cased invariantly, so "Car" and "car" match. value must be
                // non-null here.
                if (row.TagName.ToLowerInvariant() == this.value.ToString().ToLowerInvariant())
                {
                    return true;
                }
            }

            // When no tag matches, an empty value still matches, including for entries that have
            // no tags.
            return string.IsNullOrEmpty(value.ToString());
        }

        return false;
    }

    public override bool MatchesValue(Object _object)
    {
        Form _form = (Form)_object;

        EditTagDialog _dialog = new EditTagDialog();

        if (_dialog.ShowDialog(_form, (HasValue() ? value.ToString() : String.Empty)) == DialogResult.OK)
        {
            // The dialog's data replaces the stored value whenever the dialog returns OK.
            value = _dialog.data;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override Object Clone()
    {
        return new TagRule(value, this.Negate);
    }
}
