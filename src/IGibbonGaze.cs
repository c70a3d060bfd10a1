namespace Briteza.GibbonGazeAccessories.Net
{
	/// <summary>
	/// The device's buttons, triggers, LEDs, power switches and sensors. Every call but Initialize and
	/// Uninitialize throws NotInitializedExcepetion until Initialize has answered true.
	/// </summary>
	public interface IGibbonGaze
	{
		bool Initialize();
		void Uninitialize();
		bool IsButtonEnabled(GibbonGazeButton button);
		void SetButtonEnabled(GibbonGazeButton button, bool enabled);
		bool IsTriggerEnabled(GibbonGazeTrigger trigger);
		void SetTriggerEnabled(GibbonGazeTrigger trigger, bool enabled);
		float GetLedIntensity(GibbonGazeLed led);
		void SetLedIntensity(GibbonGazeLed led, float intensity);
		void AnimateLedIntensity(GibbonGazeLed led, float fromIntensity, float toIntensity, int durationMs);
		bool IsEyeTrackerPowered();
		void SetEyeTrackerPowered(bool powered);
		bool IsSecondaryDisplayPowered();
		void SetSecondaryDisplayPowered(bool powered);
		float GetCpuTemperature(GibbonGazeTemperatureUnit unit);
		short GetBatteryInfo(GibbonGazeBatteryInfo info);
		GibbonGazeHardwareInfo GetHardwareInfo();
	}
}
