/*
 * Progression states Start, Complete and Fail, with Undefined as zero.
 */
namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Undefined = 0,
		Start,
		Complete,
		Fail
	}
}
