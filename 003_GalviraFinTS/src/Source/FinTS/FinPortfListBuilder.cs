#if !COMPACT_FRAMEWORK

namespace Galvira.FinTS
{
	/// <summary>
	/// Klasse, die Depotaufstellungsaufträge (HKWPD) erzeugt.
	/// </summary>
	public class FinPortfListBuilder: FinOrderBuilder
	{
		/// <summary>
		/// Wahr, wenn die Angabe einer maximalen Anzahl von Einträgen erlaubt ist.
		/// </summary>
		public bool MaxEntriesAllowed
		{
			get
			{
				return GetBoolParameter(1);
			}
		}

		/// <summary>
		/// Wahr, wenn die Bestandswährung in der Depotaufstellung angegeben werden kann.
		/// </summary>
		public bool PortfolioSecListCcyAvail
		{
			get
			{
				return GetBoolParameter(2);
			}
		}

		/// <summary>
		/// Wahr, wenn die Kursqualität angegeben werden kann.
		/// </summary>
		public bool ExchRateQualityAvailable
		{
			get
			{
				return GetBoolParameter(3);
			}
		}

		/// <summary>
		/// Erzeugt einen neuen Auftrag zur Abfrage der Depotaufstellung.
		/// </summary>
		public FinPortfList Build(FinAcct aOrderAcct, string sPortfolioSecurListCcy,
				FinExchRateQuality nExchRateQuality, int nMaxNoEntries, string sScrollRef)
		{
			// Erzeuge Auftragssegment HKWPD
			FinSegment aHKWPD = BuildOrderSegment(aOrderAcct);

			int nParamOpt = 3;
			if (SegmentVersion >= 4)
			{
				// Bestandswährung und Kursqualität setzen
				if (sPortfolioSecurListCcy != null)
				{
					aHKWPD.SetStringElement(nParamOpt, 1, sPortfolioSecurListCcy);
				}
				++nParamOpt;
				if (nExchRateQuality != FinExchRateQuality.Unknown)
				{
					aHKWPD.SetIntegerElement(nParamOpt, 1, (int)nExchRateQuality);
				}
				++nParamOpt;
			}

			// Maximale Anzahl Einträge und Aufsetzpunkt setzen
			if (nMaxNoEntries > 0)
			{
				aHKWPD.SetIntegerElement(nParamOpt, 1, nMaxNoEntries);
			}
			++nParamOpt;
			if (sScrollRef != null)
			{
				aHKWPD.SetStringElement(nParamOpt, 1, sScrollRef);
			}
			++nParamOpt;

			// Erzeuge Auftrag
			return new FinPortfList(aHKWPD);
		}

		/// <summary>
		/// Konstruktor: Erzeugt einen neuen FinPortfListBuilder.
		/// </summary>
		/// <param name="aContact">Das FinContact-Objekt, für das der Auftrag erzeugt werden soll.</param>
		public FinPortfListBuilder(FinContact aContact): base(aContact, FinAcctTypeClass.Portfolio)
		{
			FinOrderSegmentInfo[] vSegmentInfo = {
					new FinOrderSegmentInfo("HKWPD", "HIWPDS", 6, 300),
					new FinOrderSegmentInfo("HKWPD", "HIWPDS", 5, 220),
					new FinOrderSegmentInfo("HKWPD", "HIWPDS", 4, 220),
					new FinOrderSegmentInfo("HKWPD", "HIWPDS", 3, 210),
					new FinOrderSegmentInfo("HKWPD", "HIWPDS", 2, 201)
			};
			Init(vSegmentInfo);
		}
	}
}
#endif
