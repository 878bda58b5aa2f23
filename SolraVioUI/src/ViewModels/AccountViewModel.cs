/*
 * Backs an account panel: it checks the typed email and password, hashes the password, and drives
 * a Manager that logs in, logs out or creates accounts. Each command method sets IsBusy, clears
 * the message and calls the manager. The manager's StateChanged, Completed and ErrorOccured events
 * come back through GlobalDispatcher, which updates the bound properties and clears IsBusy.
 * Changes to IsAccountDataValid, IsBusy and IsLoggedIn recompute the three Is*Allowed flags the
 * view binds to. UserSettings keeps the login and password hash for auto login: a manual login
 * stores them, a logout clears them, and the constructor logs in with them when both are present.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Common.Commands;
using Common.ViewModels;
using SolraVio.PlaylistSync.AccountManagement;
using SolraVio.PlaylistSync.ServiceClient;
using SolraVio.Tools;
using SolraVio.UI.Settings;

namespace SolraVio.UI.ViewModels
{
    public class AccountViewModel : ViewModelBase
    {
        private const string EmailRegEx = @"^[-a-z0-9!#$%&'*+/=?^_`{|}~]+(?:\.[-a-z0-9!#$%&'*+/=?^_`{|}~]+)*@(?:[a-z0-9]([-a-z0-9]{0,61}[a-z0-9])?\.)*(?:[a-z][a-z]+)$";

        #region Members

        private DelegateCommand _loginCommand;
        private DelegateCommand _logoutCommand;
        private DelegateCommand _createAccountCommand;

        private readonly Manager _accountManager;

        private string _userLoggedIn;
        private string _userLogin;
        private string _lastOperationMessage;
        private string _userPassword;
        /// <summary>
        /// Hex SHA1 of _userPassword, kept in step by the UserPassword setter; this, not the plain
        /// password, goes to the manager and into the auto login settings.
        /// </summary>
        private string _userPasswordHash;

        private bool _isLoggedIn;
        private bool _isBusy;

        private bool _isAccountDataValid;

        /// <summary>
        /// These flags are derived only in UpdateCommandsCanExecute and carry availability for the
        /// view, since the commands are built without a can-execute check.
        /// </summary>
        private bool _isLoginAllowed;
        private bool _isLogoutAllowed;
        private bool _isCreateAccountAllowed;

        #endregion

        #region Properties

        public string UserLoggedIn
        {
            get { return _userLoggedIn; }
            private set
            {
                if (_userLoggedIn == value)
                {
                    return;
                }

                _userLoggedIn = value;
                OnPropertyChanged("UserLoggedIn");
            }
        }

        public string UserLogin
        {
            get { return _userLogin; }
            set
            {
                if (_userLogin == value)
                {
                    return;
                }

                _userLogin = value;
                // Revalidating here cascades through IsAccountDataValid to the Is*Allowed flags.
                UpdateIsAccountDataValid();
                OnPropertyChanged("UserLogin");
            }
        }

        public string UserPassword
        {
            get { return _userPassword; }
            set
            {
                if (_userPassword == value)
                {
                    return;
                }

                _userPassword = value;
                // The hash is refreshed before validity and the change notice, so anything
                // reacting to those already sees a hash that matches the new password.
                UpdatePasswordHash();
                UpdateIsAccountDataValid();
                OnPropertyChanged("UserPassword");
            }
        }

        public string LastOperationMessage
        {
            get { return _lastOperationMessage; }
            private set
            {
                if (_lastOperationMessage == value)
                {
                    return;
                }

                _lastOperationMessage = value;
                OnPropertyChanged("LastOperationMessage");
            }
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            private set
            {
                if (_isLoggedIn == value)
                {
                    return;
                }

                _isLoggedIn = value;
                UpdateCommandsCanExecute();
                OnPropertyChanged("IsLoggedIn");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                UpdateCommandsCanExecute();
                OnPropertyChanged("IsBusy");
            }
        }

        public bool IsAccountDataValid
        {
            get { return _isAccountDataValid; }
            private set
            {
                if (_isAccountDataValid == value)
                {
                    return;
                }

                _isAccountDataValid = value;
                UpdateCommandsCanExecute();
                OnPropertyChanged("IsAccountDataValid");
            }
        }

        public bool IsLoginAllowed
        {
            get { return _isLoginAllowed; }
            private set
            {
                if (_isLoginAllowed == value)
                {
                    return;
                }

                _isLoginAllowed = value;
                OnPropertyChanged("IsLoginAllowed");
            }
        }

        public bool IsLogoutAllowed
        {
            get { return _isLogoutAllowed; }
            private set
            {
                if (_isLogoutAllowed == value)
                {
                    return;
                }

                _isLogoutAllowed = value;
                OnPropertyChanged("IsLogoutAllowed");
            }
        }

        public bool IsCreateAccountAllowed
        {
            get { return _isCreateAccountAllowed; }
            private set
            {
                if (_isCreateAccountAllowed == value)
                {
                    return;
                }

                _isCreateAccountAllowed = value;
                OnPropertyChanged("IsCreateAccountAllowed");
            }
        }

        public Manager AccountManager
        {
            get { return _accountManager; }
        }

        #endregion

        #region Commands

        public ICommand LoginCommand
        {
            // Commands are created lazily with only an execute delegate; each Execute method
            // guards itself against a busy manager or invalid data.
            get { return _loginCommand ?? (_loginCommand = new DelegateCommand(LoginExecute)); }
        }

        public ICommand LogoutCommand
        {
            get { return _logoutCommand ?? (_logoutCommand = new DelegateCommand(LogoutExecute)); }
        }

        public ICommand CreateAccountCommand
        {
            get { return _createAccountCommand ?? (_createAccountCommand = new DelegateCommand(CreateAccountExecute)); }
        }

        #endregion

        /// <summary>
        /// Set true when stored credentials are found at construction or after a manual login, and
        /// false after logout; AutoLogin runs only while it is true.
        /// </summary>
        private bool _isAutoLoginEnabled;

        #region Constructor

        public AccountViewModel(Manager accountManager)
        {
            if (accountManager == null)
            {
                throw new ArgumentNullException("accountManager");
            }

            _accountManager = accountManager;

            _accountManager.StateChanged += OnAccountManagerStateChanged;
            _accountManager.ErrorOccured += OnAccountManagerError;
            _accountManager.Completed += OnAccountManagerCompleted;

            // Auto login is tried once, during construction, and only when both a stored login and
            // a stored hash exist. The event handlers are attached first, so its outcome reaches
            // the bound properties.
            if (IsAutoLoginAvalable())
            {
                _isAutoLoginEnabled = true;

                AutoLogin();
            }
        }

        #endregion

        #region Methods

        private void LoginExecute()
        {
            // The manager's busy flag is checked, not this class's IsBusy, so work the manager
            // reports as running blocks a new login; that includes a login started by AutoLogin,
            // which doesn't set IsBusy.
            if (_accountManager.IsBusy || !IsAccountDataValid)
            {
                return;
            }

            IsBusy = true;
            LastOperationMessage = string.Empty;
            // Login and hash are written to settings and saved before the manager answers, so they
            // stay stored even if this login then fails.
            UpdateAutoLogin(false);

            _isAutoLoginEnabled = true;

            _accountManager.Login(UserLogin, _userPasswordHash);
        }

        private void LogoutExecute()
        {
            // The manager's session state is used because IsLoggedIn here is updated only once the
            // queued StateChanged handler runs.
            if (_accountManager.IsBusy || !_accountManager.IsLoggedIn)
            {
                return;
            }

            IsBusy = true;
            LastOperationMessage = string.Empty;

            _isAutoLoginEnabled = false;
            // Clearing the settings makes IsAutoLoginAvalable false, so the next construction
            // won't log in automatically.
            UpdateAutoLogin(true);

            _accountManager.Logout();
        }

        private void CreateAccountExecute()
        {
            if (_accountManager.IsBusy || !IsAccountDataValid)
            {
                return;
            }

            IsBusy = true;
            LastOperationMessage = string.Empty;

            // Account creation leaves the auto login settings untouched.
            _accountManager.CreateAccount(UserLogin, _userPasswordHash);
        }

        private void OnAccountManagerStateChanged(object sender, EventArgs args)
        {
            // Updates to bound properties are queued through GlobalDispatcher rather than run on
            // the thread that raised the event.
            GlobalDispatcher.Instance.BeginInvoke(new Action(delegate 
            {
                if (_accountManager.IsLoggedIn)
                {
                    // The message follows the manager's state when the queued delegate runs, not
                    // when the event fired.
                    LastOperationMessage = "Successfuly logged in";
                }
                else
                {
                    LastOperationMessage = "Successfuly logged out";
                }

                // An empty manager login becomes null, so the view shows no user.
                UserLoggedIn = !string.IsNullOrEmpty(_accountManager.UserLogin) ? _accountManager.UserLogin : null;
                IsLoggedIn = _accountManager.IsLoggedIn;
            }));
        }

        private void OnAccountManagerCompleted(object sender, EventArgs args)
        {
            GlobalDispatcher.Instance.BeginInvoke(new Action(delegate 
            {
                // Completed only ends the busy state; the message comes from StateChanged or
                // ErrorOccured.
                IsBusy = false;
            }));
        }

        private void OnAccountManagerError(object sender, Exception exception)
        {
            string message;
            // Service failures are shown as "Error: " plus their response code, and other
            // exceptions by their Message. The text is built on the raising thread before the
            // update is queued.
            var syncServiceOperationFailedException = exception as SyncServiceOperationFailedException;
            if (syncServiceOperationFailedException != null)
            {
                message = string.Format("Error: {0}", syncServiceOperationFailedException.ResponseCode);
            }
            else
            {
                message = exception.Message;
            }            
            
            GlobalDispatcher.Instance.BeginInvoke(new Action(delegate 
            {
                IsBusy = false;
                LastOperationMessage = message;
            }));
        }

        private void UpdateIsAccountDataValid()
        {
            // Only spaces are trimmed, and only for this check; Login and CreateAccount send
            // UserLogin as typed. A null login becomes empty and fails the match.
            var userLoginTrimmed = (UserLogin ?? string.Empty).Trim(' ');
            
            var emailMatchResult = Regex.Match(userLoginTrimmed, EmailRegEx, RegexOptions.IgnoreCase);

            // A password made only of whitespace counts as missing.
            IsAccountDataValid = emailMatchResult.Success && !string.IsNullOrWhiteSpace(_userPassword);
        }

        private void UpdateCommandsCanExecute()
        {
            // For example, valid data while idle allows login and account creation, and logout
            // also needs IsLoggedIn. Any busy state turns all three off.
            IsLoginAllowed = IsAccountDataValid && !IsBusy;
            IsLogoutAllowed = IsLoggedIn && !IsBusy;
            IsCreateAccountAllowed = IsAccountDataValid && !IsBusy;
        }

        private void UpdatePasswordHash()
        {
            var sha1 = SHA1.Create();

            // A null password is hashed as the empty string, so the hash is never null once the
            // password has been set.
            var passwordCore = _userPassword ?? string.Empty;
            var inputBytes = Encoding.UTF8.GetBytes(passwordCore);
            var hash = sha1.ComputeHash(inputBytes);

            // Each byte is written with "X", which has no zero padding: byte 0x0A gives "A" and
            // 0xAB gives "AB", so the string is 20 to 40 characters long. Stored hashes use this
            // same format, so any change here has to keep both in step.
            _userPasswordHash = string.Concat(Array.ConvertAll(hash, delegate (byte i)
            {
                return i.ToString("X");
            }));          
        }

        #endregion

        #region AutoLogin

        /// <summary>
        /// Automatically logs in with the data from user settings.
        /// </summary>
        private void AutoLogin()
        {            
            if (IsAutoLoginAvalable() && !_accountManager.IsBusy && _isAutoLoginEnabled)
            {
                // Setting UserLogin fills the view's field and revalidates. With no password
                // typed, the data stays invalid, and the login uses the stored hash directly.
                UserLogin = UserSettings.Instance.UserLogin;
                _accountManager.Login(UserSettings.Instance.UserLogin, UserSettings.Instance.UserPasswordHash);
            }
        }

        /// <summary>
        /// Updates the auto login data in the user settings and saves them.
        /// </summary>
        /// <param name="reset">Reset the settings, don't autologin in the next time.</param>
        private void UpdateAutoLogin(bool reset = false)
        {          
            if (!reset)
            {                
                UserSettings.Instance.UserLogin = UserLogin;
                UserSettings.Instance.UserPasswordHash = _userPasswordHash;
            }
            else
            {
                UserSettings.Instance.UserLogin = string.Empty;
                UserSettings.Instance.UserPasswordHash = string.Empty;
            }

            // Both branches persist the change at once.
            UserSettings.Instance.SaveToRegistry();
        }

        /// <summary>
        /// Gets the value that represents whether auto login is available at the moment.
        /// </summary>
        public bool IsAutoLoginAvalable()
        {
            return (!String.IsNullOrEmpty(UserSettings.Instance.UserLogin) && (!String.IsNullOrEmpty(UserSettings.Instance.UserPasswordHash)));                
        } 

        #endregion
    }
}
