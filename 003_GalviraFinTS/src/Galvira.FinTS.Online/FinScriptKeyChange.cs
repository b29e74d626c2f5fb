/*
 * Runs a key change as a script: Execute rejects a null contact and starts the script with a
 * parent form and progress caption, and OnRunScript calls FinOnlineBanking.KeyChange.
 */
using System;
using System.Windows.Forms;
using Galvira.SmartCard;

namespace Galvira.FinTS.Online
{
	public class FinScriptKeyChange : FinScript
	{
		
		protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
		{
			aBanking.KeyChange(aContact);
		}

		public static void Execute(Form aParentForm, FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			FinScriptKeyChange aScript = new FinScriptKeyChange();
			aScript.StartScript(aParentForm, "Schlüsseländerung...", aContact);
		}
	}
}
