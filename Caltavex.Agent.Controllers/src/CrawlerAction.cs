namespace Caltavex
{
    /// <summary>
    /// None or Inspect, chosen per crawled item.
    /// </summary>
    public enum CrawlerAction
    {
	    /// <summary>
	    /// None
	    /// </summary>
        None,

	    /// <summary>
	    /// Inspect
	    /// </summary>
        Inspect
    }
}
