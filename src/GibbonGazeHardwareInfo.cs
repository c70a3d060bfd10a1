/*
 * Values returned by GetHardwareInfo: three unpacked versions and the BIOS text, set once in the
 * constructor and exposed through get-only properties.
 */
using System;

namespace Briteza.GibbonGazeAccessories.Net
{
	public class GibbonGazeHardwareInfo
	{
		public GibbonGazeHardwareInfo(Version driverVersion, Version firmwareVersion, Version libraryVersion,
			string biosVersion)
		{
			DriverVersion = driverVersion;
			FirmwareVersion = firmwareVersion;
			LibraryVersion = libraryVersion;
			BiosVersion = biosVersion;
		}

		public Version DriverVersion { get; }
		public Version FirmwareVersion { get; }
		public Version LibraryVersion { get; }
		public string BiosVersion { get; }
	}
}
