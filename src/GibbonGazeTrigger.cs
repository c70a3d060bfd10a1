/*
 * Selects a trigger for IsTriggerEnabled and SetTriggerEnabled; each toggles independently.
 */
namespace Briteza.GibbonGazeAccessories.Net
{
	public enum GibbonGazeTrigger
	{
		SwitchInput1,
		SwitchInput2,
		WakeOnGaze
	}
}
