using System.Windows.Controls;

namespace SolraVio.UI.Views
{
	/// <summary>
	/// The playlist's menu under the playlist selector: clearing the playlist and importing
	/// playlist and audio files. Its items bind to the player's commands.
	/// </summary>
	public partial class BasketWithMenu : UserControl
	{
		public BasketWithMenu()
		{
			InitializeComponent();
		}
	}
}
