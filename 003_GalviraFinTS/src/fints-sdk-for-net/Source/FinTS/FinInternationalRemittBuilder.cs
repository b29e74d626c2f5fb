#if !COMPACT_FRAMEWORK
using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Klasse, die Auslandsüberweisungsaufträge (HKAUB) erzeugt.
	/// </summary>
	public class FinInternationalRemittBuilder: FinOrderBuilder
	{
		/// <summary>
		/// Gibt die Version der DTAZV-Satzbeschreibung zurück, die die Bank unterstützt.
		/// </summary>
		public int HandbookVersion
		{
			get
			{
				if (!IsSupported)
				{
					return 0;
				}
				int nSegmentVersion = SegmentVersion;
				if (nSegmentVersion >= 8)
				{
					return GetIntegerParameter(1);
				}
				if (nSegmentVersion == 7)
				{
					return 2004;
				}
				return 2003;
			}
		}

		/// <summary>
		/// Gibt die maximale Anzahl der in einem Auftrag zugelassenen Datensätze zurück.
		/// </summary>
		public int MaxNoTrecs
		{
			get
			{
				if (!IsSupported)
				{
					return 0;
				}
				int nParamOpt = (SegmentVersion >= 8) ? 2 : 1;
				return GetIntegerParameter(nParamOpt);
			}
		}

		/// <summary>
		/// Erzeugt einen neuen Auslandsüberweisungsauftrag.
		/// </summary>
		public FinOrder Build(FinIntRemitt aIntRemitt)
		{
			if (aIntRemitt == null)
			{
				throw new ArgumentNullException();
			}
			if (!aIntRemitt.IsValid)
			{
				throw new ArgumentException();
			}
			if (!IsSupported)
			{
				throw new InvalidOperationException();
			}
			int nHandbookVersion = HandbookVersion;
			FinDtaBuilder aDtaBuilder = FinDtaBuilder.GenerateDTAZV(aIntRemitt, nHandbookVersion);
			byte[] vbData = aDtaBuilder.ToBytes();
			FinByteBuffer aByteBuffer = new FinByteBuffer(vbData);
			FinSegment aHKAUB = _BuildHKAUB(aIntRemitt.OrderingCustAcct, aByteBuffer);
			FinOrder aOrder = new FinOrder(aHKAUB);

			// Die Kontonummer des Zahlungsempfängers für die Tan-Abfrage bestimmen
			string sPayeeAcct;
			string sIbanPayeeAcct = aIntRemitt.PayeeAcct.IBAN;
			if (sIbanPayeeAcct != null)
			{
				sPayeeAcct = sIbanPayeeAcct;
			}
			else
			{
				sPayeeAcct = aIntRemitt.PayeeAcct.AcctNo;
			}
			aOrder.OrderAmount = aIntRemitt.Amount;
			aOrder.OrderChallengeClass = (FinUtil.DigitCount(sPayeeAcct) < 2) ? 21 : 20;
			aOrder.OrderChallengeParameter = sPayeeAcct;
			return aOrder;
		}

		/// <summary>
		/// Erzeugt einen neuen Auslandsüberweisungsauftrag aus einem fertigen Datenpuffer.
		/// </summary>
		public FinOrder Build(FinAcct aOrderingCustAcct, FinByteBuffer aDataBuffer, string sPayeeAcct)
		{
			if (aOrderingCustAcct == null || aDataBuffer == null)
			{
				throw new ArgumentNullException();
			}
			if (aDataBuffer.Length < 256)
			{
				throw new ArgumentException();
			}
			if (!IsSupported)
			{
				throw new InvalidOperationException();
			}
			FinSegment aHKAUB = _BuildHKAUB(aOrderingCustAcct, aDataBuffer);
			FinOrder aOrder = new FinOrder(aHKAUB);

			byte[] vbData = aDataBuffer.Bytes;
			int nChallengeClass;
			if (sPayeeAcct == null)
			{
				// Auftragssumme aus dem letzten Satz des Puffers bestimmen
				nChallengeClass = 60;
				int nOffset = aDataBuffer.Offset + aDataBuffer.Length - 256;
				string sAmount = System.Text.Encoding.ASCII.GetString(vbData, nOffset + 5, 15);
				aOrder.OrderAmount = new SwiftAmt(sAmount, "000");
			}
			else
			{
				nChallengeClass = (FinUtil.DigitCount(sPayeeAcct) < 2) ? 21 : 20;

				// Auftragssumme und Währung aus dem zweiten Satz des Puffers bestimmen
				int nOffset = aDataBuffer.Offset + 256;
				string sCurrency = System.Text.Encoding.ASCII.GetString(vbData, nOffset + 455, 3);
				string sAmount = System.Text.Encoding.ASCII.GetString(vbData, nOffset + 458, 17);
				decimal itAmount = decimal.Parse(sAmount) / 1000m;
				aOrder.OrderAmount = new SwiftAmt(itAmount, sCurrency);
			}

			aOrder.OrderChallengeClass = nChallengeClass;
			aOrder.OrderChallengeParameter = sPayeeAcct;
			return aOrder;
		}

		/// <summary>
		/// Konstruktor: Erzeugt einen neuen FinInternationalRemittBuilder.
		/// </summary>
		/// <param name="aContact">Das FinContact-Objekt, für das der Auftrag erzeugt werden soll.</param>
		public FinInternationalRemittBuilder(FinContact aContact): base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] vSegmentInfo = {
					new FinOrderSegmentInfo("HKAUB", "HIAUBS", 8, 300),
					new FinOrderSegmentInfo("HKAUB", "HIAUBS", 7, 300),
					new FinOrderSegmentInfo("HKAUB", "HIAUBS", 6, 300),
					new FinOrderSegmentInfo("HKAUB", "HIAUBS", 5, 220),
					new FinOrderSegmentInfo("HKAUB", "HIAUBS", 4, 210),
					new FinOrderSegmentInfo("HKAUB", "HIAUBS", 3, 201),
					new FinOrderSegmentInfo("HKAUB", "HIAUBS", 2, 201)
			};
			Init(vSegmentInfo);
		}


		private FinSegment _BuildHKAUB(FinAcct aOrderingCustAcct, FinByteBuffer aDataBuffer)
		{
			FinSegment aHKAUB;
			if (SegmentVersion >= 5)
			{
				// Erzeuge Auftragssegment HKAUB V5+
				aHKAUB = BuildOrderSegment(aOrderingCustAcct);

				if (SegmentVersion >= 8)
				{
					// Handbuchsversion und Auftragsdatenpuffer setzen
					aHKAUB.SetIntegerElement(3, 1, HandbookVersion);
					aHKAUB.SetBinaryElement(4, 1, aDataBuffer);
				}
				else
				{
					// Nur Auftragsdatenpuffer setzen
					aHKAUB.SetBinaryElement(3, 1, aDataBuffer);
				}
			}
			else
			{
				// Erzeuge Auftragssegment HKAUB V2
				aHKAUB = BuildOrderSegment();

				// Auftragsdatenpuffer setzen
				aHKAUB.SetBinaryElement(2, 1, aDataBuffer);
			}
			return aHKAUB;
		}
	}
}
#endif
