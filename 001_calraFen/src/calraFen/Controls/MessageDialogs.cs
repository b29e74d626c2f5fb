using System.Windows.Forms;
using calraFen;

/// <summary>
/// Meldungsfenster des Programms und die Texte der Eintragsliste
/// </summary>
public static class MessageDialogs
{
	public static void ShowMessage(string text, string caption)
	{
		// The call blocks until the user closes the box.
		MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
	}

	public static void ShowError(string text, string caption)
	{
		MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
	}

	/// <summary>Warnung</summary>
	public static void ShowWarning(string text, string caption)
	{
		MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
	}

	/// <summary>
	/// Deutsche Texte der Gruppenzeilen statt der Ressourcennamen aus dem Designer
	/// </summary>
	public static void SetUpList(BinaryComponents.SuperList.ListControl list)
	{
		list.GroupSectionTextSingular = "1 Eintrag";
		// {0} is left as a placeholder for the list to fill in with the count.
		list.GroupSectionTextPlural = "{0} Einträge";
		// Group separators use the same blue as the header background.
		list.SeparatorColor = Theme.colorTable.GetHeaderBackColor();
	}
}
