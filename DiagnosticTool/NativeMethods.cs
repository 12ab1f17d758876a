using System;
using System.Runtime.InteropServices;

namespace WSUSDiagAgent
{
	/// <summary>
	/// The Win32 functions and values that the main window uses.
	/// </summary>
	internal static class NativeMethods
	{
		public const int GWL_STYLE = -16;
		public const int WS_MAXIMIZEBOX = 0x10000;
		public const int WM_QUERYENDSESSION = 0x0011;
		public const int WM_ENDSESSION = 0x0016;
		public const int WM_SYSCOMMAND = 0x0112;
		/// <summary>
		/// SC_CLOSE is compared with wParam after its low four bits are masked off.
		/// </summary>
		public const int SC_CLOSE = 0xF060;

		// GetWindowLong and SetWindowLong are exported on 32 and 64 bit Windows, and the window style fits in 32 bits
		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		public static extern int GetWindowLongPtr(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		public static extern int SetWindowLongPtr(IntPtr hWnd, int nIndex, int dwNewLong);
	}
}
