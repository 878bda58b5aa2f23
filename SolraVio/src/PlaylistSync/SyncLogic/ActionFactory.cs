using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SolraVio.PlaylistSync.SyncLogic.Actions;

namespace SolraVio.PlaylistSync.SyncLogic
{
    /// <summary>
    /// Rebuilds actions from the log file, through a creator for each action type name.
    /// </summary>
    public class ActionFactory
    {
        private readonly Dictionary<string, Func<IAction>> _creators;

        public ActionFactory(Dictionary<string, Func<IAction>> creators)
        {
            if (creators == null)
                throw new ArgumentNullException("creators");

            _creators = creators;
        }

        /// <summary>
        /// The action the element holds; null when no creator has the element's name.
        /// </summary>
        public IAction Create(XElement element)
        {
            Func<IAction> creator;
            if (!_creators.TryGetValue(element.Name.LocalName, out creator))
                return null;

            var action = creator();
            action.ReadXml(element);
            return action;
        }
    }
}
