/*
 * Outcome of a jack query; Failed is also returned before initialization.
 */
namespace Briteza.CommonAccessories
{
	public enum AudioJackState
	{
		Enabled,
		Disabled,
		Failed
	}
}
