/*
 * Selects which battery value GetBatteryInfo reads; each comes back as a signed 16-bit word, so
 * 0xFFFF reads as -1.
 */
namespace Briteza.GibbonGazeAccessories.Net
{
	public enum GibbonGazeBatteryInfo
	{
		Temperature,
		Voltage,
		Current,
		AverageCurrent,
		RelativeStateOfCharge,
		AbsoluteStateOfCharge,
		RemainingCapacity,
		FullChargeCapacity,
		RunTimeToEmpty,
		AverageTimeToEmpty,
		AverageTimeToFull,
		ChargingCurrent,
		ChargingVolatge,
		BatteryStatus,
		Cycles,
		DesignCapacity,
		SpecificationInfo,
		SerialNumber
	}
}
