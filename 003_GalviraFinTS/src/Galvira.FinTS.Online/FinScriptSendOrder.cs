/*
 * Sends one or more orders to the bank inside one dialog opened with the given customer ID. The
 * static Execute overloads check their arguments, wrap them in a script and pass it to StartScript
 * with a progress caption. The base class then calls OnRunScript, which sends the orders in array
 * order and stops at the first failure.
 */
using System;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
  public class FinScriptSendOrder : FinScript
  {
    FinOrder[] m_vOrders;
    string m_sCustID;

    /// <summary>
    /// Wraps the single order in a one-element array so OnRunScript treats both constructors alike;
    /// sCustID is not checked and may be null.
    /// </summary>
    public FinScriptSendOrder(FinOrder aOrder, string sCustID)
    {
      if (aOrder == null) {
        throw new ArgumentNullException();
      }
      m_vOrders = new FinOrder[1];
      m_vOrders[0] = aOrder;
      m_sCustID = sCustID;
    }


    public FinScriptSendOrder(FinOrder[] vOrders, string sCustID)
    {
      if (vOrders == null) {
        throw new ArgumentNullException();
      }
      m_vOrders = vOrders;
      m_sCustID = sCustID;
    }

    
    protected override void OnRunScript(FinOnlineBanking aBanking, FinContact aContact)
    {
      FinOnlineBankingResult nResult;
      nResult = aBanking.BeginDialog(aContact, m_sCustID);
      if (nResult != FinOnlineBankingResult.Success) {
        return;
      }
      // A TAN is asked for only when the contact uses PIN/TAN and the bank parameter data returns
      // a value above zero for this order type.
      foreach (FinOrder aOrder in m_vOrders) {
        int nTanNumber = aContact.BPD.TanRequired(aOrder.OrderType);
        bool fAskTan = aContact.IsPinTan && (nTanNumber > 0);
        nResult  = aBanking.SendOrder(aOrder, fAskTan);
        if (nResult != FinOnlineBankingResult.Success) {
          break;
        }
      }
      // Runs after a send failure too, so the opened dialog is closed; an empty array just opens
      // and closes it.
      aBanking.TermDialog();
    }
    

    /// <summary>
    /// Executes the banking script with customer ID.
    /// </summary>
    /// <param name="aContact">Bank contact.</param>
    public static void Execute(System.Windows.Forms.Form aParentForm, FinContact aContact, FinOrder aOrder, string sCustID)
    {
      if (aContact == null || aOrder == null) {
        throw new ArgumentNullException();
      }
      FinScriptSendOrder aScript = new FinScriptSendOrder(aOrder, sCustID);
      aScript.StartScript(aParentForm, "Auftrag senden...", aContact);
    }

    public static void Execute(System.Windows.Forms.Form aParentForm, FinContact aContact, FinOrder[] vOrders, string sCustID)
    {
      if (aContact == null || vOrders == null) {
        throw new ArgumentNullException();
      }
      FinScriptSendOrder aScript = new FinScriptSendOrder(vOrders, sCustID);
      aScript.StartScript(aParentForm, "Aufträge senden...", aContact);
    }

  }
}
