/*
 * Hosts the player area: it sets up the embedded web engine, a delayed player loader and drag and
 * drop on the active playlist. When the loader asks for a playback target, a web control is
 * created inside brPlayer on the UI thread and wrapped as the track player. The loader is handed
 * to whichever PlayerViewModel becomes the DataContext. Mediator messages and the hide button
 * toggle the video player and the cover viewer between a data-bound visibility and forced
 * collapse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Awesomium.Windows.Controls;
using Common;
using Common.Mediator;
using SolraVio.Playback;
using SolraVio.Playback.Web;
using SolraVio.UI.DragDrop;
using SolraVio.UI.Enums;
using SolraVio.UI.ViewModels;
using Awesomium.Core;

namespace SolraVio.UI.Views
{
	/// <summary>
	/// Interaction logic for PlayerView.xaml
	/// </summary>
	public partial class PlayerView
	{
		private DelayedPlayerLoader _player;

		private readonly DragDropManager<PlaylistTrackViewModel> _listBoxManager;

		public PlayerView()
		{
			// The web core is initialized before InitializeComponent, with cache and cookies
			// persisted under the local application data folder.
			WebCore.Initialize(new WebCoreConfig { 
				SaveCacheAndCookies = true,
				UserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/AlsaTix",
			});
			InitializeComponent();
			_player = new DelayedPlayerLoader();
			_player.PlayerTargetRequest += OnPlayerTargetRequest;

			Mediator<ViewModelMessage>.Instance.Register(
				OnPlaylistComboBoxUpdateLayout, ViewModelMessage.PlaylistComboBoxUpdateLayout
			);
			Mediator<ViewModelMessage>.Instance.Register(
			OnShowVideoPlayer, ViewModelMessage.ShowVideoPlayer
			);
			Mediator<ViewModelMessage>.Instance.Register(
			OnShowCoverViewer, ViewModelMessage.ShowCoverViewer
			);
			_listBoxManager = new DragDropManager<PlaylistTrackViewModel>(lbActivePlaylist) { ListBox = lbActivePlaylist };
		}

		private void OnPlayerTargetRequest(object sender, out ITrackTokenPlayer target)
		{
			// Dispatcher.Invoke is synchronous, so the web control already exists in brPlayer when
			// the next line casts and wraps it.
			Dispatcher.Invoke(new Action(() => {
																								brPlayer.Child = new WebControl
																								                 {
																																													HorizontalAlignment = HorizontalAlignment.Center,
																																													Height = 140,
																																													Width = 288,
																																													IsEnabled = true,
																																													Name = "webViewer",
																																													};
							}));

			target = new WebTrackTokenPlayer((WebControl)brPlayer.Child);
		}

		public void Deinitialize()
		{
			// The web control exists only after the loader has requested a target; before that
			// there is nothing to close.
			if (brPlayer.Child != null)
			{
				Dispatcher.Invoke(new Action(() => ((WebControl)brPlayer.Child).Close()));
			}
		}

		/// <summary>
		/// Moves the loader between view models as the DataContext changes: the old model's
		/// WebPlayer is cleared and the new model receives the loader.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == DataContextProperty)
			{
				var oldDataContext = e.OldValue as PlayerViewModel;
				if (oldDataContext != null)
				{
					oldDataContext.WebPlayer = null;
				}
				var newDataContext = e.NewValue as PlayerViewModel;
				if (newDataContext != null && _player != null)
				{
					newDataContext.WebPlayer = _player;
				}
			}
		}

		private void OnPlaylistComboBoxUpdateLayout(object arg)
		{
			if (arg is bool && ((bool) arg))
			{
				playlistComboBox.UpdateLayout();
			}
		}

		/// <summary>
		/// A payload that is not a bool, including null, is treated as a request to show.
		/// </summary>
		private void OnShowVideoPlayer(object arg)
		{
			if (arg is bool)
			{
				ShowVideoPlayer((bool) arg);
				return;
			}
			ShowVideoPlayer(true);
		}

		private void OnShowCoverViewer(object arg)
		{
			if (arg is bool)
			{
				ShowCoverViewer((bool)arg);
				return;
			}
			ShowCoverViewer(true);
		}

		/// <summary>
		/// Marking the preview events handled keeps mouse down and move over the player from
		/// reaching the embedded web control and from raising their bubbling events.
		/// </summary>
		private void brPlayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		private void brPlayer_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Works as a toggle: if either panel is visible, both are hidden; otherwise both are shown
		/// again.
		/// </summary>
		private void HideVideoClick(object sender, RoutedEventArgs e)
		{
			if(CoverViewer.IsVisible || brPlayer.IsVisible)
			{
				ShowCoverViewer(false);
				ShowVideoPlayer(false);
			}
			else
			{
				ShowCoverViewer(true);
				ShowVideoPlayer(true);
			}
		}

		/// <summary>
		/// Showing does not set Visible directly. Hiding assigns a local value, which replaces the
		/// binding, so showing has to restore the one-way binding to IsWebPlayerActive, and that
		/// flag then decides visibility.
		/// </summary>
		private void ShowVideoPlayer(bool show)
		{
			if (show)
			{
				var visibilityBinding = new Binding
															{
																Path = new PropertyPath("IsWebPlayerActive"),
																Mode = BindingMode.OneWay,
																Converter = FindResource("boolToVisibility") as IValueConverter,
																ConverterParameter = "collapsed"
															};
				brPlayer.SetBinding(VisibilityProperty, visibilityBinding);

				hideVideoBtn.IsChecked = false;

				StatisticLog.LogValues("Action.Hide&ShowVideoButton", "Show");
			}
			else
			{
				brPlayer.Visibility = Visibility.Collapsed;

				hideVideoBtn.IsChecked = true;

				StatisticLog.LogValues("Action.Hide&ShowVideoButton", "Hide");
			}
		}

		/// <summary>
		/// Mirrors ShowVideoPlayer but binds the same IsWebPlayerActive flag through the
		/// InverseBoolToVisibility converter, so the cover viewer follows the opposite converter
		/// from the player.
		/// </summary>
		private void ShowCoverViewer(bool show)
		{
			if (show)
			{
				var visibilityBinding = new Binding
																{
																	Path = new PropertyPath("IsWebPlayerActive"),
																	Mode = BindingMode.OneWay,
																	Converter = FindResource("InverseBoolToVisibility") as IValueConverter,
																	ConverterParameter = "collapsed"
																};
				CoverViewer.SetBinding(VisibilityProperty, visibilityBinding);

				hideVideoBtn.IsChecked = false;

				StatisticLog.LogValues("Action.Hide&ShowVideoButton", "Show");
			}
			else
			{
				CoverViewer.Visibility = Visibility.Collapsed;

				hideVideoBtn.IsChecked = true;

				StatisticLog.LogValues("Action.Hide&ShowVideoButton", "Hide");
			}
		}

		private void OnlbActivePlaylistDragOver(object sender, DragEventArgs e)
		{

		}
	}
}
