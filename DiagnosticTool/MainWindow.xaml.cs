/*
 * Runs the main diagnostic window. On load it copies stored settings into the settings tab and
 * builds a proxy from them. It then starts a Controller's Execute on a background thread. Progress
 * callbacks reach UpdateUI, which marshals them to the dispatcher and appends machine,
 * configuration and server results to three observable collections bound to the list. The start
 * button also cancels, tracked by _cancel and the controller's RunState, while OnInitialized
 * fetches a manifest on a pool thread and, on the UI thread, turns it into extra web tabs, share
 * links and an ad panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using SolarWinds.FreeTools.Logging;
using WSUSDiagAgent.Controls;
using WSUSDiagAgent.Utilities;
using WSUSDiagAgentLib;
using WSUSDiagAgentLib.Containers;


using Path = System.IO.Path;
using WinForms = System.Windows.Forms;

namespace WSUSDiagAgent
{
	/// <summary>
	///     Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		#region Constructor
		public MainWindow()
		{
			// If XAML loading throws, the error dialog is shown and construction still continues
			// into RestoreLocation.
			try
			{
				InitializeComponent();
			}
			catch (Exception e)
			{
				ExceptionWindow.ShowExceptionDialog(e);

			}

			RestoreLocation();
		}
		protected override void OnSourceInitialized(EventArgs e)
		{

			// The native handle used by DisableMaximizeButton exists only after source
			// initialization, so the style change cannot run from the constructor.
			base.OnSourceInitialized(e);
			this.DisableMaximizeButton();

		}


		#endregion

		#region Resize at runtime

		protected override Size MeasureOverride(Size availableSize)
		{
			// make sure window does not extend beyond working area
			MaxHeight = this.GetAvailableScreenHeight();
			// This runs on every measure pass, so a change in available screen height is applied
			// on the next layout.
			return base.MeasureOverride(availableSize);
		}
		#endregion

		#region Handle WebBug initialization
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// initialize webbug content
			if (!WebBug.HasManifest)
			{
				// The manifest fetch runs on a pool thread so the window is not blocked;
				// everything that builds controls is sent back through Dispatcher.Invoke because
				// WPF controls must be created on the UI thread. If a manifest is already present,
				// this path creates no tabs.
				System.Threading.ThreadPool.QueueUserWorkItem((state) =>
				{
					WebBug.Initialize();
					Dispatcher.Invoke(() =>
					{
						if (WebBug.HasManifest)
						{
							WebBug.LoadManifestData();
							CreateTabsFromManifest();
						}
					});
				});
			}
		}
		#endregion

		protected override void OnClosed(EventArgs e)
		{
			// Position is truncated to whole units before saving; a failing save is only logged,
			// so closing still completes.
			Settings.WindowX = (int)Left;
			Settings.WindowY = (int)Top;

			try
			{
				Settings.SaveSettings();
			}
			catch (Exception ex)
			{
				Logger.Log.Error("Cannot save settings", ex);
			}

			Logger.Log.Debug("Close App -----------------------------------");

			base.OnClosed(e);
		}

		public void ActivateWindow()
		{
			// A window kept out of the taskbar may have been made invisible, so visibility is
			// restored before it is activated, shown and taken out of the minimized state.
			if (!ShowInTaskbar)
			{
				Visibility = Visibility.Visible;
			}
			Activate();
			Show();
			WindowState = WindowState.Normal;
			BringIntoView();
		}

		#region Initialize placement on screen
		private void RestoreLocation()
		{
			// Stored coordinates are used as they are when restoring is enabled; otherwise the
			// window opens at the fixed point 200,200.
			if (Settings.RestoreWindowLoc)
			{
				Left = Settings.WindowX;
				Top = Settings.WindowY;
				return;
			}
			Left = 200;
			Top = 200;
		}
		#endregion

		#region Header Controls Event Handlers
		private void MainWindowControls_CloseClicked(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void MainWindowControls_HelpClicked(object sender, RoutedEventArgs e)
		{
			App.LaunchHelp();
		}

		private void MainWindowControls_MinimizeClicked(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		#endregion


		#region Header Mouse Event Handlers
		/// <summary>
		/// True only between a left press on the header and the next mouse-up; move events are
		/// ignored while it is false.
		/// </summary>
		private bool _movingWindow;
		/// <summary>
		/// Cursor position inside the window at press time, so the same point of the window stays
		/// under the cursor while dragging.
		/// </summary>
		private Point _movingOffset;
		private void windowHeader_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;

			// Dragging starts only if all three title elements accept capture; if any one refuses,
			// _movingWindow stays false.
			if (!tbWindowTitle1.CaptureMouse())
				return;
			if (!tbWindowTitleTR.CaptureMouse())
				return;
			if (!tbWindowTitle3.CaptureMouse())
				return;

			_movingWindow = true;
			_movingOffset = e.GetPosition(this);
		}

		private void windowHeader_MouseMove(object sender, MouseEventArgs e)
		{
			if (_movingWindow)
			{
				Point point = this.GetMousePosition();

				// Subtracting the press offset gives the candidate top-left: an offset of (50,10)
				// with the cursor at (450,310) gives (400,300), which SnapToScreenEdge then
				// adjusts using a threshold of 20.
				point.X -= _movingOffset.X;
				point.Y -= _movingOffset.Y;

				Point screenPoint = this.SnapToScreenEdge(20, point);

				// Left and Top are assigned only when they change, which avoids relocating the
				// window on every mouse move.
				if (screenPoint.X != Left || screenPoint.Y != Top)
				{
					Left = screenPoint.X;
					Top = screenPoint.Y;
				}
			}
		}

		private void windowHeader_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Capture is released on all three elements, whichever of them took it.
			_movingWindow = false;
			tbWindowTitle1.ReleaseMouseCapture();
			tbWindowTitle3.ReleaseMouseCapture();
			tbWindowTitleTR.ReleaseMouseCapture();
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Builds a tab header from a label and a marker image. Tag keeps the plain text so
		/// tcTabs_SelectionChanged can rebuild the header later. The image is always added; Hidden
		/// keeps its layout space when it is not shown.
		/// </summary>
		private UIElement GetTabItemHeader(string text, bool showNewImage, BitmapImage newImage, WebBug.TextRelation textRelation)
		{

			var tabHeader = new StackPanel();
			var image = new Image();
			var label = new TextBlock();

			tabHeader.Tag = text;
			label.Text = text;
			tabHeader.Margin = new Thickness(-2);
			tabHeader.Orientation = Orientation.Vertical;
			label.VerticalAlignment = VerticalAlignment.Center;
			label.HorizontalAlignment = HorizontalAlignment.Center;

			image.Stretch = Stretch.None;
			image.SnapsToDevicePixels = true;
			image.Source = newImage;
			image.Visibility = showNewImage ? Visibility.Visible : Visibility.Hidden;

			// With an image, textRelation chooses order and orientation; the fallback branch uses
			// exactly the ImageRightOfText layout.
			if (newImage != null)
			{
				if (textRelation == WebBug.TextRelation.ImageRightOfText)
				{
					tabHeader.Orientation = Orientation.Horizontal;
					label.Margin = new Thickness(20, 0, 0, 0);
					image.Margin = new Thickness(-2, 0, 0, 5);
					image.VerticalAlignment = VerticalAlignment.Bottom;
					image.HorizontalAlignment = HorizontalAlignment.Right;
					tabHeader.Children.Add(label);
					tabHeader.Children.Add(image);
				}
				else if (textRelation == WebBug.TextRelation.ImageLeftOfText)
				{
					tabHeader.Orientation = Orientation.Horizontal;
					tabHeader.Children.Add(image);
					tabHeader.Children.Add(label);
				}
				else if (textRelation == WebBug.TextRelation.ImageAboveText)
				{
					tabHeader.Orientation = Orientation.Vertical;
					tabHeader.Children.Add(image);
					tabHeader.Children.Add(label);
				}
				else if (textRelation == WebBug.TextRelation.ImageBelowText)
				{
					tabHeader.Orientation = Orientation.Vertical;
					tabHeader.Children.Add(label);
					tabHeader.Children.Add(image);
				}
				else	// default to WebBug.TextRelation.Overlay
				{
					tabHeader.Orientation = Orientation.Horizontal;
					label.Margin = new Thickness(20, 0, 0, 0);
					image.Margin = new Thickness(-2, 0, 0, 5);
					image.VerticalAlignment = VerticalAlignment.Bottom;
					image.HorizontalAlignment = HorizontalAlignment.Right;
					tabHeader.Children.Add(label);
					tabHeader.Children.Add(image);
				}
			}
			else
			{
				// Without an image the right-of-text layout is still used, but the -23 left margin
				// pulls the empty image slot back over the label's space.
				tabHeader.Orientation = Orientation.Horizontal;
				label.Margin = new Thickness(20, 0, 0, 0);
				image.Margin = new Thickness(-23, 0, 0, 8);
				image.VerticalAlignment = VerticalAlignment.Bottom;
				image.HorizontalAlignment = HorizontalAlignment.Right;
				tabHeader.Children.Add(label);
				tabHeader.Children.Add(image);
			}

			return tabHeader;
		}

		private void Window_Loaded(object sender, RoutedEventArgs args)
		{
			// Filling the controls fires their change handlers, which set _editingSettings, so the
			// flag is cleared again after LoadSettings.
			_editingSettings = false;
			LoadSettings();
			_editingSettings = false;

			// Allow windows messages.
			var src = PresentationSource.FromDependencyObject(this) as HwndSource;
			// The hook lets WndProc watch session-end and close messages and record _closeReason
			// for OnClosing.
			src.AddHook(this.WndProc);

			if (Settings.SoftwareGraphicsOverride)
			{
				var hwndSource = PresentationSource.FromVisual(this) as HwndSource;

				HwndTarget hwndTarget = hwndSource.CompositionTarget;
				// When the override is set, this window's composition target is switched to
				// software-only rendering.
				hwndTarget.RenderMode = RenderMode.SoftwareOnly;
			}

			// If building the proxy throws, proxy use is switched off and persisted; _proxy keeps
			// its previous value, which on first load is null.
			try
			{
				_credentials = new NetworkCredential(Settings.ProxyUsername, Settings.ProxyPassword);
				_proxy = Settings.UseProxy
						 ? new WebProxy(Settings.ProxyAddress, true, null, _credentials)
						 : new WebProxy();
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex);
				Settings.UseProxy = false;
				Settings.SaveSettings();
			}

			// UpdateUI is handed to the controller as its progress callback; the three collections
			// must exist before StartCheck_Click clears them.
			_controller = new Controller(Settings.UseProxy, _proxy, UpdateUI);
			MachineState = new ObservableCollection<PropertyContainer>();
			ConfigurationState = new ObservableCollection<PropertyContainer>();
			ConnectivityState = new ObservableCollection<PropertyContainer>();

			// The window is the data context so the list can bind to MachineState,
			// ConfigurationState and ConnectivityState.
			mainList.DataContext = this;


			expMachineState.Header = _controller.MachineStates.Title;
			expConfigurationState.Header = _controller.ConfigurationStates.Title;
			expConnectivityState.Header = _controller.ServerFilesStates.Title;
			Logger.Log.Debug("Application started--------------------------");
			// The first diagnostic run starts automatically once the window has loaded.
			StartCheck_Click(null, null);

		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Every other open window of the application is closed before this one finishes
			// closing.
			_closing = true;
			this.CloseInternal();

			// send counts if not logged off or shut down
			if (_closeReason != WinForms.CloseReason.WindowsShutDown)
			{
				// _closeReason keeps the enum default until WndProc changes it, so a close without
				// any tracked message still sends the counts.
				WebBug.SendShareCounts();
			}

			base.OnClosing(e);
		}

		private void Window_Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			App.LaunchHelp();
		}

		private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			App.PerformLaunch("http://www.valtemex.com/?CMP=PRD-X-SWI-PAFT-X-SWHP");
		}

		private void tcTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//Don't do anything if this is a child event
			var senderTabControl = sender as TabControl;
			// SelectionChanged is a routed event, so selectors inside the tabs raise it here too;
			// only the tab control's own event goes further.
			if (senderTabControl == null || senderTabControl.Name != "tcTabs" || sender != e.OriginalSource)
				return;

			string newHeaderText = String.Empty;


			// get the added item
			TabItem tabItem = GetTabItemFromList(e.AddedItems);
			TabItemDescriptor tabItemDescriptor = null;
			if (tabItem != null)
			{
				tabItemDescriptor = tabItem.Tag as TabItemDescriptor;
			}

			// tabItemDescriptor will be null for TabItems that were added in the Xaml.
			// Only process for dynamic tab items
			if (tabItemDescriptor != null && tabItemDescriptor.IsDynamic)
			{
				// Update the tab item's header image visibility
				var headerStack = tabItem.Header as StackPanel;
				if (headerStack != null)
				{
					// Header text comes from the header's Tag when it is a string, otherwise from
					// the last TextBlock child.
					if (headerStack.Tag != null && headerStack.Tag is string)
					{
						newHeaderText = headerStack.Tag.ToString();
					}
					else
					{
						foreach (var item in headerStack.Children)
						{
							var headerText = item as TextBlock;
							if (headerText != null)
							{
								newHeaderText = headerText.Text;
							}
						}
					}
					// A non-blank header is rebuilt without the marker, so the "new" image
					// disappears once the tab has been opened.
					if (newHeaderText.Trim().Length > 0)
					{
						tabItem.Header = GetTabItemHeader(newHeaderText, false, null, WebBug.TextRelation.Overlay);
					}
				}
				else
				{
					// Headers that are not a StackPanel fall back to their ToString text.
					newHeaderText = tabItem.Header.ToString();
				}

				// update the last updated dates
				var tabKey = newHeaderText.Trim().ToLowerInvariant();
				// The key is trimmed and lower-cased, so a header " News " is recorded as "news".
				if (tabKey.Length > 0)
				{
					Settings.MarkTabAsViewed(tabKey);
				}
			}

			string path;
			// The settings gear switches between the active and inactive icon depending on whether
			// the settings tab is selected.
			if (tcTabs.SelectedItem != null)
			{
				if (((TabItem)(tcTabs.SelectedItem)).Name == "tiSettings")
				{
					path = "pack://application:,,,/DiagnosticTool;component/Images/gear2.png";
					imgSettingsGear.Source = new BitmapImage(new Uri(path));
				}
				else
				{
					path = "pack://application:,,,/DiagnosticTool;component/Images/gear_inactive.png";
					imgSettingsGear.Source = new BitmapImage(new Uri(path));
				}

				// Close the Settings Edit area if the tab changes and the settings have not been saved
				if (this.IsInitialized)
				{
					// Any tab change while edits are pending discards them; _loadingSettings keeps
					// this from re-entering while LoadSettings fills the controls.
					if (_editingSettings && !_loadingSettings)
					{
						// Discard the unsaved changes by reloading the stored settings
						CancelSettingsChanges();
					}
				}
			}
		}

		private TabItem GetTabItemFromList(System.Collections.IList list)
		{
			// Returns the first TabItem in the list, or null for a null list or one with no
			// TabItem.
			if (list == null)
				return null;

			foreach (var checkItem in list)
			{
				var item = checkItem as TabItem;
				if (item != null)
				{
					return item;
				}
			}

			return null;
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			if (e != null && e.Uri != null)
			{
				App.PerformLaunch(e.Uri.ToString());
			}
		}

		private void DisableMaximizeButton()
		{
			WindowInteropHelper wih = new WindowInteropHelper(this);
			IntPtr hWnd = wih.Handle;
			int windowLong = NativeMethods.GetWindowLongPtr(hWnd, NativeMethods.GWL_STYLE);
			// Clears only the maximize-box bit of the style; MainWindowControls_MaximizeClicked
			// can still set the Maximized state.
			NativeMethods.SetWindowLongPtr(hWnd, NativeMethods.GWL_STYLE, windowLong & ~NativeMethods.WS_MAXIMIZEBOX);
		}

		#region Social Media Links

		private void textUpdateFacebook_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// The share keys match the ones CreateTabsFromManifest looks up in ShareItems.
			WebBug.PerformShareAction("facebook");
		}

		private void textTweet_MouseUp(object sender, MouseButtonEventArgs e)
		{
			WebBug.PerformShareAction("twitter");
		}

		private void textEmail_MouseUp(object sender, MouseButtonEventArgs e)
		{
			WebBug.PerformShareAction("email");
		}
		private void imgSwLogo_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Process.Start("http://www.valtemex.com");
			}
			catch (Exception ex)
			{
				Logger.Log.Error("Failed to start http://www.valtemex.com: ", ex);
			}
		}

		/// <summary>
		/// Default target; CreateTabsFromManifest replaces it with the "ratethis" URL when the
		/// manifest has a titled entry.
		/// </summary>
		private string swlogoLink = "http://www.valtemex.com";
		private void RateAndReviewClick()
		{
			try
			{
				// A failing launch is logged and otherwise ignored.
				Process.Start(swlogoLink);
			}
			catch (Exception ex)
			{
				Logger.Log.Error("Failed to start" + swlogoLink + ": " + ex);
			}
		}
		private void textReview_MouseUp(object sender, MouseButtonEventArgs e)
		{
			RateAndReviewClick();
		}

		#endregion

		private void tcTabs_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (tcTabs.SelectedItem != null)
			{
				var tabItemDescriptor = (tcTabs.SelectedItem as TabItem).Tag as TabItemDescriptor;
				if (tabItemDescriptor != null && tabItemDescriptor.IsDynamic)
				{
					tcTabs.Focus();
				}
			}
		}
		#endregion

		/// <summary>
		/// Written by WndProc and read by OnClosing to decide whether share counts are sent.
		/// </summary>
		private System.Windows.Forms.CloseReason _closeReason;

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case NativeMethods.WM_ENDSESSION:
				case NativeMethods.WM_QUERYENDSESSION:
				{
					_closeReason = WinForms.CloseReason.WindowsShutDown;
					break;
				}
				case NativeMethods.WM_SYSCOMMAND:
				{
					// The low four bits of a system-command wParam are used by the system, so they
					// are masked off: 0xF061 becomes 0xF060 before the SC_CLOSE comparison.
					int command = wParam.ToInt32() & 0xfff0;
					if (command == NativeMethods.SC_CLOSE)
					{
						_closeReason = WinForms.CloseReason.UserClosing;
					}
					break;
				}
			}

			// Returning zero without setting handled leaves every message to normal processing;
			// the hook only observes.
			return IntPtr.Zero;
		}

		private void CloseInternal()
		{
			foreach (Window win in Application.Current.Windows)
			{
				if (this != win)
					win.Close();
			}

		}

		/// <summary>
		/// Applies the manifest to the window: the rate link, share and ad visibility, and one
		/// lazily loaded web tab per manifest tab entry. It reads WebBug's loaded data, so it must
		/// run on the UI thread after LoadManifestData.
		/// </summary>
		private void CreateTabsFromManifest()
		{
			if (WebBug.HasManifest)
			{
				// initialize the rate and review data and logic
				if (WebBug.ActionItems.ContainsKey("ratethis"))
				{
					var item = WebBug.ActionItems["ratethis"];
					if (!string.IsNullOrEmpty(item.Title))
					{
						swlogoLink = item.Url;
						shareContent.RateLink = swlogoLink;
						shareContent.Visibility = Visibility.Visible;
					}
					else
					{
						shareContent.Visibility = Visibility.Collapsed;
					}
				}

				// initialize the data and visibility of the social media items
				var shareItems = WebBug.ShareItems;
				// Share content becomes visible if any of the three known share keys is present,
				// even when a rate entry without a title has hidden it.
				if (shareItems.Count > 0)
				{
					if (shareItems.ContainsKey("facebook") ||
						shareItems.ContainsKey("twitter") ||
						shareItems.ContainsKey("email"))
					{
						shareContent.Visibility = Visibility.Visible;
					}
				}

				// initialize the data in the first AD IMAGE or AD WEBPAGE
				shareContent.Margin = new Thickness(10, 126 + (WebBug.TabItems.Count * 44), 0, 0);
				if (WebBug.ActionItems.ContainsKey("ad_main"))
				{
					var item = WebBug.ActionItems["ad_main"];
					if (!string.IsNullOrEmpty(item.Url))
					{
						// The ad is hidden when navigation starts and shown only when loading
						// completes, so a partly loaded page is not displayed.
						adControl.webContent.wbBrowser.Navigated += (o, s) =>
						{
							adControl.Visibility = Visibility.Hidden;
						};
						adControl.webContent.wbBrowser.LoadCompleted += (o, s) =>
						{
							adControl.Visibility = Visibility.Visible;
						};
						adControl.webContent.LoadUrl(item.Url);
					}
				}

				// The descriptor watches IsSelected on each new tab, which drives the delayed
				// loading below.
				var dpDesc = DependencyPropertyDescriptor.FromProperty(TabItem.IsSelectedProperty, typeof(TabItem));
				var isNewImage = WebBug.GetImage("tabheadernew");

				// initialize the created tabs
				foreach (var item in WebBug.TabItems)
				{
					// create the header, with image but with image turned off, we'll fix it up
					// when the tab is selected
					var newTabItem = new TabItem();
					// The "new" marker is shown only when the tab's content is newer than its last
					// recorded view and the manifest supplies an image.
					if (item.Value.LastUpdated > Settings.DateTabLastViewed(item.Key) && isNewImage != null && isNewImage.Image != null)
					{
						newTabItem.Header = GetTabItemHeader(item.Key, true, isNewImage.Image, isNewImage.TextRelation);
					}
					else
					{
						newTabItem.Header = GetTabItemHeader(item.Key, false, null, WebBug.TextRelation.Overlay);
					}

					// create the content
					Uri url = new Uri(item.Value.Url, UriKind.Absolute);
					var wbContent = new WebContentControl();

					// Delay load the content window to help speed up the app display.
					// Load the window only when the Tab is selected
					EventHandler loadHandler = null;
					loadHandler = delegate(object o, EventArgs e)
					{
						// The handler removes itself first, so the URL is loaded once, on the
						// first IsSelected change.
						dpDesc.RemoveValueChanged(newTabItem, loadHandler);
						wbContent.LoadUrl(url.ToString());
					};
					newTabItem.Content = wbContent;

					// Ctrl-Click on a tab opens its page in the default browser
					newTabItem.PreviewMouseLeftButtonDown += (o, e) =>
					{
						if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
						{
							Process.Start(url.ToString());
						}
					};

					// mark as a dynamic tab
					newTabItem.Tag = new TabItemDescriptor() { IsDynamic = true };

					// add the item
					tcTabs.Items.Insert(2, newTabItem);

					// hook up our delay loading process 
					dpDesc.AddValueChanged(newTabItem, loadHandler);
				}

			}
			else
			{
				// Without a manifest the logo tooltip and rate link keep fixed defaults.
				imgSwLogo.ToolTip = "www.valtemex.com";
				swlogoLink = "http://www.valtemex.com";
				shareContent.RateLink = swlogoLink;
			}

		}

		//---------------------------------------------------------------------
		private bool IsVisualChildOfType(DependencyObject visual, Type type)
		{
			// Walks up the visual tree until an element of exactly that type is found; derived
			// types do not match.
			while (visual != null && visual.GetType() != type)
			{
				visual = VisualTreeHelper.GetParent(visual);
			}

			return (visual != null);

		}

		//-------------------------------------------
		private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
		{
			// Validation Code 
			const int statusCodeOK = 0;
			const int statusCodeBoundError = 1;

			// Only fields that are enabled by their check are validated; UpdateSource pushes the
			// text through the binding so its validation runs, and on any error nothing is saved
			// and the tab stays open.
			int status = statusCodeOK;
			if (UseRadioButton.IsChecked.Value)
			{
				txbAddress.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				if (txbAddress.GetBindingExpression(TextBox.TextProperty).HasError)
				{
					status = statusCodeBoundError;
				}
			}
			if (UseCreds.IsChecked.Value)
			{
				txbUsername.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				if (txbUsername.GetBindingExpression(TextBox.TextProperty).HasError)
				{
					status = statusCodeBoundError;
				}
			}
			if (status != statusCodeBoundError)
			{
				// Save the settings
				SaveSettings();
			}
		}

		private void btnCancelSettings_Click(object sender, RoutedEventArgs e)
		{
			CancelSettingsChanges();
		}

		private void LoadSettings()
		{
			_loadingSettings = true;

			//Logging
			var levels = Enum.GetValues(typeof(TraceLevel));

			// The combo is filled in TraceLevel order, Off through Verbose with values 0 to 4, so
			// SaveSettings can store SelectedIndex as the level value.
			cbLoggingLevel.Items.Clear();
			foreach (var item in levels)
			{
				cbLoggingLevel.Items.Add(item);
			}
			// Stored settings are loaded before any of them are read into the controls.
			Settings.CheckLoadSettings();

			cbLoggingLevel.SelectedItem = (TraceLevel)Settings.LoggingLevel;
			Logger.UpdateLevel(Settings.LoggingLevel);

			cboShowException.IsChecked = Settings.ShowDebugWindowOnError;

			cboOverrideGraphicAcceleration.IsChecked = Settings.SoftwareGraphicsOverride;

			// proxy
			txbAddress.Text = Settings.ProxyAddress;
			txbPassword.Password = Settings.ProxyPassword;
			txbUsername.Text = Settings.ProxyUsername;
			UseRadioButton.IsChecked = Settings.UseProxy;
			DontUseRadioButton.IsChecked = !Settings.UseProxy;
			// This must follow the radio assignments, because checking UseRadioButton runs its
			// handler, which unchecks UseCreds.
			UseCreds.IsChecked = (!string.IsNullOrEmpty(Settings.ProxyUsername) && Settings.UseProxy);

			_loadingSettings = false;
			Logger.Log.Debug("Settings loaded");
		}

		/// <summary>
		/// Copies the controls into Settings and persists them. Stored credentials are replaced
		/// only when UseCreds is checked; otherwise the previous values remain. Clearing
		/// _editingSettings before switching to tab 0 keeps that switch from cancelling.
		/// </summary>
		private void SaveSettings()
		{
			Settings.LoggingLevel = cbLoggingLevel.SelectedIndex;
			Settings.ShowDebugWindowOnError = cboShowException.IsChecked.Value;
			Settings.SoftwareGraphicsOverride = cboOverrideGraphicAcceleration.IsChecked.Value;

			//Proxy
			Settings.UseProxy = UseRadioButton.IsChecked.Value;
			Settings.ProxyAddress = txbAddress.Text;
			Settings.ProxyWithAuthorization = UseCreds.IsChecked.Value;
			if (UseCreds.IsChecked.Value)
			{
				Settings.ProxyUsername = txbUsername.Text;
				Settings.ProxyPassword = txbPassword.Password;
			}

			Settings.SaveSettings();
			Logger.Log.Debug("Settings saved");
			_editingSettings = false;

			tcTabs.SelectedIndex = 0;
		}

		private void CancelSettingsChanges()
		{
			// Reloading fires the controls' change handlers, so the editing flag is cleared
			// afterwards.
			LoadSettings();
			_editingSettings = false;
		}

		private void txtSettings_TextChanged(object sender, TextChangedEventArgs e)
		{
			_editingSettings = true;
		}

		private void cbSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_editingSettings = true;
		}

		private void cboSettings_Checked(object sender, RoutedEventArgs e)
		{
			_editingSettings = true;
		}

		#region Proxy

		private void UseRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			txbAddress.IsEnabled = true;
			UseCreds.IsEnabled = true;
			// Selecting the proxy option always unchecks credentials, so they must be re-enabled
			// explicitly.
			UseCreds.IsChecked = false;
		}

		private void DontUseRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			txbAddress.IsEnabled = false;
			txbPassword.IsEnabled = false;
			txbUsername.IsEnabled = false;
			UseCreds.IsEnabled = false;
			UseCreds.IsChecked = false;
			// The address box is reset to the stored value, dropping any unsaved typing.
			txbAddress.Text = Settings.ProxyAddress;
		}

		private void UseCreds_Checked(object sender, RoutedEventArgs e)
		{
			txbPassword.IsEnabled = true;
			txbUsername.IsEnabled = true;
		}

		private void UseCreds_Unchecked(object sender, RoutedEventArgs e)
		{
			txbPassword.IsEnabled = false;
			txbUsername.IsEnabled = false;

			// Unchecking credentials puts the stored username and password back into the boxes.
			txbUsername.Text = Settings.ProxyUsername;
			txbPassword.Password = Settings.ProxyPassword;
		}

		#endregion



		public ObservableCollection<PropertyContainer> MachineState { get; set; }
		public ObservableCollection<PropertyContainer> ConfigurationState { get; set; }
		public ObservableCollection<PropertyContainer> ConnectivityState { get; set; }

		public void RefreshTitles()
		{
			// Each expander's Tag carries the current message; when a message exists the header
			// gets a ": " suffix, so "Machine" becomes "Machine: ".
			expMachineState.Tag = _controller.MachineStates.Message;
			expConfigurationState.Tag = _controller.ConfigurationStates.Message;
			expConnectivityState.Tag = _controller.ServerFilesStates.Message;

			expMachineState.Header = (_controller.MachineStates.Message == null ? _controller.MachineStates.Title : String.Format("{0}: ", _controller.MachineStates.Title));
			expConfigurationState.Header = (_controller.ConfigurationStates.Message == null ? _controller.ConfigurationStates.Title : String.Format("{0}: ", _controller.ConfigurationStates.Title));
			expConnectivityState.Header = (_controller.ServerFilesStates.Message == null ? _controller.ServerFilesStates.Title : String.Format("{0}: ", _controller.ServerFilesStates.Title));
		}

		private void StartCheck_Click(object sender, RoutedEventArgs e)
		{

			// _cancel is true while a run is in progress. A click then asks the controller to
			// cancel and disables the button until UpdateUI reports a state other than Running.
			if (_cancel && _controller.State == RunState.Running)
			{
				_cancel = false;
				_controller.State = RunState.Canceled;
				StartButtonText.Text = "Canceling";
				StartButton.IsEnabled = false;
				imgConnectionProgress.Visibility = Visibility.Visible;
				return;
			}

			_cancel = true;
			MachineState.Clear();
			ConfigurationState.Clear();
			ConnectivityState.Clear();

			try
			{
				// The proxy is rebuilt from current settings before each run, so saved proxy
				// changes apply to the next run.
				_credentials = new NetworkCredential(Settings.ProxyUsername, Settings.ProxyPassword);
				_proxy = Settings.UseProxy
						 ? new WebProxy(Settings.ProxyAddress, true, null, _credentials)
						 : new WebProxy();
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex);
				Settings.UseProxy = false;
				Settings.SaveSettings();
			}

			_controller = new Controller(Settings.UseProxy, _proxy, UpdateUI);

			StartButtonText.Text = "Cancel";
			imgConnectionProgress.Visibility = Visibility.Visible;
			Export.IsEnabled = false;

			// The run uses a background thread so it does not keep the process alive after the
			// window closes.
			_thread = new Thread(() => _controller.Execute()) { IsBackground = true };
			_thread.Start();
			Logger.Log.Info("Diagnostic thread started");
		}

		public void UpdateUI(Steps step, RunState state)
		{
			// Called from the worker thread; Invoke is synchronous, so the worker waits until the
			// UI has been updated.
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
							  new Action(delegate
							  {
								  RefreshTitles();

								  if (step == Steps.MachineCheck)
									  AddProperty(_controller.MachineStates.Properties, MachineState);

								  if (step == Steps.ConfingCheck)
									  AddProperty(_controller.ConfigurationStates.Properties, ConfigurationState);

								  if (step == Steps.ServerCheck)
									  AddProperty(_controller.ServerFilesStates.Properties, ConnectivityState);

								  // Any state other than Running ends the run from the UI's view:
								  // the button, export and progress image are reset.
								  if (state != RunState.Running)
								  {
									  StartButtonText.Text = "Start Diagnostic";
									  Export.IsEnabled = true;
									  StartButton.IsEnabled = true;
									  _cancel = false;
									  imgConnectionProgress.Visibility = Visibility.Collapsed;
								  }
							  }));
		}

		public void AddProperty(List<PropertyContainer> input, ObservableCollection<PropertyContainer> output)
		{
			// Only items not already in the output are appended, so repeated callbacks with a
			// growing list add just the new ones: output [a,b] with input [a,b,c] adds c.
			foreach (var propertyContainer in input.Where(propertyContainer => !output.Contains(propertyContainer)))
			{
				output.Add(propertyContainer);
			}
		}

		public static readonly string[] WizardHeaders = new[]
													{
														"Enter Device Information",
														"Select Interface",
														"Bandwidth Monitor Configured"
													};
		#region Imports/Exports
		private void Export_Click(object sender, RoutedEventArgs e)
		{
			// The export dialog is modal and works from the current controller.
			if (_controller != null)
			{
				var dlg = new ExportDialog(this, _controller);
				dlg.ShowDialog();
			}
		}
		#endregion

		private const string DefaultChartLocation = "100,100,948,485";
		/// <summary>
		/// True while a run is in progress and the start button shows Cancel.
		/// </summary>
		private bool _cancel;
		private Controller _controller;
		private static readonly Dictionary<string, System.Drawing.Icon> _icons = new Dictionary<string, System.Drawing.Icon>();
		private Thread _thread;
		private IAsyncResult _testHandle;
		private WinForms.MethodInvoker _discoveryCancel;
		private int _wizardPage;
		private bool _closing;
		/// <summary>
		/// Set by the settings change handlers and cleared by save, cancel or load; while it is
		/// set, a tab change discards the edits.
		/// </summary>
		private bool _editingSettings;
		/// <summary>
		/// True only while LoadSettings fills the controls.
		/// </summary>
		private bool _loadingSettings;
		private ICredentials _credentials;
		private WebProxy _proxy;


		private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Opens a fixed documentation page; a failing launch is only logged as a warning.
				Process.Start("http://technet.microsoft.com/en-us/library/dd939900%28v=ws.10%29");
			}
			catch (Exception ex)
			{
				Logger.Log.Warn(ex);
			}
		}

		private void expConfigurationState_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			try
			{
				// Marking the event handled stops the expander from taking keyboard focus.
				e.Handled = true;
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex);
			}
		}

		private void MainWindowControls_MaximizeClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Toggles between maximized and normal, even though the native maximize box is
				// removed.
				if (this.WindowState != WindowState.Maximized)
				{
					this.WindowState = WindowState.Maximized;
				}
				else
				{
					this.WindowState = WindowState.Normal;
				}
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex);
			}
		}
	}
}
