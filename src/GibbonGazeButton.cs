/*
 * Selects a button for IsButtonEnabled and SetButtonEnabled; each toggles independently.
 */
namespace Briteza.GibbonGazeAccessories.Net
{
	public enum GibbonGazeButton
	{
		Triangle,
		Square,
		VolumeDown,
		VolumeUp
	}
}
