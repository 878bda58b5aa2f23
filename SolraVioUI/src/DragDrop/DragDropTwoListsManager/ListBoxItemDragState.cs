/*
 * Two attached boolean flags that drag and drop code sets on list box items, which styles or
 * templates can read. The getters are public, while the setters are internal, so only this
 * assembly changes the flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolraVio.UI.DragDrop.DragDropTwoListsManager
{
    /// <summary>
    /// Attached dependency properties for the ListBoxItem UI element, 
    /// during drag and drop operations.
    /// </summary>
    public static class ListBoxItemDragState
    {
        /// <summary>
        /// Defaults to false, so an item that drag code has not touched reads as not being dragged.
        /// </summary>
        public static readonly DependencyProperty IsBeingDraggedProperty
          = DependencyProperty.RegisterAttached
          (
            "IsBeingDragged",
            typeof(Boolean),
            typeof(ListBoxItemDragState),
            new UIPropertyMetadata(false)
          );

        public static Boolean GetIsBeingDragged(ListBoxItem item)
        {
            return (Boolean)item.GetValue(IsBeingDraggedProperty);
        }

        /// <summary>
        /// Sets the flag on every item of a collection at once; an empty collection changes
        /// nothing.
        /// </summary>
        internal static void SetIsBeingDragged(ObservableCollection<ListBoxItem> items, Boolean value)
        {
            foreach (var item in items)
            {
                item.SetValue(IsBeingDraggedProperty, value);
            }
        }




        /// <summary>
        /// Defaults to false, so an item reads as not under the cursor until drag code marks it.
        /// </summary>
        public static readonly DependencyProperty IsUnderDragCursorProperty
          = DependencyProperty.RegisterAttached
          (
            "IsUnderDragCursor",
            typeof(Boolean),
            typeof(ListBoxItemDragState),
            new UIPropertyMetadata(false)
          );

        public static Boolean GetIsUnderDragCursor(ListBoxItem item)
        {
            return (Boolean)item.GetValue(IsUnderDragCursorProperty);
        }

        /// <summary>
        /// Unlike the dragged flag, this one is set on a single item at a time.
        /// </summary>
        internal static void SetIsUnderDragCursor(ListBoxItem item, Boolean value)
        {
            item.SetValue(IsUnderDragCursorProperty, value);
        }


    }
}
