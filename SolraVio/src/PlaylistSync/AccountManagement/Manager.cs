using System;
using System.Threading;
using SolraVio.PlaylistSync.ServiceClient;

namespace SolraVio.PlaylistSync.AccountManagement
{
    /// <summary>
    /// The user's account on the playlist-sync service: creating it, logging in and out. Each
    /// operation runs on a pool thread, one at a time; the events are raised on that thread.
    /// </summary>
    public class Manager
    {
        private readonly IConnectionProvider _connectionProvider;
        private readonly object _lock = new object();

        private bool _isBusy;
        private string _userLogin;
        private string _sessionToken;

        /// <summary>
        /// Raised when the user has logged in or out.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Raised when an operation failed; a refusal of the service comes as
        /// <see cref="SyncServiceOperationFailedException"/>.
        /// </summary>
        public event Action<object, Exception> ErrorOccured;

        /// <summary>
        /// Raised when an operation has ended, whether it worked or not.
        /// </summary>
        public event EventHandler Completed;

        public Manager(IConnectionProvider connectionProvider)
        {
            if (connectionProvider == null)
                throw new ArgumentNullException("connectionProvider");

            _connectionProvider = connectionProvider;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
        }

        public bool IsLoggedIn
        {
            get { return _sessionToken != null; }
        }

        /// <summary>
        /// Login of the logged-in user, null when logged out.
        /// </summary>
        public string UserLogin
        {
            get { return _userLogin; }
        }

        /// <summary>
        /// Token of the current session, null when logged out.
        /// </summary>
        public string SessionToken
        {
            get { return _sessionToken; }
        }

        public void Login(string login, string passwordHash)
        {
            Run(() =>
            {
                var reply = _connectionProvider.Post("account/login", new { login, passwordHash });
                SetState(login, (string)reply["token"]);
            });
        }

        public void Logout()
        {
            Run(() =>
            {
                if (_sessionToken == null)
                    return;

                _connectionProvider.Post("account/logout", new { token = _sessionToken });
                SetState(null, null);
            });
        }

        public void CreateAccount(string login, string passwordHash)
        {
            Run(() => _connectionProvider.Post("account/create", new { login, passwordHash }));
        }

        private void SetState(string login, string token)
        {
            _userLogin = login;
            _sessionToken = token;

            var handler = StateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs the operation on a pool thread; an operation asked for while another runs is
        /// dropped.
        /// </summary>
        private void Run(Action operation)
        {
            lock (_lock)
            {
                if (_isBusy)
                    return;

                _isBusy = true;
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    operation();
                }
                catch (Exception exception)
                {
                    var error = ErrorOccured;
                    if (error != null)
                        error(this, exception is AggregateException ? exception.GetBaseException() : exception);
                }
                finally
                {
                    _isBusy = false;
                    var completed = Completed;
                    if (completed != null)
                        completed(this, EventArgs.Empty);
                }
            });
        }
    }
}
