using System;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
  /// <summary>
  /// Banking script that changes the online PIN.
  /// </summary>
  public class FinScriptChangePin : FinScript
  {

    /// <summary>
    /// Runs inside the script started by Execute; the whole PIN change for this contact is left to
    /// FinOnlineBanking.ChangePin.
    /// </summary>
    protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
    {
      // Perform change PIN order.
      aBanking.ChangePin(aContact);
    }


    /// <summary>
    /// Executes the banking script to change the PIN.
    /// </summary>
    /// <param name="aContact">Bank contact.</param>
    public static void Execute(System.Windows.Forms.Form aParentForm, FinContact aContact)
    {
      // A null contact is rejected before any script is created; aParentForm is not checked here.
      if (aContact == null) {
        throw new ArgumentNullException();
      }
      FinScriptChangePin aScript = new FinScriptChangePin();
      aScript.StartScript(aParentForm, "Online-PIN ändern...", aContact);
    }

  }
}
