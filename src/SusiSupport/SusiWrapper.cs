/*
 * Declares the native SUSI library entry points that GibbonGaze calls. Each function returns a
 * uint status, which GibbonGaze treats as success only when it is 0. Values read back come through
 * ref parameters, or through a StringBuilder buffer for strings.
 */
using System.Runtime.InteropServices;

namespace Briteza.GibbonGazeAccessories.Net.SusiSupport
{
	public class SusiWrapper
	{
		/// <summary>
		/// Every entry point is loaded from this one native library by name.
		/// </summary>
		private const string DllName = "Susi4.dll";

		[DllImport(DllName)]
		public static extern uint SusiLibInitialize();

		[DllImport(DllName)]
		public static extern uint SusiLibUninitialize();

		[DllImport(DllName)]
		public static extern uint SusiComponentGetCtrl([In] uint id, [In, Out] ref uint ctrl);

		[DllImport(DllName)]
		public static extern uint SusiComponentSetCtrl([In] uint id, [In] uint ctrl);

		[DllImport(DllName)]
		public static extern uint SusiLedGetIntensity([In] uint id, [In, Out] ref uint intensity);

		[DllImport(DllName)]
		public static extern uint SusiLedSetIntensity([In] uint id, [In] uint intensity);

		[DllImport(DllName)]
		public static extern uint SusiTouchpadBtnGetCtrl([In] uint touchpadId, [In] uint buttonId,
			[In, Out] ref uint ctrl);

		[DllImport(DllName)]
		public static extern uint SusiTouchpadBtnSetCtrl([In] uint touchpadId, [In] uint buttonId, [In] uint ctrl);

		[DllImport(DllName)]
		public static extern uint SusiBoardGetValue([In] uint id, [In, Out] ref uint value);

		/// <summary>
		/// The StringBuilder is marshalled as a writable character buffer. bufLen passes its size
		/// in and may be updated by the native side.
		/// </summary>
		[DllImport(DllName)]
		public static extern uint SusiBoardGetStringA([In] uint id, [In, Out] System.Text.StringBuilder value,
			[In, Out] ref uint bufLen);

		/// <summary>
		/// Reads one 16-bit word from register cmd of the device at addr on SMBus channel id.
		/// </summary>
		[DllImport(DllName)]
		public static extern uint SusiSMBReadWord([In] uint id, [In] byte addr, [In] byte cmd,
			[In, Out] ref ushort value);
	}
}
