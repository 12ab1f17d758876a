using System.Windows;

namespace WSUSDiagAgent.Controls
{
	/// <summary>
	/// The window that the tool's dialogs derive from.
	/// </summary>
	public class CustomDialogWindow : Window
	{
		/// <summary>
		/// Derived dialogs get no taskbar button of their own.
		/// </summary>
		public CustomDialogWindow()
		{
			ShowInTaskbar = false;
		}
	}
}
