using System;

namespace calraFen
{
	public sealed partial class Data
	{
		/// <summary>
		/// Schedule of a standing order: OrderType 1 daily, 2 weekly, 3 monthly, 4 yearly
		/// </summary>
		public sealed partial class OrdersRow
		{
			/// <summary>
			/// Sets NextInsertAt to the first date of the schedule after the last inserted entry (from StartsAt on);
			/// past ValidUntil if there is none
			/// </summary>
			public void CalculateNextInsertAt()
			{
				DateTime after = IsLastInsertedAtNull() ? DateTime.MinValue : LastInsertedAt.Date;
				DateTime start = StartsAt.Date;
				DateTime end = ValidUntil.Date;
				for (int step = 0; ; step++)
				{
					DateTime date = GetScheduledDate(start, step);
					if (date > end)
					{
						NextInsertAt = date;
						return;
					}
					if (WorkdayOnly)
					{
						while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
							date = date.AddDays(1);
					}
					if (date >= start && date > after)
					{
						NextInsertAt = date;
						return;
					}
				}
			}

			/// <summary>
			/// Date number <paramref name="step"/> of the schedule
			/// </summary>
			private DateTime GetScheduledDate(DateTime start, int step)
			{
				switch (OrderType)
				{
					case 2:
						DateTime week = start.AddDays(-(int)start.DayOfWeek);
						int days = 0;
						for (int i = 0; i < 7; i++)
							if ((Week_DaysOfWeek & (1 << i)) != 0)
								days++;
						if (days == 0)
							return DateTime.MaxValue.Date;
						int n = step;
						for (int weeks = 0; ; weeks += Math.Max(1, Week_Intervall))
						{
							for (int i = 0; i < 7; i++)
							{
								DateTime date = week.AddDays(weeks * 7 + i);
								if ((Week_DaysOfWeek & (1 << i)) != 0 && date >= start && n-- == 0)
									return date;
							}
						}
					case 3:
						return DayInMonth(start.AddMonths(step * Math.Max(1, Month_Intervall)), Month_DayOfMonth);
					case 4:
						DateTime year = new DateTime(start.Year + step, Math.Min(Math.Max(Year_Month, 1), 12), 1);
						return DayInMonth(year, Year_DayOfMonth);
					default:
						return start.AddDays(step * Math.Max(1, Day_Intervall));
				}
			}

			private static DateTime DayInMonth(DateTime month, int day)
			{
				return new DateTime(month.Year, month.Month, Math.Min(Math.Max(day, 1), DateTime.DaysInMonth(month.Year, month.Month)));
			}

			/// <summary>
			/// Adds the entry due at NextInsertAt to the order's account and notes it as last inserted; a formula that
			/// is no amount gives the value 0
			/// </summary>
			public EntriesRow CreateEntry()
			{
				TransactionsDataTable entries = AppData.Database.GetTransactionsTable();
				EntriesRow entry = entries.NewEntriesRow();
				entry.ID = Guid.NewGuid();
				entry.Sorter = entries.GetMaxSorter() + 1;
				entry.AccountID = AccountID;
				entry.Date = NextInsertAt;
				entry.CreatedAt = DateTime.Now;
				entry.Recipient = AppData.ReplaceWorkdayCount(Recipient, NextInsertAt);
				entry.Purpose = AppData.ReplaceWorkdayCount(Purpose, NextInsertAt);
				entry.Formula = ValueFormula;
				try
				{
					entry.Value = AppData.ParseAmountForDate(ValueFormula, NextInsertAt);
				}
				catch (Exception)
				{
					// no number: the value stays 0, as the entry editor reads such an amount (GetAmount)
				}
				entry.Color = Color;
				entry.Type = string.Empty;
				if (!IsCategoryIDNull())
					entry.CategoryID = CategoryID;
				entries.AddEntriesRow(entry);
				LastInsertedAt = NextInsertAt;
				AppData.ApplyRules(entry, RuleScope.AfterRecurringInstance);
				AppData.MarkDirty(AccountID);
				return entry;
			}

			/// <summary>
			/// Date of the latest entry of the order's account with the order's recipient and purpose; MinValue if there is none
			/// </summary>
			public DateTime FindLastInseredAt()
			{
				DateTime last = DateTime.MinValue;
				foreach (EntriesRow entry in ((Data)Table.DataSet).GetTransactionsTable())
				{
					if (entry.RowState != System.Data.DataRowState.Deleted && entry.AccountID == AccountID && entry.Recipient == Recipient && entry.Purpose == Purpose && entry.Date > last)
						last = entry.Date;
				}
				return last;
			}
		}
	}
}
