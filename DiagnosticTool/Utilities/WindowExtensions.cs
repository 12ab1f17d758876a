using System;
using System.Windows;
using WinForms = System.Windows.Forms;

namespace WSUSDiagAgent.Utilities
{
	/// <summary>
	/// Helpers for moving the borderless windows with the mouse.
	/// </summary>
	public static class WindowExtensions
	{
		/// <summary>
		/// The mouse cursor in screen coordinates, in device independent units.
		/// </summary>
		public static Point GetMousePosition(this Window window)
		{
			var position = WinForms.Control.MousePosition;
			var point = new Point(position.X, position.Y);
			var source = PresentationSource.FromVisual(window);
			// MousePosition is in physical pixels. At 150% scaling, 300 px becomes 200 units. A
			// window that has no presentation source yet gets the raw pixels back.
			return source == null ? point : source.CompositionTarget.TransformFromDevice.Transform(point);
		}

		/// <summary>
		/// The window's new position, moved onto the edge of the work area when the window comes within that distance of it.
		/// </summary>
		public static Point SnapToScreenEdge(this Window window, int distance, Point point)
		{
			var area = SystemParameters.WorkArea;
			// The near edge wins. The far edge is tested against the window's far side, position
			// plus ActualWidth (or ActualHeight).
			if (Math.Abs(point.X - area.Left) < distance)
				point.X = area.Left;
			else if (Math.Abs(area.Right - point.X - window.ActualWidth) < distance)
				point.X = area.Right - window.ActualWidth;

			if (Math.Abs(point.Y - area.Top) < distance)
				point.Y = area.Top;
			else if (Math.Abs(area.Bottom - point.Y - window.ActualHeight) < distance)
				point.Y = area.Bottom - window.ActualHeight;

			return point;
		}

		/// <summary>
		/// The height of the work area of the screen.
		/// </summary>
		public static double GetAvailableScreenHeight(this Window window)
		{
			return SystemParameters.WorkArea.Height;
		}
	}
}
