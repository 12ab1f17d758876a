// Marketing stand-in: a plain stand-in for the ad of the marketing service, a web content control that nothing fills here.
using System.Windows.Controls;

namespace WSUSDiagAgent.Controls
{
	public class MarketingAD : UserControl
	{
		internal readonly WebContentControl webContent = new WebContentControl();

		public MarketingAD()
		{
			Content = webContent;
		}
	}
}
