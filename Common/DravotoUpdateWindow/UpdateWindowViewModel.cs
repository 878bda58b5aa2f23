using System;
using System.Windows.Input;
using Common.Commands;
using Common.ViewModels;
using FmUpdater;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// The texts and the update button of the update window.
    /// </summary>
    public class UpdateWindowViewModel : ViewModelBase
    {
        private readonly RegistrySettings _settings;

        private readonly UpdateWindowModel _model;

        private readonly CurrentTimeProvider _timeProvider;

        public UpdateWindowViewModel(RegistrySettings settings, UpdateWindowModel model, CurrentTimeProvider timeProvider)
        {
            _settings = settings;
            _model = model;
            _timeProvider = timeProvider;
            UpdateCommand = new DelegateCommand(UpdateExecute);
        }

        /// <summary>
        /// Raised when the user clicks the update button, before the update starts.
        /// </summary>
        public event EventHandler UpdateButtonClicked;

        public ICommand UpdateCommand { get; private set; }

        public string Title
        {
            get { return DravotoCommon.WndUpdateTitle; }
        }

        /// <summary>
        /// The window's text, filled by LoadUpdate before the window is made.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Asks the model whether an update is due and, when it is, fills the text. Called off
        /// the UI thread.
        /// </summary>
        public bool LoadUpdate()
        {
            if (!_model.IsUpdateDue())
                return false;
            Text = string.Format(DravotoCommon.WndUpdateText, AppUpdater.UpdateInformation.AppVersion,
                                 _model.ApplicationSettings.CurrentApplication, _model.CurrentVersion);
            return true;
        }

        /// <summary>
        /// Notes that the window was shown now, so it is not shown again today.
        /// </summary>
        public void WindowShown()
        {
            _settings.UpdateWindowShownTime = _timeProvider.Now;
        }

        private void UpdateExecute()
        {
            var handler = UpdateButtonClicked;
            if (handler != null)
                handler(this, EventArgs.Empty);
            _model.Update();
        }
    }
}
