using System.Collections.Generic;
using System.Windows;

namespace Common.Tools
{
    /// <summary>
    /// Remembers which window shows which view model.
    /// </summary>
    public class ViewRegistry
    {
        private static readonly ViewRegistry _instance = new ViewRegistry();

        private readonly Dictionary<object, Window> _views = new Dictionary<object, Window>();

        public static ViewRegistry Instance
        {
            get { return _instance; }
        }

        public void Register(object viewModel, Window view)
        {
            lock (_views)
                _views[viewModel] = view;
        }

        /// <summary>
        /// Returns the window registered for the view model, or null.
        /// </summary>
        public Window GetView(object viewModel)
        {
            Window view;
            lock (_views)
                _views.TryGetValue(viewModel, out view);
            return view;
        }
    }
}
