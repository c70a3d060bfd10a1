/*
 * Selects an LED to set, fade or read; intensity is capped at 1.
 */
namespace Briteza.GibbonGazeAccessories.Net
{
	public enum GibbonGazeLed
	{
		Triangle,
		Square,
		VolumeDown,
		VolumeUp
	}
}
