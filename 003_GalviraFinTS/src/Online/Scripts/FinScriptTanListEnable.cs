using System;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	/*========================================================================
	 * PUBLIC CLASS FinScriptTanListEnable
	 *========================================================================
	 * Implements a self-contained script for sending a Management for TAN
	 * Lists transaction for enabling/disabling TAN lists for a FinContact.
	 *========================================================================
	 */
	public class FinScriptTanListEnable: FinScript
	{
		/*-----------------------------------------------------------------------
		 * OnRunScript()
		 *-----------------------------------------------------------------------
		 * Internal method.
		 *-----------------------------------------------------------------------
		 */
		protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
		{
			// Runs through the contact's TanListEnable transaction on the given banking object.
			aBanking.TanListEnable(aContact);
		}


		/*-----------------------------------------------------------------------
		 * Execute()
		 *-----------------------------------------------------------------------
		 * Executes an instance of this script with the given contact.
		 *-----------------------------------------------------------------------
		 */
		public static void Execute(Form aParentForm, FinContact aContact)
		{
			// Only the contact is checked here; aParentForm is passed on as given.
			if (aContact == null)
				throw new ArgumentNullException();

			// Each call uses a new script instance, so no state carries over between runs.
			FinScriptTanListEnable aScript = new FinScriptTanListEnable();
			aScript.StartScript(aParentForm, "TAN-Liste aktivieren...", aContact);
		}
	}
}
