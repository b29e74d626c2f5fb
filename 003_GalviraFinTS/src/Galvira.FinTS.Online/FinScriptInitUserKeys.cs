/*
 * Submits a contact's user keys as a script: Execute rejects a null contact and starts the script
 * with a parent form and progress caption, and OnRunScript calls FinOnlineBanking.InitUserKeys.
 */
using System;
using System.Windows.Forms;
using Galvira.SmartCard;

namespace Galvira.FinTS.Online
{
	public class FinScriptInitUserKeys : FinScript
	{
		
		protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
		{
			aBanking.InitUserKeys(aContact);
		}

		public static void Execute(Form aParentForm, FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			FinScriptInitUserKeys aScript = new FinScriptInitUserKeys();
			aScript.StartScript(aParentForm, "Kundenschlüssel einreichen...", aContact);
		}
	}
}
