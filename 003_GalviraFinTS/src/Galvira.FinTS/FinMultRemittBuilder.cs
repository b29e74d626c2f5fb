namespace Galvira.FinTS
{
	/// <summary>
	/// Builder for multiple credit transfer orders, submitted as DTAUS file.
	/// </summary>
	public class FinMultRemittBuilder : FinMultOrderBuilder
	{
		/// <summary>Builds the multiple credit transfer order from a FinRemitt data structure.</summary>
		/// <param name="aRemitt">FinRemitt to build order for.</param>
		/// <returns>A <see cref="FinMultOrder"/> object.</returns>
		public FinMultOrder Build(FinRemitt aRemitt)
		{
			// convert FinRemitt to DTAUS and use its bytes as the data in the FinMultOrder
			FinDtaBuilder aDTA = FinDtaBuilder.GenerateDTAUS(aRemitt, FinDtaBase.DtausType.CustomerCredit);
			// The whole customer-credit DTAUS file is serialised, and its bytes become the order
			// payload unchanged.
			byte[] vbFile = aDTA.ToBytes();

			FinByteBuffer vbData = new FinByteBuffer(vbFile);

			// The ordering customer's account is taken from the FinRemitt; the segment versions
			// were set in the constructor, HKSUB 6 down to 3.
			return Build(aRemitt.OrderingCustAcct, vbData);
		}

		/// <summary>
		/// Initializes a new instance of the FinMultRemittBuilder class.
		/// </summary>
		public FinMultRemittBuilder(FinContact aContact) : base(aContact)
		{
			// Specify desired order protocol versions.
			FinOrderSegmentInfo[] aSegmentInfo =
			{
				new FinOrderSegmentInfo("HKSUB", "HISUBS", 6, 300),
				new FinOrderSegmentInfo("HKSUB", "HISUBS", 5, 220),
				new FinOrderSegmentInfo("HKSUB", "HISUBS", 4, 210),
				new FinOrderSegmentInfo("HKSUB", "HISUBS", 3, 201),
			};

			// Initialize the builder with the supported protocol versions.
			base.Init (aSegmentInfo);
		}
	}
}
