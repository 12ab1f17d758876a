// Marketing stand-in: a plain stand-in for the share and "rate this" pop-up of the marketing service; it shows nothing.
using System.Windows.Controls;

namespace WSUSDiagAgent.Controls
{
	public class MarketingSharePopUp : UserControl
	{
		public string RateLink { get; set; }
	}
}
