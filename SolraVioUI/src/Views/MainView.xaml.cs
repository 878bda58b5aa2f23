/*
 * Runs the main window's code-behind, which keeps the browse tabs, the three result list boxes and
 * the app-wide active collection kind in step through the ViewModelMessage mediator. When a tab is
 * selected, its list box is shown, the other two are hidden, and the new kind is broadcast; when
 * that message comes in, the matching tab is selected. On load the view asks colleagues to check
 * for updates and applies the styles of the templated "more results" buttons. It also wires drag
 * and drop of tracks into the player's active playlist, logs statistic actions, opens external
 * pages, and recolors the splitter separators on hover.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Common;
using Common.Mediator;
using SolraVio.UI.DragDrop.DragDropTwoListsManager;
using SolraVio.UI.Enums;
using SolraVio.UI.ViewModels;
using System;

namespace SolraVio.UI.Views
{
	/// <summary>
	/// Interaction logic for MainView.xaml
	/// </summary>
	public partial class MainView
	{
		/// <summary>
		/// Handles drags from the track results list (source) into the player view's active
		/// playlist (target).
		/// </summary>
		private readonly DragDropTwoListsManager<TrackViewModel> _twoListBoxesManager;

		public MainView()
		{
			InitializeComponent();

			// TryFindResource returns null if the key is missing, so the window then keeps its
			// default style rather than throwing.
			Style = (Style)TryFindResource("MusicboxWindowStyle");
			
			// Subscribes to the same message this view sends from BrowseTabPanel_SelectionChanged,
			// so changes of kind made elsewhere are reflected in the tab selection.
			Mediator<ViewModelMessage>.Instance.Register(OnActiveCollectionChanged, ViewModelMessage.ActiveCollectionChanged);
			Loaded += MainView_Loaded;
			_twoListBoxesManager = new DragDropTwoListsManager<TrackViewModel>(lbTracks, playerView.lbActivePlaylist);
			_twoListBoxesManager.ListBoxSource = lbTracks;
			_twoListBoxesManager.ListBoxTarget = playerView.lbActivePlaylist;
			DragOver += MainViewDragOver;
		}

		private void MainView_Loaded(object sender, RoutedEventArgs e)
		{
			Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.CheckForUpdates, null);
		}

		void MainViewDragOver(object sender, DragEventArgs e)
		{
		}

		private void InitializeMoreResultsButtons()
		{
			//Load "more results" buttons, each button's visibility originally hidden, 
			//we should find them and apply their styles

			//1) albums
			var btnMoreAlbums = lbAlbums.Template.FindName("btnMoreResults", lbAlbums) as Button;

			if (btnMoreAlbums != null)
			{
				var myStyle = this.FindResource("MoreAlbumsButtonStyle") as Style;
				// Clearing the local Visibility value matters because a local value outranks style
				// setters, so the style assigned next could not otherwise control visibility.
				btnMoreAlbums.SetValue(VisibilityProperty, DependencyProperty.UnsetValue);    //it's important to assign button's styles after Loaded, otherwise button will be shown for a second then gonna hidden
				btnMoreAlbums.Style = myStyle;
			}

			//2) artists
			var btnMoreArtists = lbArtists.Template.FindName("btnMoreResults", lbArtists) as Button;

			if (btnMoreArtists != null)
			{
				var myStyle = this.FindResource("MoreArtistsButtonStyle") as Style;
				btnMoreArtists.SetValue(VisibilityProperty, DependencyProperty.UnsetValue);
				btnMoreArtists.Style = myStyle;
			}

			//3) tracks
			var btnMoreTracks = lbTracks.Template.FindName("btnMoreResults", lbTracks) as Button;

			if (btnMoreTracks != null)
			{
				var myStyle = this.FindResource("MoreTracksButtonStyle") as Style;
				btnMoreTracks.SetValue(VisibilityProperty, DependencyProperty.UnsetValue);
				btnMoreTracks.Style = myStyle;
			}
		}

		/// <summary>
		/// Selects the first tab whose SearchResultViewModel has the result type matching the
		/// broadcast kind. If no tab matches, the selection is left unchanged.
		/// </summary>
		private void OnActiveCollectionChanged(object arg)
		{
			// Ignores any payload that is not a CollectionKind, including null.
			if (!(arg is CollectionKind))
			{
				return;
			}

			var newCollectionKind = (CollectionKind)arg;

			SearchResultViewModel.SearchResultType type;

			switch (newCollectionKind)
			{
				case CollectionKind.Albums:
					type = SearchResultViewModel.SearchResultType.Album;
					break;
				case CollectionKind.Artists:
					type = SearchResultViewModel.SearchResultType.Artist;
					break;
				case CollectionKind.Tracks:
					type = SearchResultViewModel.SearchResultType.Track;
					break;
				// Any other kind, such as None, clears the tab selection, which in turn hides all
				// three result lists.
				default:
					BrowseTabPanel.SelectedIndex = -1;
					return;
			}

			for (var i = 0; i < BrowseTabPanel.Items.Count; i++)
			{
				var resultViewModel = BrowseTabPanel.Items[i] as SearchResultViewModel;
				if (resultViewModel != null && resultViewModel.ResultType == type)
				{
					BrowseTabPanel.SelectedIndex = i;
					return;
				}
			
			}
		}

		/// <summary>
		/// Fires when main window is Loaded and highest above
		/// Initialize "More Results" buttons
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs after Loaded because Template.FindName only finds parts once the list box
			// templates are applied.
			InitializeMoreResultsButtons();
		}

		private void BrowseTabPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Stays None when no tab is selected, so no statistic is logged but the change is
			// still broadcast.
			var newCollectionKind = default(CollectionKind);

			// Every list in this array except the one being shown is set to Hidden, so at most one
			// result list is visible.
			var uiElementsForHiding = new UIElement[]
																	{
																		lbAlbums, 
																		lbArtists, 
																		lbTracks,
																	};
			UIElement uiElementForDisplaying = null;

			if (BrowseTabPanel.SelectedIndex >= 0)
			{
				var item = BrowseTabPanel.Items[BrowseTabPanel.SelectedIndex];
				var resultViewModel = item as SearchResultViewModel;

				switch (resultViewModel.ResultType)
				{
					case SearchResultViewModel.SearchResultType.Album:
						newCollectionKind = CollectionKind.Albums;
						uiElementForDisplaying = lbAlbums;
						break;
					case SearchResultViewModel.SearchResultType.Artist:
						newCollectionKind = CollectionKind.Artists;
						uiElementForDisplaying = lbArtists;
						break;
					case SearchResultViewModel.SearchResultType.Track:
						newCollectionKind = CollectionKind.Tracks;
						uiElementForDisplaying = lbTracks;
						break;
				}
			}

			// When no tab is selected, nothing is shown and all three lists are hidden.
			if (uiElementForDisplaying != null)
			{
				uiElementForDisplaying.Visibility = Visibility.Visible;
			}
			foreach (var uiElement in uiElementsForHiding)
			{
				if (uiElement != uiElementForDisplaying)
				{
					uiElement.Visibility = Visibility.Hidden;
				}
			}

			AppendSelectedTabStatistic(newCollectionKind);

			// The kind is broadcast even when it is None, so listeners also learn that no
			// collection is active.
			Mediator<ViewModelMessage>.Instance.NotifyColleagues(
				ViewModelMessage.ActiveCollectionChanged, newCollectionKind
				);
		}

		/// <summary>
		/// Writes one statistic entry per real tab change; None is never logged.
		/// </summary>
		private static void AppendSelectedTabStatistic(CollectionKind newCollectionKind)
		{
			if (newCollectionKind == CollectionKind.None)
			{
				return;
			}
			StatisticLog.LogValues("Action.SelectedTab", newCollectionKind);
		}

		private void MainWindow_Closed(object sender, EventArgs e)
		{
			// Closes the embedded web control before the window goes away.
			playerView.Deinitialize();
		}



		private void facebookBtn_Click(object sender, RoutedEventArgs e)
		{
			StatisticLog.LogValues("Action.SocialButtons", "Facebook page");
			// Any failure to launch the default browser is swallowed, so the click handler never
			// throws.
			try
			{
				Process.Start("http://www.facebook.com/examplemusicapp");
			}
			catch (Exception)
			{
			}
		}

		private void twitterBtn_Click(object sender, RoutedEventArgs e)
		{
			StatisticLog.LogValues("Action.SocialButtons", "Twitter page");
			try
			{
				Process.Start("http://www.twitter.com/examplemusicapp");
			}
			catch (Exception)
			{
			}
		}

		private void youtubeBtn_Click(object sender, RoutedEventArgs e)
		{
			StatisticLog.LogValues("Action.SocialButtons", "Youtube page");
			try
			{
				Process.Start("https://vimeo.com/examplemusicapp");
			}
			catch (Exception)
			{
			}
		}

		private void dravotoBtn_Click(object sender, RoutedEventArgs e)
		{
			StatisticLog.LogValues("Action.SocialButtons", "Dravoto page");
			try
			{
				Process.Start("http://www.musicapp.example/");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// On hover both separators take darker greys; MouseLeave puts back the lighter pair.
		/// </summary>
		private void GridSplitter_MouseEnter(object sender, MouseEventArgs e)
		{
			var darkGreyColor = ColorConverter.ConvertFromString("#FFB8B8B8");
			// ConvertFromString returns an object, so it is checked for null before being unboxed
			// to Color.
			if (darkGreyColor != null)
				darkGreySeparator.Fill = new SolidColorBrush((Color)darkGreyColor);
			var greyColor = ColorConverter.ConvertFromString("#FFD9D9D9");
			if (greyColor != null)
				greySeparator.Fill = new SolidColorBrush((Color)greyColor);
		}

		private void GridSplitter_MouseLeave(object sender, MouseEventArgs e)
		{
			var darkGreyColor = ColorConverter.ConvertFromString("#FFD9D9D9");
			if (darkGreyColor != null)
				darkGreySeparator.Fill = new SolidColorBrush((Color)darkGreyColor);
			var greyColor = ColorConverter.ConvertFromString("#FFE6E6E6");
			if (greyColor != null)
				greySeparator.Fill = new SolidColorBrush((Color)greyColor);
		}

		private void hlLogin_Click(object sender, RoutedEventArgs e)
		{
			accountView.IsOpen = true;
		}
	}
}
