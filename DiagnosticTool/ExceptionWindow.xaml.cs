/*
 * Error window that shows the message and stack trace of an exception, and of each inner
 * exception, in txtDetail, and can be dragged by its header. ShowExceptionDialog is the entry
 * point and opens the window modally only when Settings.ShowDebugWindowOnError is set. A drag
 * captures the mouse on mouse-down, moves the window with edge snapping on each mouse move, and
 * releases capture on mouse-up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using WSUSDiagAgent.Utilities;
using System.Windows.Interop;

namespace WSUSDiagAgent
{
	/// <summary>
	/// Interaction logic for ExceptionWindow.xaml
	/// </summary>
	public partial class ExceptionWindow : Window
	{
		private bool _movingWindow = false;
		private Point _movingOffset;

		public ExceptionWindow(Exception ex)
		{
			InitializeComponent();

			string exDetail = String.Empty;
			// A null exception, or one whose text is only whitespace, falls through to the
			// "Unknown error." placeholder.
			if (ex != null)
			{
				exDetail = BuildExceptionString(ex);
			}
			// Just in case ...
			if (exDetail == null)
			{
				exDetail = String.Empty;
			}
			exDetail = exDetail.Trim();
			if (exDetail.Length <= 0)
			{
				exDetail = "Unknown error.";
			}
			txtDetail.Text = exDetail;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Builds message and stack trace of the exception and all its inner exceptions
		/// </summary>
		private string BuildExceptionString(Exception ex)
		{
			if (ex == null)
			{
				return String.Empty;
			}
			string msg = String.Format("{0}{1}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);

			var exInner = ex.InnerException;
			while (exInner != null)
			{
				// Example: with one inner exception the result is the outer message, a blank line,
				// the outer trace, two blank lines, the inner message, a blank line, then the
				// inner trace.
				msg += String.Format("{0}{0}{0}{1}{0}{0}{2}", Environment.NewLine, exInner.Message, exInner.StackTrace);
				exInner = exInner.InnerException;
			}
			return msg;
		}

		#region "Moving Window"

		private void tbHeader_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;
			if (!tbHeader.CaptureMouse())
				return;

			_movingWindow = true;
			// Stores where the cursor sits inside the window, so the window keeps that offset
			// while dragged instead of jumping its corner to the cursor.
			_movingOffset = e.GetPosition(this);
		}

		private void tbHeader_MouseMove(object sender, MouseEventArgs e)
		{
			if (!_movingWindow)
				return;

			Point newWindowPoint = this.GetMousePosition();
			// Set offset for new window position
			newWindowPoint.X = newWindowPoint.X - _movingOffset.X;
			newWindowPoint.Y = newWindowPoint.Y - _movingOffset.Y;
			// Snap window position
			Point snappoint = this.SnapToScreenEdge(20, newWindowPoint);
			// Move window
			if (snappoint.X != this.Left || snappoint.Y != this.Top)
			{
				this.Left = snappoint.X;
				this.Top = snappoint.Y;
			}
		}

		private void tbHeader_MouseUp(object sender, MouseButtonEventArgs e)
		{
			_movingWindow = false;
			tbHeader.ReleaseMouseCapture();
			brdMain.MaxHeight = this.GetAvailableScreenHeight();
		}

		#endregion "Moving Window"

		private void Window_Loaded(object sender, RoutedEventArgs args)
		{
			if (Settings.SoftwareGraphicsOverride)
			{
				// HwndSource exists only once the window has a native handle, so this runs on
				// Loaded; software-only rendering is applied to this window alone.
				HwndSource source = (HwndSource)HwndSource.FromVisual(this);
				HwndTarget target = source.CompositionTarget;
				target.RenderMode = RenderMode.SoftwareOnly;
			}
		}

		public static void ShowExceptionDialog(Exception ex)
		{
			if (Settings.ShowDebugWindowOnError)
			{
				ExceptionWindow excWin = new ExceptionWindow(ex);
				excWin.ShowDialog();
			}
		}
	}
}
