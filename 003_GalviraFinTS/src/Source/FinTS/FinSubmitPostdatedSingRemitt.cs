namespace Galvira.FinTS
{
	/// <summary>
	/// Einreichen von Terminüberweisungsaufträgen (HKTUE)
	/// </summary>
	public class FinSubmitPostdatedSingRemitt : FinOrder
	{
		/// <summary>
		/// Konstruktor: Erzeugt einen neuen Terminüberweisungsauftrag auf Basis
		/// des angegebenen Auftragssegments.
		/// </summary>
		/// <param name="aOrderSegment">Das Auftragssegment, auf dem der Auftrag basieren soll.</param>
		internal FinSubmitPostdatedSingRemitt(FinSegment aOrderSegment)
				: base(aOrderSegment)
		{
		}

		/// <summary>
		/// Diese Methode wird gerufen, nachdem der Auftrag ausgeführt wurde.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			// Without a response segment no order ID is set. Otherwise the ID comes from element
			// 2, component 1.
			FinSegment aResponseSegment = ResponseSegment;
			if (aResponseSegment != null)
			{
				// Im Antwortsegment die Auftragsidentifikation abholen
				SetOrderID(aResponseSegment.GetStringElement(2, 1));
			}
		}
	}
}
