/*
 * xUnit tests that fill the shared static AppData.Database with a few categories, an account or
 * entries and then drive the WinForms controls and a ZedGraph chart built on them. The tests that
 * use data clear the database first, because every control reads from that one store. The tag
 * suggestion test reaches the private fields _controller and _container by reflection, and the
 * chart test counts pixels in the rendered image to check what is actually drawn.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using calraFen;
using Xunit;
using ZedGraph;

namespace calraFen.Tests.UI
{
	/// <summary>
	/// The rules of the new controls and stand-ins that the jobs rest on (windows, so under Xvfb)
	/// </summary>
	public class ControlsTests
	{
		/// <summary>
		/// Gives the row a fresh Guid and adds it to the shared entries table; a non-null parent
		/// sets ParentID, which makes the row a sub category.
		/// </summary>
		private static Data.CategoriesRow AddCategory(string name, bool income, Data.CategoriesRow parent)
		{
			Data.CategoriesRow row = AppData.Database.GetEntriesTable().NewCategoriesRow();
			row.ID = Guid.NewGuid();
			row.Name = name;
			row.Income = income;
			if (parent != null)
				row.ParentID = parent.ID;
			AppData.Database.GetEntriesTable().AddCategoriesRow(row);
			return row;
		}

		[Fact]
		public void CategoryComboListsTheTreeIndentedAndSelectsById()
		{
			// Clearing keeps rows left by other tests out of the combo lists that are compared
			// below.
			AppData.Database.Clear();
			Data.CategoriesRow car = AddCategory("Auto", false, null);
			Data.CategoriesRow fuel = AddCategory("Tanken", false, car);
			AddCategory("Gehalt", true, null);
			Data.CategoriesRow repair = AddCategory("Reparatur", false, car);

			using (CategoryComboBox combo = new CategoryComboBox())
			{
				CategoryComboBox.FillItems(combo.Items);
				bralevoComboBoxItem[] items = combo.Items.Cast<bralevoComboBoxItem>().ToArray();

				// each main category followed by its sub categories, both sorted by name
				Assert.Equal(new[] { "Auto", "Reparatur", "Tanken", "Gehalt" }, items.Select(i => i.Name).ToArray());
				// Tanken was added before Reparatur, yet comes after it, so this order shows the
				// sorting rather than the insertion order.
				Assert.Equal(new[] { false, true, true, false }, items.Select(i => i.IsSubItem).ToArray());
				Assert.Equal(bralevoComboBoxItem.ItemStatus.Einnahme, items[3].Type);

				combo.SelectById(fuel.ID);
				Assert.Equal(fuel.ID, ((bralevoComboBoxItem)combo.SelectedItem).ID);
				// An unknown id leaves nothing selected rather than keeping the earlier choice.
				combo.SelectById(Guid.NewGuid());
				Assert.Null(combo.SelectedItem);

				// parents only, for the parent choice of the category editor
				CategoryComboBox.FillCategoryItems(combo.Items, true, false);
				// Only two names remain, so FillCategoryItems replaces the earlier items instead
				// of appending to them.
				Assert.Equal(new[] { "Auto", "Gehalt" }, combo.Items.Cast<bralevoComboBoxItem>().Select(i => i.Name).ToArray());
			}
		}

		[Fact]
		public void SuggestionPopupShowsTheTagsThatContainTheTypedText()
		{
			using (Form form = new Form())
			{
				TagTextBox box = new TagTextBox();
				form.Controls.Add(box);
				box.SetUpSuggestions();
				AutoCompleteStringCollection tags = new AutoCompleteStringCollection();
				tags.AddRange(new[] { "Urlaub", "Auto", "Autobahn", "Miete" });
				box.SetAutoCompleteSource(tags);
				// The box gets focus only once the form is shown, and typing only brings up the
				// popup when the box has focus.
				form.Show();
				box.Focus();

				// typing at the end of the text: the caret stands after the typed letters
				box.Text = "Miete, ";
				box.SelectionStart = box.Text.Length;
				// With an empty selection at the end, setting SelectedText inserts "auto" as if
				// typed; it matches "Auto" and "Autobahn" regardless of case, so two items are
				// expected.
				box.SelectedText = "auto";
				Application.DoEvents();

				// These field names are private, so renaming them in TagTextBox breaks this test.
				SuggestionListControl list = (SuggestionListControl)typeof(TagTextBox).GetField("_controller", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
				SuggestionPopup popup = (SuggestionPopup)typeof(TagTextBox).GetField("_container", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
				Assert.Equal(2, list.GetItemCount());
				Assert.Equal("Auto", list.GetSelectedText());
				Assert.True(popup.Visible);

				// The text becomes "autox", which no tag contains, so the list empties and the
				// popup hides.
				box.SelectedText = "x";
				Application.DoEvents();
				Assert.Equal(0, list.GetItemCount());
				Assert.False(popup.Visible);
			}
		}

		[Fact]
		public void SplitEntriesDialogTakesTheCategoryChosenInTheGrid()
		{
			AppData.Database.Clear();
			Data.CategoriesRow food = AddCategory("Lebensmittel", false, null);
			using (SplitEntriesDialog dialog = new SplitEntriesDialog(new SplitEntryList()))
			{
				dialog.Show();
				DataGridView view = (DataGridView)dialog.Controls.OfType<EntryGridControl>().Single().Controls[0];
				Assert.Equal("Kategorie", view.Columns[0].HeaderText);

				// the category cell of the first row: choose in the combo, then leave the cell
				view.CurrentCell = view.Rows[0].Cells[0];
				// Committing with EndEdit and then moving to another column pushes the combo value
				// into the dialog's entry list.
				view.BeginEdit(true);
				((ComboBox)view.EditingControl).SelectedIndex = 0;
				Assert.True(view.EndEdit());
				view.CurrentCell = view.Rows[0].Cells[2];
				Application.DoEvents();

				SplitEntry entry = dialog.Entries.Single();
				Assert.Equal(food.ID, entry.CategoryID);
			}
		}

		[Fact]
		public void ChartPaneHandsItsBarsAndLabelsToTheDrawing()
		{
			AppData.Database.Clear();
			Data.AccountsRow account = AppData.Database.GetAccountsTable().NewAccountsRow();
			account.ID = Guid.NewGuid();
			account.Accountname = "Giro";
			AppData.Database.GetAccountsTable().AddAccountsRow(account);
			// Each pair is a month and a value: in January, 1000 income and 300 spending; in
			// February, 1200; in March, 50 spending.
			foreach (object[] e in new[] { new object[] { 1, 1000m }, new object[] { 1, -300m }, new object[] { 2, 1200m }, new object[] { 3, -50m } })
			{
				Data.EntriesRow entry = AppData.Database.GetTransactionsTable().NewEntriesRow();
				entry.ID = Guid.NewGuid();
				entry.AccountID = account.ID;
				entry.Date = new DateTime(2024, (int)e[0], 10);
				entry.Value = (decimal)e[1];
				AppData.Database.GetTransactionsTable().AddEntriesRow(entry);
			}

			GraphPane pane = new MonthlyBalanceChart(new RectangleF(0, 0, 600, 400), null, new DateTime(2024, 1, 1), new DateTime(2024, 3, 1), ChartSeriesKey.VMonth, true, false, false).GetGraphPane();

			BarItem[] bars = pane.CurveList.OfType<BarItem>().ToArray();
			Assert.Equal(new[] { 1000d, 1200d, 0d }, bars[0].Points.Select(p => p.Y).ToArray());
			// The second bar series shows spending as positive amounts, and a month with no
			// spending gets 0.
			Assert.Equal(new[] { 300d, 0d, 50d }, bars[1].Points.Select(p => p.Y).ToArray());
			Assert.Equal(3, pane.XAxis.Scale.TextLabels.Length);

			// the drawing shows the income bars in their colour, tallest in February
			using (Bitmap image = pane.GetImage())
			{
				int[] heights = new int[3];
				Color green = bars[0].Bar.Fill.Color;
				// Each pixel column counts the pixels that exactly match the income fill colour
				// and is assigned to a third of the width; for a width of 600, x=250 gives 750/600
				// = 1, February's third.
				for (int x = 0; x < image.Width; x++)
				{
					int count = 0;
					for (int y = 0; y < image.Height; y++)
						if (image.GetPixel(x, y).ToArgb() == green.ToArgb())
							count++;
					if (count > 0)
						heights[Math.Min(2, x * 3 / image.Width)] = Math.Max(heights[Math.Min(2, x * 3 / image.Width)], count);
				}
				Assert.True(heights[1] > heights[0] && heights[0] > 0, string.Join(",", heights));
				// March has no income, so its third of the image must show no income colour at
				// all.
				Assert.Equal(0, heights[2]);
			}
		}
	}
}
