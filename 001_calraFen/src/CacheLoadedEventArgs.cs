using System;
using System.Data;
using System.Windows.Forms;

/// <summary>
/// Argument nach dem Aufbau der Vorschlagslisten für Empfänger, Verwendungszweck und Tagnamen
/// </summary>
public sealed class CacheLoadedEventArgs : EventArgs
{
	/// <summary>
	/// Konstruktor
	/// </summary>
	/// <param name="force">Listen auch dann neu aufbauen, wenn sie schon bestehen</param>
	public CacheLoadedEventArgs(bool force)
	{
		// Liste der Buchungstexte erstellen, wenn diese schon erstellt wurde, nur bei Bedarf neu aufbauen

		if(AppData.RecipientHints == null || force)
		{
			// The three lists are always rebuilt together, so checking RecipientHints alone tells
			// whether they exist.
			AppData.RecipientHints		= new AutoCompleteStringCollection();
			AppData.PurposeHints		= new AutoCompleteStringCollection();
			AppData.TagHints			= new AutoCompleteStringCollection();

			foreach(calraFen.Data.EntriesRow entry in AppData.Database.GetTransactionsTable())
			{
				// Nur damit auch gelöschte Datensätze nicht in die Liste mit einbezogen werden

				if(entry.RowState != DataRowState.Deleted)
				{
					// Recipient returns an empty string for null, so this check keeps rows without
					// a recipient from adding empty hints. A recipient that repeats is added once
					// per entry.
					if(entry.IsRecipientNull() == false)
					{
						AppData.RecipientHints.Add(entry.Recipient);
					}

					if(entry.IsPurposeNull() == false)
					{
						AppData.PurposeHints.Add(entry.Purpose);
					}
				}
			}

			// Zusätzlich für den Filter,Combobox, tagnames holen

			AppData.EnsureTags();

			// Tagnamen in die Liste stellen

			foreach(DataRow data in AppData.Database.GetPeriodsTable().Select("",AppData.Database.GetPeriodsTable().GetTagNameColumn().ColumnName))
			{
                // Select with an empty filter returns all rows sorted by tag name, so the hints
                // come in name order.
                calraFen.Data.TagNamesRow field = (calraFen.Data.TagNamesRow)data;

                AppData.TagHints.Add(field.TagName);
			}
		}
	}
}

/// <summary>
/// Argument für die ExceptionEventHandler
/// </summary>
public sealed class MessageEventArgs: EventArgs
{
	/// <summary>
	/// Meldung
	/// </summary>
	public string Message;

	/// <summary>
	/// Konstruktor
	/// </summary>
	/// <param name="message">Meldung</param>
	public MessageEventArgs(string message)
	{
		// Meldung übernehmen

		this.Message = message;
	}
}
