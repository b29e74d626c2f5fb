/*
 * Filters entry rows by comparing one column's text with a value, ignoring case. The constructor
 * builds a localized display format for Contains or Equals, Matches applies the comparison to a
 * row, MatchesValue asks the user for a new value in a dialog, and Clone rebuilds the filter
 * through the same constructor.
 */
using System;
using System.Windows.Forms;
using calraFen;
using EntriesRow = calraFen.Data.EntriesRow;

/// <summary>
/// Filters entries by comparing the text of a column
/// </summary>
public sealed class TextCompareFilter : ComparisonFilter
{
	public TextCompareFilter()
	{
	}

	public TextCompareFilter(object value, string column, CompareType comparison, bool negate)
	{
		Negate = negate;
		string columnText = AppData.Database.GetBalancesTable().FindByColumn(column).Text;
		// Passing the literal "{0}" as the first argument keeps a placeholder in displayFormat, so
		// the filter value can be put in later while the column text is fixed now.
		if (comparison == CompareType.Contains)
		{
			if (negate)
				displayFormat = String.Format(ResourceStrings2.LocalizedText188(), "{0}", columnText);
			else
				displayFormat = String.Format(ResourceStrings2.LocalizedText184(), "{0}", columnText);
		}
		else if (comparison == CompareType.Equals)
		{
			if (negate)
				displayFormat = String.Format(ResourceStrings2.LocalizedText191(), "{0}", columnText);
			else
				displayFormat = String.Format(ResourceStrings2.LocalizedText187(), "{0}", columnText);
		}
		else
		{
			// Only Contains and Equals can be constructed; any other comparison type throws here.
			throw new Exception("Comparison type " + comparison + " is not supported");
		}
		caption = column;
		Comparison = comparison;
		emptyText = ResourceStrings2.LocalizedText239();
		this.value = value;
	}

	public override bool Matches(object item)
	{
		EntriesRow row = item as EntriesRow;
		if (row != null)
		{
			object cellValue = null;
			// For the category column the row's category name is compared, not the raw cell value.
			if (caption == AppData.Database.GetTransactionsTable().GetCategoryColumn().ColumnName)
				cellValue = row.GetCategoryName();
			else
				cellValue = row[caption];

			switch (Comparison)
			{
				case CompareType.Contains:
					if (cellValue == null)
						return false;
					// Both sides are lower-cased invariantly, so a cell "Rent" contains the value
					// "ren".
					if (cellValue.ToString().ToLowerInvariant().Contains(value.ToString().ToLowerInvariant()))
						return true;
					break;
				case CompareType.Empty:
					// Empty matches a null cell or one whose text is empty.
					if (cellValue == null || String.IsNullOrEmpty(cellValue.ToString()))
						return true;
					break;
				case CompareType.Equals:
					if (cellValue == null)
						return false;
					if (cellValue.ToString().ToLowerInvariant() == value.ToString().ToLowerInvariant())
						return true;
					break;
			}
		}
		return false;
	}

	public override bool MatchesValue(object owner)
	{
		Form form = (Form)owner;
		TextInputDialog dialog = new TextInputDialog();
		// The prompt starts with the current value when one is set; cancelling leaves value
		// unchanged and returns false.
		if (dialog.ShowPrompt(form, HasValue() ? value.ToString() : String.Empty) == DialogResult.OK)
		{
			value = dialog.EnteredText;
			return true;
		}
		return false;
	}

	public override object Clone()
	{
		// caption holds the column name, so the clone looks up the same column text again.
		return new TextCompareFilter(value, caption, Comparison, Negate);
	}
}
