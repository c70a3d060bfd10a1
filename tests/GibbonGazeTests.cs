/*
 * Checks GibbonGaze feature by feature: each test gets a fresh instance, initialized in the
 * constructor and uninitialized in Dispose, drives one feature and reads it back. Native readings
 * are seeded with setenv before the call, and raw SusiWrapper calls change device state behind
 * GibbonGaze.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Briteza.CommonAccessories;
using Briteza.GibbonGazeAccessories.Net.SusiSupport;
using Xunit;

namespace Briteza.GibbonGazeAccessories.Net.Tests
{
	/// <summary>
	/// Runs against the stand-in in stubs/Susi4. Its state is one per process, and the tests of one
	/// class never run in parallel with each other.
	/// </summary>
	public class GibbonGazeTests : IDisposable
	{
		private readonly GibbonGaze _gaze = new GibbonGaze();

		/// <summary>
		/// The stand-in reads the native environment, which Environment.SetEnvironmentVariable does
		/// not reach on Linux. An empty value counts as no reading.
		/// </summary>
		[DllImport("libc")]
		private static extern int setenv(string name, string value, int overwrite);

		/// <summary>
		/// xUnit builds a new instance per test, so this Initialize runs before every test and
		/// fails it early.
		/// </summary>
		public GibbonGazeTests()
		{
			Assert.True(_gaze.Initialize());
		}

		/// <summary>
		/// Also runs after the test that already uninitialized, so a second Uninitialize must not
		/// throw.
		/// </summary>
		public void Dispose()
		{
			_gaze.Uninitialize();
		}

		[Fact]
		public void DeviceCallsBeforeInitializeThrowButAudioJackStateFails()
		{
			var gaze = new GibbonGaze();
			Assert.Throws<NotInitializedExcepetion>(() => gaze.IsButtonEnabled(GibbonGazeButton.Square));
			Assert.Throws<NotInitializedExcepetion>(() => gaze.SetTriggerEnabled(GibbonGazeTrigger.WakeOnGaze, true));
			Assert.Throws<NotInitializedExcepetion>(() => gaze.AnimateLedIntensity(GibbonGazeLed.Square, 0, 1, 10));
			Assert.Throws<NotInitializedExcepetion>(() => gaze.GetHardwareInfo());
			Assert.Throws<NotInitializedExcepetion>(() => gaze.IsAudioJackDevice("USB Audio CODEC Speakers"));
			// The jack state is the exception: it answers Failed instead of throwing, while
			// IsAudioJackDevice above still throws.
			Assert.Equal(AudioJackState.Failed, gaze.GetAudioJackState());
		}

		[Fact]
		public void InitializeAgainAnswersTrueAndUninitializeStopsDeviceCalls()
		{
			// Initializing an already initialized instance still answers true.
			Assert.True(_gaze.Initialize());
			_gaze.Uninitialize();
			Assert.Throws<NotInitializedExcepetion>(() => _gaze.IsEyeTrackerPowered());
		}

		[Fact]
		public void EachButtonIsEnabledApartFromTheOthers()
		{
			var buttons = (GibbonGazeButton[]) Enum.GetValues(typeof(GibbonGazeButton));
			foreach (var button in buttons)
			{
				// Clearing every button first removes whatever an earlier test or loop pass left
				// enabled.
				foreach (var other in buttons)
					_gaze.SetButtonEnabled(other, false);
				_gaze.SetButtonEnabled(button, true);
				foreach (var other in buttons)
					Assert.Equal(other == button, _gaze.IsButtonEnabled(other));
				_gaze.SetButtonEnabled(button, false);
				Assert.False(_gaze.IsButtonEnabled(button));
			}
		}

		[Fact]
		public void EachTriggerIsEnabledApartFromTheOthers()
		{
			var triggers = (GibbonGazeTrigger[]) Enum.GetValues(typeof(GibbonGazeTrigger));
			foreach (var trigger in triggers)
			{
				// Same pattern as the buttons, but without a final disable, so the last trigger
				// stays enabled.
				foreach (var other in triggers)
					_gaze.SetTriggerEnabled(other, false);
				_gaze.SetTriggerEnabled(trigger, true);
				foreach (var other in triggers)
					Assert.Equal(other == trigger, _gaze.IsTriggerEnabled(other));
			}
		}

		[Fact]
		public void LedIntensityReadsBackPerLedAndIsCappedAtOne()
		{
			_gaze.SetLedIntensity(GibbonGazeLed.Triangle, 0.42f);
			// 1.5 is above the cap and must read back as 1.0; the other three must equal exactly
			// what was set.
			_gaze.SetLedIntensity(GibbonGazeLed.Square, 1.5f);
			_gaze.SetLedIntensity(GibbonGazeLed.VolumeDown, 0.25f);
			_gaze.SetLedIntensity(GibbonGazeLed.VolumeUp, 0.5f);
			Assert.Equal(0.42f, _gaze.GetLedIntensity(GibbonGazeLed.Triangle));
			Assert.Equal(1.0f, _gaze.GetLedIntensity(GibbonGazeLed.Square));
			Assert.Equal(0.25f, _gaze.GetLedIntensity(GibbonGazeLed.VolumeDown));
			Assert.Equal(0.5f, _gaze.GetLedIntensity(GibbonGazeLed.VolumeUp));
		}

		/// <summary>
		/// Each wait is on another LED's short fade, so that the timer has ticked past the state checked.
		/// </summary>
		[Fact]
		public void FadeEndsOnTargetAndStopsWhenFinishedOrSet()
		{
			_gaze.AnimateLedIntensity(GibbonGazeLed.Triangle, 0, 1, 60000);
			// Setting an LED mid-fade must cancel its 60-second fade, or Triangle would drift off
			// 0.25 before the checks below.
			_gaze.SetLedIntensity(GibbonGazeLed.Triangle, 0.25f);
			_gaze.AnimateLedIntensity(GibbonGazeLed.VolumeDown, 0.25f, 0.75f, 10);
			_gaze.AnimateLedIntensity(GibbonGazeLed.Square, 0, 1, 50);
			Assert.True(SpinWait.SpinUntil(() => _gaze.GetLedIntensity(GibbonGazeLed.Square) == 1.0f, 5000));
			Assert.Equal(0.25f, _gaze.GetLedIntensity(GibbonGazeLed.Triangle));
			Assert.Equal(0.75f, _gaze.GetLedIntensity(GibbonGazeLed.VolumeDown));
			// Writes straight through SusiWrapper, bypassing GibbonGaze; the final check expects
			// Square at 0.0 after another fade has run, which holds only if Square's finished fade
			// no longer writes.
			SusiWrapper.SusiLedSetIntensity(11, 0);
			_gaze.AnimateLedIntensity(GibbonGazeLed.VolumeUp, 0, 1, 50);
			Assert.True(SpinWait.SpinUntil(() => _gaze.GetLedIntensity(GibbonGazeLed.VolumeUp) == 1.0f, 5000));
			Assert.Equal(0.0f, _gaze.GetLedIntensity(GibbonGazeLed.Square));
		}

		[Fact]
		public void EyeTrackerAndSecondaryDisplayArePoweredApart()
		{
			_gaze.SetEyeTrackerPowered(true);
			_gaze.SetSecondaryDisplayPowered(false);
			Assert.True(_gaze.IsEyeTrackerPowered());
			Assert.False(_gaze.IsSecondaryDisplayPowered());
			_gaze.SetEyeTrackerPowered(false);
			_gaze.SetSecondaryDisplayPowered(true);
			Assert.False(_gaze.IsEyeTrackerPowered());
			Assert.True(_gaze.IsSecondaryDisplayPowered());
		}

		[Fact]
		public void CpuTemperatureIsConvertedFromWholeKelvin()
		{
			// Seeds the reading with 3231, which must come back as 323 whole kelvin.
			setenv("SUSI4_VALUE_131072", "3231", 1);
			Assert.Equal(323f, _gaze.GetCpuTemperature(GibbonGazeTemperatureUnit.KelvinInt));
			// From whole kelvin: 323 − 273.15 = 49.85 °C, and 49.85 × 1.8 + 32 = 121.73 °F; the
			// 0.001 tolerance absorbs float error.
			Assert.Equal(49.85f, _gaze.GetCpuTemperature(GibbonGazeTemperatureUnit.CelsiusInt), 0.001f);
			Assert.Equal(121.73f, _gaze.GetCpuTemperature(GibbonGazeTemperatureUnit.FahrenheitInt), 0.001f);
			// Emptying the variable keeps 3231 from reaching later tests in this process; with no
			// reading, Kelvin must read 0 rather than throw.
			setenv("SUSI4_VALUE_131072", "", 1);
			Assert.Equal(0f, _gaze.GetCpuTemperature(GibbonGazeTemperatureUnit.KelvinInt));
		}

		[Fact]
		public void BatteryWordIsReadAsSignedByItsCommand()
		{
			setenv("SUSI4_SMB_1_22_13", "85", 1);
			Assert.Equal(85, _gaze.GetBatteryInfo(GibbonGazeBatteryInfo.RelativeStateOfCharge));
			setenv("SUSI4_SMB_1_22_13", "0xFFFF", 1);
			// 0xFFFF is taken as a signed 16-bit word, so it reads -1 rather than 65535.
			Assert.Equal(-1, _gaze.GetBatteryInfo(GibbonGazeBatteryInfo.RelativeStateOfCharge));
			setenv("SUSI4_SMB_1_22_13", "", 1);
			Assert.Equal(0, _gaze.GetBatteryInfo(GibbonGazeBatteryInfo.RelativeStateOfCharge));
		}

		[Fact]
		public void HardwareInfoUnpacksEachVersionAndReadsTheBios()
		{
			// Each packed value unpacks as top byte major, next byte minor, low part build:
			// 0x01020003 gives 1.2.3.
			setenv("SUSI4_VALUE_65536", "0x01020003", 1);
			// The second value feeds LibraryVersion and the third FirmwareVersion, unlike the
			// constructor's parameter order.
			setenv("SUSI4_VALUE_65537", "0x02030004", 1);
			setenv("SUSI4_VALUE_65538", "0x03040005", 1);
			setenv("SUSI4_STRING_4", "BIOS 1.07", 1);
			var info = _gaze.GetHardwareInfo();
			Assert.Equal(new Version(1, 2, 3), info.DriverVersion);
			Assert.Equal(new Version(2, 3, 4), info.LibraryVersion);
			Assert.Equal(new Version(3, 4, 5), info.FirmwareVersion);
			Assert.Equal("BIOS 1.07", info.BiosVersion);
		}

		[Fact]
		public void AudioJackDeviceNeedsAllFourKeywords()
		{
			// A name carrying all four words matches; without CODEC it does not, nor does an empty
			// name.
			Assert.True(_gaze.IsAudioJackDevice("Speakers (USB Audio CODEC)"));
			Assert.False(_gaze.IsAudioJackDevice("Speakers (USB Audio)"));
			Assert.False(_gaze.IsAudioJackDevice(""));
		}

		[Fact]
		public void AudioJackStateFollowsItsComponent()
		{
			// Sets component 13 directly through SusiWrapper; 1 must read as Enabled and 0 as
			// Disabled.
			SusiWrapper.SusiComponentSetCtrl(13, 1);
			Assert.Equal(AudioJackState.Enabled, _gaze.GetAudioJackState());
			SusiWrapper.SusiComponentSetCtrl(13, 0);
			Assert.Equal(AudioJackState.Disabled, _gaze.GetAudioJackState());
		}
	}
}
