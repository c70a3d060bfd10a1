/*
 * Runs the GibbonGaze calls in their required order: Initialize first, exiting with code 1 if it
 * fails, then hardware, sensor and jack reads, eye tracker power, one set and one faded LED, and
 * Uninitialize before returning 0.
 */
using System;
using System.Threading;

namespace Briteza.GibbonGazeAccessories.Net.Example
{
	/// <summary>
	/// Reads the device, switches the eye tracker on and drives two LEDs.
	/// </summary>
	public static class Program
	{
		public static int Main()
		{
			var gaze = new GibbonGaze();
			if (!gaze.Initialize())
			{
				Console.Error.WriteLine("The SUSI 4 library could not be initialized.");
				return 1;
			}
			var hardware = gaze.GetHardwareInfo();
			Console.WriteLine("Driver {0}, firmware {1}, library {2}, BIOS {3}", hardware.DriverVersion,
				hardware.FirmwareVersion, hardware.LibraryVersion, hardware.BiosVersion);
			Console.WriteLine("CPU temperature: {0:0.##} °C", gaze.GetCpuTemperature(GibbonGazeTemperatureUnit.CelsiusInt));
			Console.WriteLine("Battery charge: {0} %", gaze.GetBatteryInfo(GibbonGazeBatteryInfo.RelativeStateOfCharge));
			Console.WriteLine("Audio jack: {0}", gaze.GetAudioJackState());
			gaze.SetEyeTrackerPowered(true);
			Console.WriteLine("Eye tracker powered: {0}", gaze.IsEyeTrackerPowered());
			gaze.SetLedIntensity(GibbonGazeLed.Triangle, 0.5f);
			gaze.AnimateLedIntensity(GibbonGazeLed.Square, 0.0f, 1.0f, 500);
			// Waits 700 ms, longer than the 500 ms fade, so the Square reading below comes after
			// the fade has reached its target of 1.
			Thread.Sleep(700);
			Console.WriteLine("Triangle LED: {0}, Square LED: {1}", gaze.GetLedIntensity(GibbonGazeLed.Triangle),
				gaze.GetLedIntensity(GibbonGazeLed.Square));
			gaze.Uninitialize();
			return 0;
		}
	}
}
