using System;
using System.Windows.Threading;

namespace SolraVio.Tools
{
    /// <summary>
    /// Runs actions on the UI thread, in the order they are given. Where no UI dispatcher is set,
    /// as in the tests, they run on the calling thread.
    /// </summary>
    public class GlobalDispatcher
    {
        private static readonly GlobalDispatcher _instance = new GlobalDispatcher();

        public static GlobalDispatcher Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The UI thread's dispatcher; the start sets it.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Dispatcher == null || Dispatcher.CheckAccess())
                action();
            else
                Dispatcher.Invoke((Delegate)action);
        }

        /// <summary>
        /// Queues the action on the UI thread.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            if (Dispatcher == null)
                action();
            else
                Dispatcher.BeginInvoke(action);
        }
    }
}
