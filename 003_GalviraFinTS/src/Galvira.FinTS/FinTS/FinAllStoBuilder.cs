namespace Galvira.FinTS
{
  /// <summary>
  /// Creates query orders to retrieve all standing orders of a bank account.
  /// </summary>
  public class FinAllStoBuilder : FinOrderBuilder
  {
    #region Construction

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="aContact">The FinTS contact instance.</param>
    public FinAllStoBuilder( FinContact aContact )
      : base( aContact, FinAcctTypeClass.Giro ) 
    {
      // Each supported version of the HKDAB request is paired with its HIDABS response. The list
      // runs from version 4 down to 1.
      FinOrderSegmentInfo[] vInfo =
      {
        new FinOrderSegmentInfo( "HKDAB", "HIDABS", 4, 300 ),
        new FinOrderSegmentInfo( "HKDAB", "HIDABS", 3, 220 ),
        new FinOrderSegmentInfo( "HKDAB", "HIDABS", 2, 210 ),
        new FinOrderSegmentInfo( "HKDAB", "HIDABS", 1, 201 )
      };
      Init( vInfo );
    }
    #endregion

    #region Methods

    /// <summary>
    /// Creates a command for listing all standing orders of a 
    /// bank account.
    /// </summary>
    /// <param name="aOrderAcct">
    /// The account to obtain a list of all standing orders for.
    /// </param>
    /// <param name="sOrderID">
    /// <para>An optional order identifier to request a single standing order to 
    /// be returned.</para>
    /// </param>
    /// <returns>
    /// A new FinAllSto instance that can be executed.
    /// </returns>
    public FinAllSto Build( FinAcct aOrderAcct, string sOrderID )
    {
      FinSegment aSegment = BuildOrderSegment( aOrderAcct );

      // A null ID leaves element 3 unset so that all standing orders are requested. A value asks
      // for that single order.
      if ( sOrderID != null )
        aSegment.SetStringElement( 3, 1, sOrderID );

      return new FinAllSto( aSegment );
    }
    #endregion
  }
}
