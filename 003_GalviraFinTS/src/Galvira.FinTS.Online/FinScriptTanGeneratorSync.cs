using System;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Implements an TAN generator sync routine.
	/// </summary>
	public class FinScriptTanGeneratorSync : FinScript
	{
		/// <summary>
		/// Synchronizes the user's TAN generator with the bank's server.
		/// </summary>
		/// <param name="aBanking"><see cref="FinOnlineBanking"/> object connected to the server.</param>
		/// <param name="aContact"><see cref="FinContact"/> object to synchronize.</param>
		protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
		{
			aBanking.TanGeneratorSync(aContact);
		}

		/// <summary>
		/// Executes a new <c>FinScriptTanGeneratorSync</c> given the contact.
		/// </summary>
		/// <param name="aParentForm">Calling <c>Form</c> object used as owner.</param>
		/// <param name="aContact"><c>FinContact</c> object to synchronize.</param>
		public static void Execute(Form aParentForm, FinContact aContact)
		{
			if (aContact == null)
				throw new ArgumentNullException();

			// A null contact is rejected here, before the script object is created or StartScript
			// is reached. The base script later passes the contact to OnRunScript, which forwards
			// it to TanGeneratorSync.
			FinScriptTanGeneratorSync s = new FinScriptTanGeneratorSync();
			s.StartScript(aParentForm, "TAN-Generator synchronisieren...", aContact);
		}
	}
}
