using System;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Bankschlüssel abrufen...
	/// </summary>
	public class FinScriptInitBankKeys: FinScript
	{
		protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
		{
			// The script only calls InitBankKeys for the given contact.
			aBanking.InitBankKeys(aContact);
		}

		
		/// <summary>
		/// Startet das Script "Bankschlüssel abrufen...".
		/// </summary>
		public static void Execute(Form aParentForm, FinContact aContact)
		{
			// Only the contact is checked for null; aParentForm goes to StartScript as given.
			if (aContact == null)
			{
				throw new ArgumentNullException();
			}

			// Das Script erzeugen
			FinScriptInitBankKeys aScript = new FinScriptInitBankKeys();

			// Starte Script: Bankschlüssel abrufen...
			aScript.StartScript(aParentForm, "Bankschlüssel abrufen...", aContact);
		}
	}
}
