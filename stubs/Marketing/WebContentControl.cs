// Marketing stand-in: a plain stand-in for the web content of the marketing ads and tabs, a browser that shows the page it is given.
using System.Windows.Controls;

namespace WSUSDiagAgent.Controls
{
	public class WebContentControl : UserControl
	{
		internal readonly WebBrowser wbBrowser = new WebBrowser();

		public WebContentControl()
		{
			Content = wbBrowser;
		}

		public void LoadUrl(string url)
		{
			wbBrowser.Navigate(url);
		}
	}
}
