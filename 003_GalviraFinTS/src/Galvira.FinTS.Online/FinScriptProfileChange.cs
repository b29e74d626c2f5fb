/*
 * Runs a security profile change for a bank contact as a script: Execute checks both contacts,
 * builds the script holding the new contact, and starts it with the old one; when the script runs,
 * OnRunScript hands the old and the new contact to the banking object's ProfileChange.
 */
using System;
using System.Windows.Forms;
using Galvira.FinTS.Admin;


namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Implements a script to change the security profile of a contact.
	/// </summary>
	public class FinScriptProfileChange : FinScript
	{
		public FinScriptProfileChange(FinContact aNewContact)
		{
			if (aNewContact == null)
				throw new ArgumentNullException();
			m_aNewContact = aNewContact;
		}

		protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
		{
			aBanking.ProfileChange(aContact, m_aNewContact);
		}

		public static void Execute(Form aParentForm, 
			FinContact aOldContact, FinContact aNewContact)
		{
			if (aOldContact == null || aNewContact == null)
				throw new ArgumentNullException();

			FinScriptProfileChange aScript = new FinScriptProfileChange(aNewContact);
			aScript.StartScript(aParentForm, "Sicherheitsprofilwechsel...", aOldContact);
		}

		private FinContact m_aNewContact;
	};
}
