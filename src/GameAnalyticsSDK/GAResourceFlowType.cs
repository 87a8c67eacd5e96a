/*
 * Resource flow direction, Source or Sink, with Undefined as zero.
 */
namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType
	{
		Undefined = 0,
		Source,
		Sink
	}
}
