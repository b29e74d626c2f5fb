using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// A FinModifySto instance modifies a standing funds transfer order.
  /// </summary>
  public class FinModifySto : FinOrder
  {
    #region FinModifySto construction and properties

    internal FinModifySto( FinSegment aOrderSegment )
      : base( aOrderSegment )
    {
    }
    #endregion

    #region Properties

    /// <summary>
    /// Contains the old order ID of a standing order that has been altered.
    /// </summary>
    public string OldOrderID 
    { 
      get
      {
        return m_sOldOrderID;
      }
    }
    private string m_sOldOrderID;
    #endregion

    #region OnComplete

    /// <summary>
    /// Sets the new order ID and the old order ID from the response.
    /// </summary>
    protected override void OnExecuteComplete()
    {
      // Response element 2 holds the new order ID and element 3 the old one. Without a response
      // segment neither changes.
      FinSegment aResponseSegment = this.ResponseSegment;
      if ( aResponseSegment != null )
      {
        this.SetOrderID( aResponseSegment.GetStringElement( 2, 1 ) );
        m_sOldOrderID = aResponseSegment.GetStringElement( 3, 1 );
      }
    }
    #endregion
  }
}
