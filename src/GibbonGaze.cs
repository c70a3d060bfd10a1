/*
 * Drives the device's hardware through the native SUSI library: starting and stopping it,
 * switching touch-pad buttons, triggers and power components on and off, setting and fading LED
 * brightness, and reading CPU temperature, battery registers and version data. Public enum values
 * are turned into native IDs by the static switch helpers. Apart from library start-up and
 * shutdown, every native call is made under _animationLock, so the thread-pool timer that runs LED
 * fades never interleaves its writes with other calls. The timer exists only while _ledAnimations
 * holds fades and is disposed when the map empties.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Briteza.CommonAccessories;
using Briteza.GibbonGazeAccessories.Net.SusiSupport;

namespace Briteza.GibbonGazeAccessories.Net
{
	public class GibbonGaze : IGibbonGaze, IAudioJackProvider
	{
		/// <summary>
		/// Native touch-pad and button IDs used by GetTouchPadId and GetButtonId. The volume
		/// buttons sit on pad 16 and the shape buttons on pad 32.
		/// </summary>
		private const uint TouchPad1Id = 16;
		private const uint TouchPad2Id = 32;
		private const uint TouchPadButton1Id = 1;
		private const uint TouchPadButton2Id = 2;
		/// <summary>
		/// Board value IDs passed to SusiBoardGetValue: CpuTempId is read by GetCpuTemperature, and
		/// the version IDs by GetHardwareInfo.
		/// </summary>
		private const uint CpuTempId = 131072;
		/// <summary>
		/// SMBus channel and device address used for every battery register read in GetBatteryInfo.
		/// </summary>
		private const uint SmBusId = 1;
		private const byte SmBusAddress = 22;
		private const uint DriverVersionId = 65536;
		private const uint LibraryVersionId = 65537;
		private const uint FirmwareVersionId = 65538;
		private const uint BiosVersionId = 4;
		/// <summary>
		/// Holds at most one running fade per LED. Starting a new fade on the same LED replaces the
		/// old one, and a fixed SetLedIntensity call removes it.
		/// </summary>
		private readonly ConcurrentDictionary<GibbonGazeLed, LedIntensityAnimation> _ledAnimations =
			new ConcurrentDictionary<GibbonGazeLed, LedIntensityAnimation>();

		/// <summary>
		/// Guards every native call, not only animation state, so calls from callers and from timer
		/// ticks run one at a time. Monitor locks are re-entrant, so nested calls such as
		/// StopAnimations inside SetLedIntensity do not deadlock.
		/// </summary>
		private readonly object _animationLock = new object();
		private bool _initialized;
		/// <summary>
		/// A null value means no fade timer is running.
		/// </summary>
		private Timer _animationTimer;

		public bool Initialize()
		{
			// Repeated calls return true without starting the library again.
			if (_initialized)
				return true;
			try
			{
				// Any non-zero status counts as failure. An exception, for example when the DLL
				// cannot be loaded, also leaves the object uninitialised.
				var status = (SusiStatus) SusiWrapper.SusiLibInitialize();
				_initialized = status == SusiStatus.Success;
				return _initialized;
			}
			catch (Exception)
			{
				_initialized = false;
				return _initialized;
			}
		}

		public void Uninitialize()
		{
			if (!_initialized)
				return;
			// The flag is cleared first, so public calls throw from here on even if shutdown
			// itself fails; shutdown exceptions are swallowed.
			_initialized = false;
			try
			{
				// The timer is stopped before the library shuts down, so no later tick writes an
				// LED through it.
				StopAnimations();
				SusiWrapper.SusiLibUninitialize();
			}
			catch (Exception)
			{
			}
		}

		public bool IsButtonEnabled(GibbonGazeButton button)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			// For example, VolumeDown maps to pad 16 and button 2.
			var touchPadId = GetTouchPadId(GibbonGazeToSusiButton(button));
			var buttonId = GetButtonId(GibbonGazeToSusiButton(button));
			var ctrl = 0u;
			lock (_animationLock)
			{
				// A failed read reports the button as disabled, the same as ctrl 0. Only a ctrl of
				// exactly 1 counts as enabled.
				if (SusiWrapper.SusiTouchpadBtnGetCtrl(touchPadId, buttonId, ref ctrl) != 0)
					return false;
			}
			return ctrl == 1;
		}

		public void SetButtonEnabled(GibbonGazeButton button, bool enabled)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			var touchPadId = GetTouchPadId(GibbonGazeToSusiButton(button));
			var buttonId = GetButtonId(GibbonGazeToSusiButton(button));
			lock (_animationLock)
			{
				SusiWrapper.SusiTouchpadBtnSetCtrl(touchPadId, buttonId, enabled ? 1u : 0u);
			}
		}

		public bool IsTriggerEnabled(GibbonGazeTrigger trigger)
		{
			return IsComponentEnabled(GibbonGazeTriggerToSusiComponent(trigger));
		}

		public void SetTriggerEnabled(GibbonGazeTrigger trigger, bool enabled)
		{
			SetComponentEnabled(GibbonGazeTriggerToSusiComponent(trigger), enabled);
		}

		public float GetLedIntensity(GibbonGazeLed led)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			var intensity = 0u;
			lock (_animationLock)
			{
				if (SusiWrapper.SusiLedGetIntensity((uint) GibbonGazeToSusiLed(led), ref intensity) != 0)
					return intensity;
			}
			// The device stores 0 to 100, so a raw value of 75 returns 0.75.
			return intensity/100.0f;
		}

		public void SetLedIntensity(GibbonGazeLed led, float intensity)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			// For example, 0.456 becomes 45 because the cast truncates, and 1.5 becomes 150, which
			// is capped to 100.
			var intensityUInt = Clamp((uint)(intensity * 100.0f), 0, 100);
			lock (_animationLock)
			{
				// A fixed value cancels any fade on this LED, so the next tick cannot overwrite
				// it. The timer stops once no fades remain.
				_ledAnimations.TryRemove(led, out _);
				if (_ledAnimations.Count == 0)
					StopAnimations();
				SusiWrapper.SusiLedSetIntensity((uint) GibbonGazeToSusiLed(led), intensityUInt);
			}
		}

		public void AnimateLedIntensity(GibbonGazeLed led, float fromIntensity, float toIntensity, int durationMs)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			lock (_animationLock)
			{
				// The constructor writes the starting value at once, before the first timer tick.
				_ledAnimations[led] = new LedIntensityAnimation(
					led, fromIntensity, toIntensity, durationMs,
					SetIntensityCallback);
				// The first fade creates the timer, which fires immediately and then every 25 ms.
				// Later fades reuse the running timer.
				_animationTimer = _animationTimer ?? 
					new Timer(AnimationTimerCallback, null, 0, 25);
			}
		}

		public bool IsEyeTrackerPowered() { return IsComponentEnabled(SusiComponent.EyeTracker); }
		public void SetEyeTrackerPowered(bool powered) { SetComponentEnabled(SusiComponent.EyeTracker, powered); }

		public bool IsSecondaryDisplayPowered() { return IsComponentEnabled(SusiComponent.SecondaryDisplay); }
		public void SetSecondaryDisplayPowered(bool powered) { SetComponentEnabled(SusiComponent.SecondaryDisplay, powered); }

		public float GetCpuTemperature(GibbonGazeTemperatureUnit unit)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			var temperature = 0u;
			lock (_animationLock)
			{
				// A failed read returns 0 in every unit.
				if (SusiWrapper.SusiBoardGetValue(CpuTempId, ref temperature) != 0)
					return 0.0f;
			}
			// The raw value is in tenths of a kelvin, and integer division drops the tenth. For
			// example, 3231 becomes 323, which gives 49.85 °C or 121.73 °F.
			var temperatureAsInt = (int) (temperature/10);
			switch (unit)
			{
				case GibbonGazeTemperatureUnit.CelsiusInt:
					return temperatureAsInt - 273.15f;
				case GibbonGazeTemperatureUnit.FahrenheitInt:
					return temperatureAsInt*1.8f - 459.67f;
				case GibbonGazeTemperatureUnit.KelvinInt:
					return temperatureAsInt;
				default:
					throw new ArgumentOutOfRangeException("unit", unit, null);
			}
		}

		public short GetBatteryInfo(GibbonGazeBatteryInfo info)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			ushort result = 0;
			// The battery enum value is the SMBus command byte for the register.
			var cmd = (byte) BatteryInfoToSusiBatteryInfo(info);
			lock (_animationLock)
			{
				if (SusiWrapper.SusiSMBReadWord(SmBusId, SmBusAddress, cmd, ref result) != 0)
					return 0;
			}
			// The 16-bit word is reinterpreted as signed, so 0xFFFF returns -1. A failed read
			// returns 0, which looks the same as a real zero.
			return (short) result;
		}

		public GibbonGazeHardwareInfo GetHardwareInfo()
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			var valueUint = 0u;
			lock (_animationLock)
			{
				SusiWrapper.SusiBoardGetValue(DriverVersionId, ref valueUint);
				// Decoding takes the major version from the top 8 bits, the minor from bits 16 to
				// 23, and the build from the low 16 bits. For example, 0x01020003 becomes 1.2.3.
				var driverVersion = new Version(
					(int) valueUint >> 24,
					(int) (valueUint >> 16) & 0xFF,
					(int) valueUint & 0xFFFF);
				SusiWrapper.SusiBoardGetValue(LibraryVersionId, ref valueUint);
				var libraryVersion = new Version(
					(int) valueUint >> 24,
					(int) (valueUint >> 16) & 0xFF,
					(int) valueUint & 0xFFFF);
				SusiWrapper.SusiBoardGetValue(FirmwareVersionId, ref valueUint);
				var firmwareVersion = new Version(
					(int) valueUint >> 24,
					(int) (valueUint >> 16) & 0xFF,
					(int) valueUint & 0xFFFF);
				// The builder's capacity and buffLen are both 256, so the native call is told how
				// much room the buffer has.
				uint buffLen = 256;
				var valueBuilder = new StringBuilder((int) buffLen);
				SusiWrapper.SusiBoardGetStringA(BiosVersionId, valueBuilder, ref buffLen);
				var biosVersion = valueBuilder.ToString();
				return new GibbonGazeHardwareInfo(driverVersion, firmwareVersion, libraryVersion, biosVersion);
			}
		}

		public bool IsAudioJackDevice(string deviceName)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			if (string.IsNullOrEmpty(deviceName))
				return false;

			var deviceNameLower = deviceName.ToLower();
			// The name must contain all four keywords in any case. "Speakers (USB Audio CODEC)"
			// matches; "Speakers (Realtek Audio)" does not.
			if (new[]
			{
				"speakers",
				"usb",
				"audio",
				"codec",
			}.All(gibbonHeadphonesKeyword => deviceNameLower.Contains(gibbonHeadphonesKeyword)))
				return true;

			return false;
		}

		public AudioJackState GetAudioJackState()
		{
			try
			{
				return IsComponentEnabled(SusiComponent.AudioJack)
					? AudioJackState.Enabled
					: AudioJackState.Disabled;
			}
			catch (Exception)
			{
				// This also covers the not-initialised exception thrown by IsComponentEnabled.
				return AudioJackState.Failed;
			}
		}
		
		/// <summary>
		/// One fade from FromIntensity to ToIntensity over Duration ms. Progress is recomputed from
		/// _startTick on each Update, so a missed or late tick only delays a write and never shifts
		/// the curve.
		/// </summary>
		private struct LedIntensityAnimation
		{
			private readonly int _startTick;

			private readonly Action<uint, uint> _setIntensityCallback;

			public LedIntensityAnimation(GibbonGazeLed led, float fromIntensity,
				float toIntensity, int duration, Action<uint, uint> setIntensityCallback)
			{
				Led = led;
				FromIntensity = fromIntensity;
				ToIntensity = toIntensity;
				Duration = duration;
				_setIntensityCallback = setIntensityCallback;
				Finished = false;
				_startTick = Environment.TickCount;

				Update();
			}

			public GibbonGazeLed Led { get; }
			public float FromIntensity { get; }
			public float ToIntensity { get; }
			public int Duration { get; }
			public bool Finished { get; private set; }

			public void Update()
			{
				if (Finished)
					return;
				// This is the fraction of the duration that has passed. For example, 500 ms into a
				// 1000 ms fade from 0.0 to 1.0 gives 0.5, which writes 50. Values past 1.0 are
				// capped at 1.0, so a late tick still writes the target.
				var elapsed = Math.Min((float)(Environment.TickCount - _startTick) / Duration, 1.0f);
				var change = (ToIntensity - FromIntensity) * elapsed;
				var intensity = Clamp((uint)((FromIntensity + change) * 100.0f), 0, 100);
				// The callback is SetIntensityCallback, which makes the native write under
				// _animationLock.
				_setIntensityCallback?.Invoke((uint)GibbonGazeToSusiLed(Led), intensity);
				if (elapsed >= 1.0f)
					Finished = true;
			}
		}

		/// <summary>
		/// Only Success is named; Initialize treats every other status as failure.
		/// </summary>
		private enum SusiStatus : uint
		{
			Success = 0
		}
		
		private enum SusiButton
		{
			Triangle,
			Square,
			VolumeDown,
			VolumeUp
		}

		private enum SusiComponent
		{
			SwitchInput1 = 1,
			SwitchInput2 = 2,
			WakeOnGaze = 6,
			EyeTracker = 7,
			SecondaryDisplay = 8,
			AudioJack = 13
		}
		
		/// <summary>
		/// The values are the native LED IDs passed to SusiLedGetIntensity and SusiLedSetIntensity.
		/// </summary>
		public enum SusiLed
		{
			VolumeUp = 9,
			VolumeDown = 10,
			Square = 11,
			Triangle = 12
		}

		/// <summary>
		/// The values are the SMBus command bytes read by SusiSMBReadWord.
		/// </summary>
		public enum SusiBatteryInfo
		{
			Temperature = 0x08,
			Voltage = 0x09,
			Current = 0x0a,
			AverageCurrent = 0x0b,
			RelativeStateOfCharge = 0x0d,
			AbsoluteStateOfCharge = 0x0e,
			RemainingCapacity = 0x0f,
			FullChargeCapacity = 0x10,
			RunTimeToEmpty = 0x11,
			AverageTimeToEmpty = 0x12,
			AverageTimeToFull = 0x13,
			ChargingCurrent = 0x14,
			ChargingVolatge = 0x15,
			BatteryStatus = 0x16,
			Cycles = 0x17,
			DesignCapacity = 0x18,
			SpecificationInfo = 0x1a,
			SerialNumber = 0x1c
		}

		private static uint GetTouchPadId(SusiButton button)
		{
			switch (button)
			{
				case SusiButton.Triangle:
					return TouchPad2Id;
				case SusiButton.Square:
					return TouchPad2Id;
				case SusiButton.VolumeDown:
					return TouchPad1Id;
				case SusiButton.VolumeUp:
					return TouchPad1Id;
				default:
					// Values outside the four named buttons throw, and so do the matching defaults
					// in the other mapping helpers below.
					throw new ArgumentOutOfRangeException("button", button, null);
			}
		}
		private static uint GetButtonId(SusiButton button)
		{
			switch (button)
			{
				case SusiButton.Triangle:
					return TouchPadButton2Id;
				case SusiButton.Square:
					return TouchPadButton1Id;
				case SusiButton.VolumeDown:
					return TouchPadButton2Id;
				case SusiButton.VolumeUp:
					return TouchPadButton1Id;
				default:
					throw new ArgumentOutOfRangeException("button", button, null);
			}
		}
		private static SusiLed GibbonGazeToSusiLed(GibbonGazeLed led)
		{
			switch (led)
			{
				case GibbonGazeLed.Triangle:
					return SusiLed.Triangle;
				case GibbonGazeLed.Square:
					return SusiLed.Square;
				case GibbonGazeLed.VolumeDown:
					return SusiLed.VolumeDown;
				case GibbonGazeLed.VolumeUp:
					return SusiLed.VolumeUp;
				default:
					throw new ArgumentOutOfRangeException("led", led, null);
			}
		}
		private static SusiComponent GibbonGazeTriggerToSusiComponent(GibbonGazeTrigger trigger)
		{
			switch (trigger)
			{
				case GibbonGazeTrigger.SwitchInput1:
					return SusiComponent.SwitchInput1;
				case GibbonGazeTrigger.SwitchInput2:
					return SusiComponent.SwitchInput2;
				case GibbonGazeTrigger.WakeOnGaze:
					return SusiComponent.WakeOnGaze;
				default:
					throw new ArgumentOutOfRangeException("trigger", trigger, null);
			}
		}
		private static SusiButton GibbonGazeToSusiButton(GibbonGazeButton button)
		{
			switch (button)
			{
				case GibbonGazeButton.Triangle:
					return SusiButton.Triangle;
				case GibbonGazeButton.Square:
					return SusiButton.Square;
				case GibbonGazeButton.VolumeDown:
					return SusiButton.VolumeDown;
				case GibbonGazeButton.VolumeUp:
					return SusiButton.VolumeUp;
				default:
					throw new ArgumentOutOfRangeException("button", button, null);
			}
		}
		private static SusiBatteryInfo BatteryInfoToSusiBatteryInfo(GibbonGazeBatteryInfo info)
		{
			switch (info)
			{
				case GibbonGazeBatteryInfo.Temperature:
					return SusiBatteryInfo.Temperature;
				case GibbonGazeBatteryInfo.Voltage:
					return SusiBatteryInfo.Voltage;
				case GibbonGazeBatteryInfo.Current:
					return SusiBatteryInfo.Current;
				case GibbonGazeBatteryInfo.AverageCurrent:
					return SusiBatteryInfo.AverageCurrent;
				case GibbonGazeBatteryInfo.RelativeStateOfCharge:
					return SusiBatteryInfo.RelativeStateOfCharge;
				case GibbonGazeBatteryInfo.AbsoluteStateOfCharge:
					return SusiBatteryInfo.AbsoluteStateOfCharge;
				case GibbonGazeBatteryInfo.RemainingCapacity:
					return SusiBatteryInfo.RemainingCapacity;
				case GibbonGazeBatteryInfo.FullChargeCapacity:
					return SusiBatteryInfo.FullChargeCapacity;
				case GibbonGazeBatteryInfo.RunTimeToEmpty:
					return SusiBatteryInfo.RunTimeToEmpty;
				case GibbonGazeBatteryInfo.AverageTimeToEmpty:
					return SusiBatteryInfo.AverageTimeToEmpty;
				case GibbonGazeBatteryInfo.AverageTimeToFull:
					return SusiBatteryInfo.AverageTimeToFull;
				case GibbonGazeBatteryInfo.ChargingCurrent:
					return SusiBatteryInfo.ChargingCurrent;
				case GibbonGazeBatteryInfo.ChargingVolatge:
					return SusiBatteryInfo.ChargingVolatge;
				case GibbonGazeBatteryInfo.BatteryStatus:
					return SusiBatteryInfo.BatteryStatus;
				case GibbonGazeBatteryInfo.Cycles:
					return SusiBatteryInfo.Cycles;
				case GibbonGazeBatteryInfo.DesignCapacity:
					return SusiBatteryInfo.DesignCapacity;
				case GibbonGazeBatteryInfo.SpecificationInfo:
					return SusiBatteryInfo.SpecificationInfo;
				case GibbonGazeBatteryInfo.SerialNumber:
					return SusiBatteryInfo.SerialNumber;
				default:
					throw new ArgumentOutOfRangeException("info", info, null);
			}
		}

		/// <summary>
		/// Runs on each 25 ms tick. It advances every fade, drops the finished ones, and stops the
		/// timer once none remain.
		/// </summary>
		private void AnimationTimerCallback(object state)
		{
			lock (_animationLock)
			{
				// A tick may already be queued when StopAnimations disposes the timer. The null
				// check makes that tick do nothing.
				if (_animationTimer == null)
					return;
				// Finished LEDs are collected first and removed after the loop finishes
				// enumerating.
				var finishedAnimations = new List<GibbonGazeLed>();
				foreach (var animation in _ledAnimations.Values)
				{
					animation.Update();
					if (animation.Finished)
						finishedAnimations.Add(animation.Led);
				}
				foreach (var finised in finishedAnimations)
				{
					_ledAnimations.TryRemove(finised, out _);
				}
				if (_ledAnimations.Count == 0)
					StopAnimations();
			}
		}

		/// <summary>
		/// Clears every fade and disposes the timer. The field is set to null under the lock before
		/// disposal, so any pending tick sees null and returns.
		/// </summary>
		private void StopAnimations()
		{
			lock (_animationLock)
			{
				_ledAnimations.Clear();
				var animationTimer = _animationTimer;
				_animationTimer = null;
				animationTimer?.Dispose();
			}
		}

		/// <summary>
		/// A failed native read reports the component as off, and only a ctrl of exactly 1 counts
		/// as on. Triggers, power, and the audio jack all share this path.
		/// </summary>
		private bool IsComponentEnabled(SusiComponent component)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			var ctrl = 0u;
			lock (_animationLock)
			{
				if (SusiWrapper.SusiComponentGetCtrl((uint) component, ref ctrl) != 0)
					return false;
			}
			return ctrl == 1;
		}

		private void SetComponentEnabled(SusiComponent component, bool enabled)
		{
			if (!_initialized)
				throw new NotInitializedExcepetion();
			lock (_animationLock)
			{
				// The native status is ignored, so a failed write is not reported to the caller.
				SusiWrapper.SusiComponentSetCtrl((uint) component, enabled ? 1u : 0u);
			}
		}

		private void SetIntensityCallback(uint ledId, uint intensity)
		{
			lock (_animationLock)
			{
				SusiWrapper.SusiLedSetIntensity(ledId, intensity);
			}
		}
		
		/// <summary>
		/// Unsigned clamp used for LED intensities on the 0 to 100 scale.
		/// </summary>
		private static uint Clamp(uint value, uint min, uint max)
		{
			return value < min ? min : value > max ? max : value;
		}
	}
}
