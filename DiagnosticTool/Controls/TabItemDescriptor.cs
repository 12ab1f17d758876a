namespace WSUSDiagAgent.Controls
{
	/// <summary>
	/// The tag of a tab item; tells the tabs created from the marketing manifest from those of the XAML.
	/// </summary>
	public class TabItemDescriptor
	{
		/// <summary>
		/// Defaults to false unless whoever creates the descriptor sets it.
		/// </summary>
		public bool IsDynamic { get; set; }
	}
}
