namespace Galvira.FinTS
{
	/// <summary>
	/// Klasse, die Dauerauftrag-Änderungsaufträge (HKDAN) erzeugt.
	/// </summary>
	public class FinModifyStoBuilder: FinStoBuilder
	{
		/// <summary>
		/// Konstruktor: Erzeugt einen neuen FinModifyStoBuilder.
		/// </summary>
		/// <param name="aContact">Das FinContact-Objekt, für das der Auftrag erzeugt werden soll.</param>
		public FinModifyStoBuilder(FinContact aContact): base(aContact)
		{
			// Versions 5 down to 2 of HKDAN, each paired with its parameter segment HIDANS.
			FinOrderSegmentInfo[] vSegmentInfo = {
					new FinOrderSegmentInfo("HKDAN", "HIDANS", 5, 300),
					new FinOrderSegmentInfo("HKDAN", "HIDANS", 4, 220),
					new FinOrderSegmentInfo("HKDAN", "HIDANS", 3, 210),
					new FinOrderSegmentInfo("HKDAN", "HIDANS", 2, 201)
			};
			Init(vSegmentInfo);
			SetParamsGD(14, 19);
		}

		/// <summary>
		/// Minimale Vorlaufzeit in Kalendertagen.
		/// </summary>
		public int MinLeadTime
		{
			get
			{
				// Index 2 of the parameter segment; index 3 holds the maximum, and 4 to 13 are the
				// flags for which fields may be modified.
				return GetIntegerParameter(2);
			}
		}

		/// <summary>
		/// Maximale Vorlaufzeit in Kalendertagen.
		/// </summary>
		public int MaxLeadTime
		{
			get
			{
				return GetIntegerParameter(3);
			}
		}


		/// <summary>
		/// Verfügbare Turnus-Monate.
		/// </summary>
		public string PeriodLenInMonths
		{
			get
			{
				// Indexes 15 to 18 are returned as raw strings, with no parsing.
				return GetStringParameter(15);
			}
		}


		/// <summary>
		/// Verfügbare Ausführungstage im Monat.
		/// </summary>
		public string MonthDaysAvailable
		{
			get
			{
				return GetStringParameter(16);
			}
		}


		/// <summary>
		/// Verfügbare Turnus-Wochen.
		/// </summary>
		public string PeriodLenInWeeks
		{
			get
			{
				return GetStringParameter(17);
			}
		}


		/// <summary>
		/// Verfügbare Ausführungstage in der Woche.
		/// </summary>
		public string WeekDaysAvailable
		{
			get
			{
				return GetStringParameter(18);
			}
		}

		/// <summary>
		/// Wahr, wenn die Kontoverbindung des Empfängers geändert werden kann.
		/// </summary>
		public bool PayeeAcctModifiable
		{
			get
			{
				return GetBoolParameter(4);
			}
		}

		/// <summary>
		/// Wahr, wenn der Name des Empfängers geändert werden kann.
		/// </summary>
		public bool PayeeNameModifiable
		{
			get
			{
				return GetBoolParameter(5);
			}
		}

		/// <summary>
		/// Wahr, wenn der AUFTRAGS-BETRAG modifiziert werden kann.
		/// </summary>
		public bool AmtModifiable
		{
			get
			{
				return GetBoolParameter(6);
			}
		}

		/// <summary>
		/// Wahr, wenn der TEXTSCHLÜSSEL modifiziert werden kann.
		/// </summary>
		public bool TextKeyModifiable
		{
			get
			{
				return GetBoolParameter(7);
			}
		}

		/// <summary>
		/// Wahr, wenn der WIEDERKEHRENDE VERWENDUNGSZWECK modifiziert werden kann.
		/// </summary>
		public bool PaymtPurposeModifiable
		{
			get
			{
				return GetBoolParameter(8);
			}
		}

		/// <summary>
		/// Wahr, wenn das ERSTE AUSFÜHRUNGSDATUM modifiziert werden kann.
		/// </summary>
		public bool FirstScheduledDateMod
		{
			get
			{
				return GetBoolParameter(9);
			}
		}

		/// <summary>
		/// Wahr, wenn die ZEITEINHEIT modifiziert werden kann.
		/// </summary>
		public bool TimeUnitModifiable
		{
			get
			{
				return GetBoolParameter(10);
			}
		}

		/// <summary>
		/// Wahr, wenn der TURNUS modifiziert werden kann.
		/// </summary>
		public bool PeriodLenModifiable
		{
			get
			{
				return GetBoolParameter(11);
			}
		}

		/// <summary>
		/// Wahr, wenn der AUSFÜHRUNGSTAG modifiziert werden kann.
		/// </summary>
		public bool ExecDayModifiable
		{
			get
			{
				return GetBoolParameter(12);
			}
		}

		/// <summary>
		/// Wahr, wenn das LETZTE AUSFÜHRUNGSDATUM modifiziert werden kann.
		/// </summary>
		public bool LastScheduledDateModif
		{
			get
			{
				return GetBoolParameter(13);
			}
		}


		/// <summary>
		/// Erzeugt einen neuen Auftrag zur Änderung eines Dauerauftrags.
		/// </summary>
		/// <param name="aRemitt">Der Dauerauftrag, der in den Auftrag eingetragen wird. Darf nicht null sein.</param>
		/// <returns>Neues Auftragsobjekt.</returns>
		public override FinOrder Build(FinRemitt aRemitt)
		{
			if (aRemitt == null)
			{
				throw new System.ArgumentNullException();
			}
			// Only FinSto objects are accepted, because the segment is built from standing-order
			// fields through BuildStoSegment.
			if (aRemitt is FinSto == false)
			{
				throw new System.ArgumentException();
			}

			// Erzeuge Auftragssegment HKDAN
			FinSegment aHKDAN = BuildStoSegment((FinSto)aRemitt);

			// Erzeuge Auftrag
			FinOrder aOrder = new FinModifySto(aHKDAN);
			// Amount, challenge class 10 and the payee account number are stored on the order for
			// the TAN challenge.
			aOrder.OrderAmount = aRemitt.Amount;
			aOrder.OrderChallengeClass = 10;
			aOrder.OrderChallengeParameter = aRemitt.PayeePayerAcct.AcctNo;
			return aOrder;
		}
	}
}
