namespace Briteza.GibbonGazeAccessories.Net
{
	/// <summary>
	/// Each unit is computed from the reading truncated to whole kelvin.
	/// </summary>
	public enum GibbonGazeTemperatureUnit
	{
		CelsiusInt,
		FahrenheitInt,
		KelvinInt
	}
}
