using System.Windows;
using Common.Mediator;
using Common.Models;
using Common.Tools;
using SolraVio.Tools;
using SolraVio.UI.ViewModels;
using SolraVio.UI.Views;

namespace SolraVio.UI
{
    /// <summary>
    /// The start: loads the settings, opens the main window on its view model (importing the files
    /// it is started with), and on exit tells the view models the program is closing and saves
    /// the settings.
    /// </summary>
    public partial class App : Application
    {
        private ApplicationSettings _settings;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            _settings = ApplicationSettings.Load();
            GlobalDispatcher.Instance.Dispatcher = Dispatcher;

            var mainView = new MainView();
            var viewModel = new MainViewModel(mainView, _settings);
            ViewRegistry.Instance.Register(viewModel, mainView);
            mainView.DataContext = viewModel;
            mainView.Loaded += (loadedSender, args) => viewModel.WindowLoadedCommand.Execute(null);

            // Files the program is started with are imported and played once the playlists are
            // loaded.
            if (e.Args.Length > 0)
            {
                viewModel.PlayerViewModel.PropertyChanged += (readySender, args) =>
                {
                    if (args.PropertyName == "IsReady")
                        viewModel.PlayerViewModel.ImportFiles(e.Args, true);
                };
            }

            // The last normal bounds are used also for a maximised window, so un-maximising
            // returns to them.
            mainView.Width = _settings.MainViewSize.Width;
            mainView.Height = _settings.MainViewSize.Height;
            mainView.Left = _settings.MainViewPosition.X;
            mainView.Top = _settings.MainViewPosition.Y;
            if (_settings.IsMaximized)
            {
                mainView.WindowState = WindowState.Maximized;
            }
            MainWindow = mainView;
            mainView.Show();
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            Mediator<ViewModelMessage>.Instance.NotifyColleagues(ViewModelMessage.ApplicationClosing);
            _settings.Save();
        }
    }
}
