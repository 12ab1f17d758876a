/*
 * Caption button strip that turns button clicks into routed events for the hosting window to
 * handle. The events are registered once as static fields and exposed through CLR event wrappers,
 * so code and XAML can subscribe with ordinary += or attribute syntax.
 */
using System.Windows;
using System.Windows.Controls;

namespace WSUSDiagAgent
{
	/// <summary>
	/// Interaction logic for MainWindowControls.xaml
	/// </summary>
	public partial class MainWindowControls : UserControl
	{
		/// <summary>
		/// Bubble routing lets an ancestor such as the main window handle these through AddHandler
		/// or an attached XAML handler, without holding a reference to this control.
		/// </summary>
		public static readonly RoutedEvent CloseClickedEvent = EventManager.RegisterRoutedEvent("CloseClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindowControls));
		public static readonly RoutedEvent HelpClickedEvent = EventManager.RegisterRoutedEvent("HelpClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindowControls));		
		public static readonly RoutedEvent MaximizeClickedEvent = EventManager.RegisterRoutedEvent("MaximizeClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindowControls));
		public static readonly RoutedEvent MinimizeClickedEvent = EventManager.RegisterRoutedEvent("MinimizeClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindowControls));
		public static readonly RoutedEvent ConfigClickedEvent = EventManager.RegisterRoutedEvent("ConfigClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainWindowControls));
		

        /// <summary>
        /// The add and remove accessors go through AddHandler and RemoveHandler, so handlers
        /// attached in XAML and in code share one routed-event handler list.
        /// </summary>
        public event RoutedEventHandler CloseClicked
        {
            add { AddHandler(CloseClickedEvent, value); }
            remove { RemoveHandler(CloseClickedEvent, value); }
        }
        public event RoutedEventHandler HelpClicked
        {
            add { AddHandler(HelpClickedEvent, value); }
            remove { RemoveHandler(HelpClickedEvent, value); }
        }
        public event RoutedEventHandler MinimizeClicked
        {
            add { AddHandler(MinimizeClickedEvent, value); }
            remove { RemoveHandler(MinimizeClickedEvent, value); }
        }
        public event RoutedEventHandler MaximizeClicked
        {
            add { AddHandler(MaximizeClickedEvent, value); }
            remove { RemoveHandler(MaximizeClickedEvent, value); }
        }
        public event RoutedEventHandler ConfigClicked
        {
            add { AddHandler(ConfigClickedEvent, value); }
            remove { RemoveHandler(ConfigClickedEvent, value); }
        }
		public MainWindowControls()
		{
			this.InitializeComponent();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
            // The clicked button is passed as Source, so a handler higher in the tree can read
            // e.Source to see which button fired, while sender is the element the handler is
            // attached to.
            RaiseEvent(new RoutedEventArgs(CloseClickedEvent, btnClose));
		}

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MinimizeClickedEvent, btnMinimize));
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(HelpClickedEvent, btnHelp));
        }

        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MaximizeClickedEvent, btnMax));
        }
	}
}
