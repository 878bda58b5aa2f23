using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace SolraVio.UI.DragDrop.DragDropTwoListsManager
{
    /// <summary>
    /// Event argument for the ProcessDrop event.
    /// </summary>
    /// <typeparam name="ItemType">The data type.</typeparam>
    public class ProcessDropEventArgs<ItemType> : EventArgs
        where ItemType : class
    {
        // MEMBERS

        private ObservableCollection<ItemType> itemsSource;
        /// <summary>
        /// Holds every dragged item, so a single drop can move several items at once despite the
        /// singular name.
        /// </summary>
        private List<ItemType> dataItem;
        /// <summary>
        /// -1 when the items came from another list, so handlers must not remove at this index in
        /// that case.
        /// </summary>
        private Int32 oldIndex;
        private Int32 newIndex;
        /// <summary>
        /// Fixed when the drag starts; Effects is the only field a handler can change.
        /// </summary>
        private DragDropEffects allowedEffects;
        /// <summary>
        /// Left at its default until a handler sets it; setting None cancels the drop.
        /// </summary>
        private DragDropEffects effects;

        /// <summary>
        /// Event argument for the ProcessDrop event.
        /// </summary>
        /// <param name="itemsSource">The list where the new or repositioned data item should be inserted.</param>
        /// <param name="dataItem">The data item that is being dropped.</param>
        /// <param name="oldIndex">The index of the data item when the drag started. -1 if the data item did not come from this list.</param>
        /// <param name="newIndex">The target index of the data item.</param>
        /// <param name="allowedEffects">The directions the data can be dragged.</param>
        internal ProcessDropEventArgs(ObservableCollection<ItemType> itemsSource, List<ItemType> dataItem, Int32 oldIndex, Int32 newIndex, DragDropEffects allowedEffects)
        {
            // Stores the target list itself rather than a copy, so handlers insert into the bound
            // collection directly.
            this.itemsSource = itemsSource;
            this.dataItem = dataItem;
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;
            this.allowedEffects = allowedEffects;
        }

        // PROPERTIES

        /// <summary>
        /// Gets the list where the new or repositioned data item should be inserted.
        /// </summary>
        public ObservableCollection<ItemType> ItemsSource
        {
            get { return this.itemsSource; }
        }

        /// <summary>
        /// Gets the data items that are being dropped.
        /// </summary>
        public List<ItemType> DataItem
        {
            get { return this.dataItem; }
        }

        /// <summary>
        /// Gets the index of the data items when the drag started. -1 if the data items did not come from this list.
        /// </summary>
        public Int32 OldIndex
        {
            get { return this.oldIndex; }
        }

        /// <summary>
        /// Gets the target index of the data items.
        /// </summary>
        public Int32 NewIndex
        {
            get { return this.newIndex; }
        }

        /// <summary>
        /// Gets the directions the data can be dragged.
        /// </summary>
        public DragDropEffects AllowedEffects
        {
            get { return this.allowedEffects; }
        }

        /// <summary>
        /// Gets or sets the effects of the operation. Set this property to None to cancel the operation.
        /// </summary>
        public DragDropEffects Effects
        {
            // Read back after the ProcessDrop handlers run to find what the drop actually did.
            get { return this.effects; }
            set { this.effects = value; }
        }
    }
}
