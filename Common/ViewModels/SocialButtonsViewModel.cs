using System;
using System.Diagnostics;
using System.Windows.Input;
using Common.Commands;
using Common.Interfaces;
using Common.Models;

namespace Common.ViewModels
{
    /// <summary>
    /// The social-site buttons of a program: each opens the program's page in the browser.
    /// Clicks are counted in the statistics only in production and when the user allowed statistics.
    /// </summary>
    public class SocialButtonsViewModel : ViewModelBase
    {
        private readonly string _applicationName;

        private readonly ISocialButtonsLinkCreator _linkCreator;

        private readonly IEnvironmentProvider _environmentProvider;

        private readonly ApplicationSettings _settings;

        private bool _isVisible;

        public SocialButtonsViewModel(string applicationName, ISocialButtonsLinkCreator linkCreator,
                                      IEnvironmentProvider environmentProvider, bool isVisible,
                                      ApplicationSettings settings)
        {
            _applicationName = applicationName;
            _linkCreator = linkCreator;
            _environmentProvider = environmentProvider;
            _isVisible = isVisible;
            _settings = settings;
            FacebookCommand = new DelegateCommand(() => Open("Facebook", _linkCreator.GetFacebookLink()));
            YoutubeCommand = new DelegateCommand(() => Open("Youtube", _linkCreator.GetYoutubeLink()));
        }

        public ICommand FacebookCommand { get; private set; }

        public ICommand YoutubeCommand { get; private set; }

        /// <summary>
        /// Whether the buttons are shown.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        private void Open(string site, string link)
        {
            if (_environmentProvider.IsProduction && _settings.IsStatisticsInstalled)
                StatisticLog.LogValues("Action.SocialButtons", _applicationName + " " + site);
            // A failure to open the browser leaves the click without effect.
            try
            {
                Process.Start(link);
            }
            catch (Exception)
            {
            }
        }
    }
}
