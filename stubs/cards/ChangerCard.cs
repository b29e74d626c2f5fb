// Stand-in smart cards: a card changer in one reader. A slot file names the card in the reader
// ("<kind> <state file>"); at each power-up the changer reads it and, if it names another card,
// puts that card in, so tests switch cards without a new card program.
using System;
using System.IO;

namespace Stubs.Cards
{
	public class ChangerCard : VpcdCard
	{
		private string m_sSlotFile;
		private string m_sInserted;
		private VpcdCard m_aCard;

		public ChangerCard(string sSlotFile)
		{
			m_sSlotFile = sSlotFile;
			Reset();
		}

		/// <summary>
		/// The card of the kind ("zka", "ddv", "vrn") over the state file.
		/// </summary>
		public static VpcdCard Create(string sKind, string sStateFile)
		{
			CardState aState = new CardState(sStateFile);
			switch (sKind)
			{
				case "zka": return new ZkaCard(aState);
				case "ddv": return new DdvCard(aState);
				case "vrn": return new VrnCard(aState);
			}
			throw new ArgumentException("unknown card: " + sKind);
		}

		protected internal override byte[] Atr
		{
			get { return m_aCard.Atr; }
		}

		protected internal override void Reset()
		{
			string sSlot = File.ReadAllText(m_sSlotFile).Trim();
			if (sSlot != m_sInserted)
			{
				int n = sSlot.IndexOf(' ');
				m_aCard = Create(sSlot.Substring(0, n), sSlot.Substring(n + 1));
				m_sInserted = sSlot;
			}
			m_aCard.Reset();
		}

		protected internal override byte[] Process(byte[] vbAPDU)
		{
			return m_aCard.Process(vbAPDU);
		}
	}
}
