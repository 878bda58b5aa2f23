/*
 * Adds drag-and-drop reordering to a WPF ListBox bound to an ObservableCollection<TItemType>,
 * accepts dropped List<TItemType> data, and draws an insertion-line marker during in-list and
 * external file drags. Assigning ListBox hooks its events; a left press records selected indices
 * and the press point, and a later move past a threshold calls DoDragDrop, which blocks until the
 * drop while a worker thread dispatches marker placement and auto-scrolling to the UI thread.
 * Those passes set IsDragToNext and IsDragToFirst for ListBoxDrop to read. A DragLeave records a
 * pending delete that removes the dragged items after the drag unless a drop here clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Common.Properties;
using SolraVio.UI.DragDrop.DragDropTwoListsManager;

namespace SolraVio.UI.DragDrop
{
    /// <summary>
    /// TItemType is limited to reference types so the as casts, null tests and == comparisons on
    /// dropped and hovered items work; positions are found with IndexOf, so an item that appears
    /// twice in the collection always resolves to its first position.
    /// </summary>
    public class DragDropManagerWrapListBox<TItemType> where TItemType : class
    {
        /// <summary>
        /// Adorner used during drag.
        /// </summary>
        private DragAdorner _dragAdorner;

        /// <summary>
        /// Insertion-line marker built from an image resource by the parameterless
        /// InitializeAdornerLayer. The worker loops move and show it on every pass and skip it
        /// while it is null, which is the case when the adorner is turned off or after
        /// FinishDragOperation(layer) has removed it.
        /// </summary>
        private DragAdorner _dragAdornerLine;

        /// <summary>
        /// Opacity of the adorner
        /// </summary>
        private double _adornerOpacity;

        /// <summary>
        /// List of index being dragged.
        /// </summary>
        private List<int> _selectedIndex;

        /// <summary>
        /// The item at the current drag cursor position 
        /// in the listbox.
        /// </summary>
        private TItemType _itemUnderCursor;

        /// <summary>
        /// The listbox this manager is managing.
        /// </summary>
        private ListBox _listBox;

        /// <summary>
        /// Used to determine whether a drag operation should
        /// start when the mouse moves.
        /// </summary>
        private Point _mouseDownPosition;

        /// <summary>
        /// True if an item is being dragged from the list yet
        /// not dropped, false otherwise.
        /// </summary>
        private bool _showAdorner;

        /// <summary>
        /// When at least one handler is attached, ListBoxDrop hands the source collection, the
        /// dropped items, the computed old and new indices and the allowed effects to it instead of
        /// moving or inserting items itself, then copies the handler's Effects back to the drop.
        /// </summary>
        public event EventHandler<ProcessDropEventArgs<TItemType>> ProcessDrop;

        /// <summary>
        /// Initialize a new instance of the DragDropManager class.
        /// </summary>
        public DragDropManagerWrapListBox()
        {
            // Dragging stays disallowed until a left press lands on an item; the ghost adorner and
            // marker are on by default at 0.7 opacity.
            _canDrag = false;
            _adornerOpacity = 0.7;
            _selectedIndex = new List<int>();
            _showAdorner = true;
        }

        /// <summary>
        /// Initialize a new instance of the DragDropManager class.
        /// </summary>
        public DragDropManagerWrapListBox(ListBox listBox, Window parentWindow)
            : this()
        {
            // Goes through the property setter rather than the field so the old list box is
            // unhooked, AllowDrop is forced on and every mouse and drag handler is attached.
            ListBox = listBox;
            ParentWindow = parentWindow;
        }

        /// <summary>
        /// Initialize a new instance of the DragDropManager class.
        /// </summary>
        /// <param name="listBox">The listbox to manage.</param>
        public DragDropManagerWrapListBox(ListBox listBox, double opacity, Window parentWindow)
            : this(listBox, parentWindow)
        {
            // Runs after the chained constructor, so the given opacity replaces the 0.7 default;
            // ParentWindow is set again with the same value.
            _adornerOpacity = opacity;
            ParentWindow = parentWindow;
        }

        /// <summary>
        /// Initialize a new instance of the DragDropManager class.
        /// </summary>
        /// <param name="listBox">The listbox to manage.</param>
        public DragDropManagerWrapListBox(ListBox listBox, bool showAdorner, Window parentWindow)
            : this(listBox, parentWindow)
        {
            // Replaces the default of true after the chained constructor; passing false leaves
            // both the ghost adorner and the line marker uncreated, because
            // ShowDragAdornerResolved then returns false.
            _showAdorner = showAdorner;
            ParentWindow = parentWindow;
        }

        /// <summary>
        /// Gets/sets the opacity of the drag adorner. This property 
        /// has no effect if ShowDragAdorner is false.       
        /// </summary>
        public double AdornerOpacity
        {
            get
            {
                return _adornerOpacity;
            }

            set
            {
                // The adorners read this value only when they are created at drag start, so it is
                // locked while a drag runs.
                if (IsDragInProgress == true)
                {
                    throw new InvalidOperationException("Cannot set opacity while dragging");
                }

                if ((value < 0.0) && (value > 1.0))
                {
                    throw new ArgumentOutOfRangeException("AdornerOpacity", value,
                                                          "Value must be between 0 and 1");
                }

                _adornerOpacity = value;
            }
        }

        /// <summary>
        /// Gets if the a drag is currently in progress.   
        /// </summary>
        public bool IsDragInProgress { get; private set; }

        /// <summary>
        /// Gets/sets the listbox to manage.
        /// </summary>
        public ListBox ListBox
        {
            get
            {
                return _listBox;
            }

            set
            {
                // Swapping the list box mid-drag would leave the blocked DoDragDrop call and the
                // worker thread tied to the old control, so the change is refused.
                if (IsDragInProgress == true)
                {
                    throw new InvalidOperationException("Cannot set ListBox while dragging");
                }

                // Unhooks the previous control first; each removal builds a new delegate over the
                // same instance method, which still matches because delegate removal compares
                // target and method.
                if (_listBox != null)
                {
                    _listBox.PreviewMouseLeftButtonDown
                        -= new MouseButtonEventHandler(ListBoxPreviewMouseLeftButtonDown);
                    _listBox.MouseLeftButtonUp
                        -= new MouseButtonEventHandler(ListBoxMouseLeftButtonUp);
                    _listBox.PreviewMouseRightButtonDown
                        -= new MouseButtonEventHandler(ListBoxPreviewMouseRightButtonDown);
                    _listBox.PreviewMouseMove
                        -= new MouseEventHandler(ListBoxPreviewMouseMove);
                    _listBox.DragOver
                        -= new DragEventHandler(ListBoxDragOver);
                    _listBox.DragLeave
                        -= new DragEventHandler(ListBoxDragLeave);
                    _listBox.DragEnter
                        -= new DragEventHandler(ListBoxDragEnter);
                    _listBox.Drop
                        -= new DragEventHandler(ListBoxDrop);
                }

                _listBox = value;

                if (_listBox != null)
                {
                    // Without AllowDrop the list box never raises DragEnter, DragOver or Drop, so
                    // no drop could reach this manager.
                    if (_listBox.AllowDrop == false)
                    {
                        _listBox.AllowDrop = true;
                    }

                    _listBox.PreviewMouseLeftButtonDown
                        += new MouseButtonEventHandler(ListBoxPreviewMouseLeftButtonDown);
                    _listBox.MouseLeftButtonUp
                        += new MouseButtonEventHandler(ListBoxMouseLeftButtonUp);
                    _listBox.PreviewMouseRightButtonDown
                        += new MouseButtonEventHandler(ListBoxPreviewMouseRightButtonDown);
                    _listBox.PreviewMouseMove
                        += new MouseEventHandler(ListBoxPreviewMouseMove);
                    _listBox.DragOver
                        += new DragEventHandler(ListBoxDragOver);
                    _listBox.DragLeave
                        += new DragEventHandler(ListBoxDragLeave);
                    _listBox.DragEnter
                        += new DragEventHandler(ListBoxDragEnter);
                    _listBox.Drop
                        += new DragEventHandler(ListBoxDrop);
                }
            }
        }

        /// <summary>
        /// Gets/sets if an Adorner should be used to show the selected item 
        /// being dragged.
        /// </summary>
        public bool ShowAdorner
        {
            get
            {
                return _showAdorner;
            }

            set
            {
                // Whether to build adorners is decided once at drag start, so the flag is frozen
                // while dragging.
                if (IsDragInProgress == true)
                {
                    throw new InvalidOperationException("Cannot set adorner while dragging");
                }

                _showAdorner = value;
            }
        }

        /// <summary>
        /// Handles a drop by finding a List&lt;TItemType&gt; in the data, computing where the first
        /// dropped item sits now (oldIndex, -1 when it comes from another list) and the target slot
        /// (newIndex) from the item under the cursor and the side flags, then either raising
        /// ProcessDrop or moving/inserting items in the bound collection. Data without such a list,
        /// such as a file drop, leaves after the external-drag cleanup with no effect.
        /// </summary>
        private void ListBoxDrop(object sender, DragEventArgs e)
        {
            // A drop ends any external file drag by stopping the marker thread and removing its
            // marker before the data is handled. The flag, not the layer, tells, as the layer is
            // null while the adorner is off.
            if (IsExternalDragDropFile)
            {
                th_externalDrop.Abort();
                FinishDragOperation(adornerLayerLineExternal);
                adornerLayerLineExternal = null;
                IsExternalDragDropFile = false;
            }
            // Clears the hover highlight on the target item before the collection changes.
            if (ItemUnderDragCursor != null)
            {
                ItemUnderDragCursor = default(TItemType);
            }

            e.Effects = DragDropEffects.None;
            List<TItemType> collection = null;

            // A list stored under its own type name is read directly; otherwise every format is
            // tried, so the same list type stored under another format name is still found.
            if (e.Data.GetDataPresent(typeof(List<TItemType>)) == false)
            {
                var formats = e.Data.GetFormats();

                for (int i = 0; i < formats.Length; i++)
                {
                    collection = e.Data.GetData(formats[i]) as List<TItemType>;

                    if (collection != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                collection = e.Data.GetData(typeof(List<TItemType>)) as List<TItemType>;
            }

            // Returns before the ItemsSource check, so unrelated data dropped on a list with a
            // different source type is ignored rather than raising the exception below.
            if (collection == null || collection.Count == 0)
            {
                return;
            }

            // Reordering needs Move and Insert on the bound collection, so any other ItemsSource
            // type is rejected with an exception.
            var listBoxItemsSource = _listBox.ItemsSource as ObservableCollection<TItemType>;

            if (listBoxItemsSource == null)
            {
                throw new Exception("Listbox managed by DragDropManager must have " +
                                    "its ItemSource property set to an ObservableCollection");
            }

            // Only the first dropped item's position is checked; -1 means the drop came from
            // outside this collection and the items will be inserted, not moved.
            int oldIndex = listBoxItemsSource.IndexOf(collection[0]);
            int newIndex = IndexUnderDragCursor;
            // When the cursor is on the right half of the target, the slot moves past it. Example:
            // over item 2's right half, newIndex goes from 2 to 3. The case where both indices are
            // 0 is left alone so that dropping the first item on itself stays a no-op.
            if (IsDragToNext && newIndex <= _listBox.Items.Count - 1)
            {
                if (newIndex != 0 || oldIndex != 0)
                {
                    newIndex++;
                }
            }

            // Moving an item forward first removes it, shifting later items left by one. Example:
            // list A B C D, A (old 0) dropped on C's right half gives 3, then 2, and Move(0, 2)
            // yields B C A D, with A after C.
            if (newIndex > 0 && oldIndex > -1)
                if (newIndex > oldIndex)
                    newIndex--;

            // Dropping an item back onto its own slot changes nothing; the pending delete is
            // cleared so the item is not removed afterwards.
            if (oldIndex == newIndex && oldIndex > -1)
            {
                _delayDropAction = DelayDropAction.None;
                return;
            }

            // No item under the cursor: an empty list or the left-edge flag gives slot 0;
            // otherwise the items go to the end, which is Count - 1 for a move (the item is
            // removed first) and Count for an insert.
            if (newIndex < 0)
            {
                if (listBoxItemsSource.Count == 0 || IsDragToFirst)
                {
                    newIndex = 0;
                }
                else
                {
                    newIndex = oldIndex > -1 ? listBoxItemsSource.Count - 1 : listBoxItemsSource.Count;
                }
            }

            if (ProcessDrop != null)
            {
                // The handler sees the indices exactly as computed here and does the reordering
                // itself; nothing is moved by this method on this path.
                var eventArgs = new ProcessDropEventArgs<TItemType>(listBoxItemsSource, collection, oldIndex, newIndex, e.AllowedEffects);
                ProcessDrop(this, eventArgs);
                e.Effects = eventArgs.Effects;
                _delayDropAction = DelayDropAction.None;
                return;
            }
            else
            {
                if (oldIndex > -1)
                {
                    // Items are moved one at a time in the order of the dropped list, which is the
                    // sorted selection order. Example with items coming from below: A B C D E,
                    // dropping D and E on B's left half gives newIndex 1; Move(3, 1) yields A D B
                    // C E and newIndex becomes 2; Move(4, 2) yields A D E B C. Items coming from
                    // above keep newIndex, since each earlier one shifts left as the next is moved
                    // in.
                    for (int i = 0; i < collection.Count; i++)
                    {
                        int itemIndex = listBoxItemsSource.IndexOf(collection[i]);

                        // A slot past the end, for example after the right-half shift on the last
                        // item, is clamped to the last position so Move does not go out of range.
                        if (newIndex >= listBoxItemsSource.Count)
                        {
                            newIndex = listBoxItemsSource.Count - 1;
                        }
                        listBoxItemsSource.Move(itemIndex, newIndex);

                        if (newIndex > 0)
                        {
                            if (newIndex < itemIndex)
                            {
                                newIndex++; //необходиммо вставлять всегда вслед за последним элементом!
                            }
                        }
                        // After an item lands at the front, the next one must go to position 1 so
                        // the dropped group stays in order.
                        if (newIndex == 0)
                        {
                            newIndex++;
                        }
                    }
                
                }
                else
                {
                    // Items from another list are inserted one after another from newIndex,
                    // keeping their dragged order.
                    for (int i = 0; i < collection.Count; i++)
                    {
                        listBoxItemsSource.Insert(newIndex, collection[i]);
                        newIndex++;
                    }
                }
                // Reports no effect, so the DoDragDrop call in PerformDragOperation returns None
                // and skips its reselection when this list is both source and target.
                e.Effects = DragDropEffects.None;
            }
            // A drop here cancels the pending delete that DragLeave may have set when the cursor
            // left and came back, so the moved items are not removed once the drag returns.
            _delayDropAction = DelayDropAction.None;
        }

        /// <summary>
        /// For file data from outside, starts the worker loop that places the insertion marker; the
        /// flag stops repeated DragEnter events from starting a second thread, and the marker layer
        /// exists only when adorners are enabled.
        /// </summary>
        private void ListBoxDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && IsExternalDragDropFile == false)
            {
                IsExternalDragDropFile = true;
                adornerLayerLineExternal = ShowDragAdornerResolved ? InitializeAdornerLayer() : null;
                th_externalDrop = new Thread(new ThreadStart(ListBoxExternalDragLine));
                th_externalDrop.Start();
            }
        }

        /// <summary>
        /// DragLeave is a routed event that also bubbles up from item elements while the cursor is
        /// still inside the list, so the bounds test makes sure only a real exit hides the adorners
        /// and marks the dragged items for deletion.
        /// </summary>
        private void ListBoxDragLeave(object sender, DragEventArgs e)
        {
            if (!IsMouseOver(_listBox))
            {
                if (ItemUnderDragCursor != null)
                {
                    ItemUnderDragCursor = default(TItemType);
                }
                if (_dragAdorner != null)
                {
                    _dragAdorner.Visibility = Visibility.Collapsed;
                }
                if (_dragAdornerLine != null)
                {
                    _dragAdornerLine.Visibility = Visibility.Collapsed;
                }
                // Checked in ListBoxPreviewMouseMove after DoDragDrop returns: if the drag ended
                // outside this list, the dragged items are removed from the source collection.
                _delayDropAction = DelayDropAction.Delete;
            }
        }

        /// <summary>
        /// Reports no effect for every position and updates which item carries the hover highlight;
        /// the index is -1, and the highlight cleared, when the cursor is over no item.
        /// </summary>
        private void ListBoxDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            int index = IndexUnderDragCursor;
            ItemUnderDragCursor = index > -1 ? ListBox.Items[index] as TItemType : default(TItemType);
        }

        /// <summary>
        /// Runs on a worker thread for an external file drag and never exits on its own;
        /// ListBoxDrop or the next mouse move over the list stops it. Each pass synchronously
        /// invokes a delegate at Background priority on the UI thread, so control access is on the
        /// right thread and the worker waits for each pass to finish.
        /// </summary>
        private void ListBoxExternalDragLine()
        {
            while (true)
            {
                _listBox.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
                {
                    // Both side flags are reset on every pass and set again only when the cursor
                    // still qualifies, so ListBoxDrop sees the state from the most recent pass.
                    IsDragToFirst = false;
                    IsDragToNext = false;
                    if (_dragAdornerLine != null)
                    {
                        _dragAdornerLine.Visibility = System.Windows.Visibility.Hidden;
                    }

                    Rect bounds = VisualTreeHelper.GetDescendantBounds(_listBox);

                    Point posDragAdorner = MouseUtilities.GetMousePosition(_listBox);
                    double cursorTop = posDragAdorner.Y;
                    // Distances from the cursor to each edge of the list; any negative value means
                    // the cursor is outside the list box.
                    double cursorDown = bounds.Height - posDragAdorner.Y;
                    double cursorLeft = posDragAdorner.X;
                    double cursorRight = bounds.Width - posDragAdorner.X;

                    ListBoxItem lbi;
                    int indexUnderCursor = IndexUnderDragCursor;
                    // With no item under the cursor, the marker attaches to the first item when
                    // the cursor is within 2 pixels of the top, and to the last item otherwise.
                    if (indexUnderCursor < _listBox.Items.Count && indexUnderCursor > -1)
                    {
                        lbi = GetListBoxItem(indexUnderCursor);
                    }
                    else
                    {
                        if (cursorTop <= 2)
                        {
                            lbi = GetListBoxItem(0);
                        }
                        else
                        {
                            lbi = GetListBoxItem(_listBox.Items.Count - 1);
                        }
                    }

                    double heightLbi = 0;
                    double widthLbi = 0;
                    if (lbi != null)
                    {
                        var itemBounds = VisualTreeHelper.GetDescendantBounds(lbi);
                        heightLbi = itemBounds.Height;
                        widthLbi = itemBounds.Width;

                        if (_dragAdornerLine != null)
                        {
                            if ((cursorTop < 0) || (cursorDown < 0) || (cursorLeft < 0) || (cursorRight < 0))
                            {
                                _dragAdornerLine.Visibility = System.Windows.Visibility.Hidden;
                                // Leaves only this pass's delegate; the outer loop keeps running
                                // and tries again on the next pass.
                                return;
                            }

                            Point leftTop = itemBounds.Location;
                            // Translating the list's bounds origin into the item's space gives the
                            // negative of the item's offset, so leftTop minus this point gives the
                            // item's position in the list box.
                            Point leftTopInItem = _listBox.TranslatePoint(leftTop, lbi);
                            Point currentPositionElement = MouseUtilities.GetMousePosition(lbi);

                            // The cursor is re-read because it may have moved since the index was
                            // taken. Off any item, within 4 pixels of the left edge the marker
                            // goes before the first item and IsDragToFirst is set; anywhere else
                            // it goes after the chosen item.
                            if ((indexUnderCursor == -1) || (IndexUnderDragCursor == -1))
                            {
                                if (cursorLeft <= 4)
                                {
                                    _dragAdornerLine.SetOffsets(leftTop.X, leftTop.Y - leftTopInItem.Y + 12);
                                    IsDragToFirst = true;
                                }
                                else
                                {
                                    _dragAdornerLine.SetOffsets(
                                        leftTop.X - leftTopInItem.X + widthLbi + 5,
                                        leftTop.Y - leftTopInItem.Y + 12.0);
                                }
                            }
                            else if (currentPositionElement.X > widthLbi / 2)
                            {
                                IsDragToNext = true;
                                _dragAdornerLine.SetOffsets(
                                    leftTop.X - leftTopInItem.X + widthLbi + 5,
                                    leftTop.Y - leftTopInItem.Y + 12.0);
                            }
                            else
                            {
                                _dragAdornerLine.SetOffsets(
                                    leftTop.X - leftTopInItem.X + 5,
                                    leftTop.Y - leftTopInItem.Y + 12.0);
                            }
                            if (_dragAdornerLine.Visibility != System.Windows.Visibility.Visible)
                            {
                                _dragAdornerLine.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                }
                ));
            }
        }

        /// <summary>
        /// Drives an in-list drag from start to finish. Any mouse move first ends an external file
        /// drag that is still marked, then re-reads the selection, tests whether a drag may start,
        /// builds the adorners, and runs the blocking DoDragDrop with the scroll thread alongside
        /// it before tidying up and applying a pending delete.
        /// </summary>
        private void ListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsExternalDragDropFile)
            {
                th_externalDrop.Abort();
                FinishDragOperation(adornerLayerLineExternal);
                adornerLayerLineExternal = null;
                IsExternalDragDropFile = false;
            }

            if (_listBox.SelectedItems == null || _listBox.SelectedItems.Count == 0)
            {
                return;
            }

            // The indices are rebuilt from the list box's own selection on every move and sorted,
            // so the dragged list follows list order whatever order the items were clicked in.
            _selectedIndex.Clear();
            // The items are captured before the drag because the drop may move or insert items,
            // which would change what the indices point to.
            var itemsToRemove = new ObservableCollection<TItemType>();
            foreach (TItemType item in _listBox.SelectedItems)
            {
                _selectedIndex.Add(_listBox.Items.IndexOf(item));
                itemsToRemove.Add(item);
            }
            _selectedIndex.Sort();


            if (CanStartDragOperation == false)
            {
                return;
            }

            var itemsToDrag = new ObservableCollection<ListBoxItem>();
            for (int i = 0; i < _selectedIndex.Count; i++)
            {
                itemsToDrag.Add(GetListBoxItem(_selectedIndex[i]));
            }

            if (itemsToDrag == null || itemsToDrag.Count == 0)
            {
                return;
            }

            AdornerLayer layer = null;
            // The ghost image is built only for a single dragged item; a multi-item drag shows
            // only the line marker.
            if (itemsToDrag.Count == 1)
            {
                layer = ShowDragAdornerResolved ? InitializeAdornerLayer(itemsToDrag) : null;
            }

            AdornerLayer layerLine = ShowDragAdornerResolved ? InitializeAdornerLayer() : null;

            InitializeDragOperation(itemsToDrag);
            _scrollWatchThread = new Thread(new ThreadStart(ListBoxScroll));
            // The scroll thread starts before DoDragDrop because that call blocks this handler
            // until the drop or cancel; the thread is what keeps the marker and auto-scroll moving
            // meanwhile.
            _scrollWatchThread.Start();

            // Reset before the drag so only a DragLeave during this drag can request the delete
            // below.
            _delayDropAction = DelayDropAction.None;
            PerformDragOperation();
            _scrollWatchThread.Abort();

            if (layer != null)
            {
                FinishDragOperation(itemsToDrag, layer);
            }
            else
            {
                FinishDragOperation(itemsToDrag, null);
            }

            if (_delayDropAction == DelayDropAction.Delete)
            {
                var items = (ObservableCollection<TItemType>)_listBox.ItemsSource;
                // The delete is skipped when every item in the list was dragged, so this step
                // never empties the collection.
                if (items.Count != itemsToRemove.Count)
                {
                    foreach (var item in itemsToRemove)
                    {
                        items.Remove(item);
                    }
                }
            }

            // The line marker is removed last, after any deletion, and its field is nulled so the
            // worker passes stop touching it.
            FinishDragOperation(layerLine);
        }

        /// <summary>
        /// A right press on an item keeps dragging allowed; a right press on empty space disallows
        /// dragging, moves the recorded press point far outside the list, and clears the selection.
        /// </summary>
        private void ListBoxPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = IndexUnderDragCursor;
            _canDrag = index > -1;
            if (_canDrag == false)
            {
                _mouseDownPosition = new Point(-100000, 100000);
                _selectedIndex.Clear();
                _listBox.SelectedItem = null;
                _listBox.Focus();
            }
        }

        /// <summary>
        /// Finishes a click whose selection change was deferred at press time so a group drag could
        /// still start from that press. Ctrl on a selected item removes it from the selection; a
        /// plain click narrows the selection to the clicked item.
        /// </summary>
        private void ListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_listBox.IsFocused)
            {
                ParentWindow?.Activate();
            }
            if (_delayClickAction)
            {
                //выбор из группы с несколькими выбраннными элементами
                if (Keyboard.Modifiers == ModifierKeys.Control && IndexUnderDragCursor > -1)
                {
                    if (_selectedIndex.Contains(IndexUnderDragCursor))
                    {
                        _selectedIndex.Remove(IndexUnderDragCursor);
                    }
                    // The item is removed from the list box's own selection as well, since the
                    // press was marked handled and the list box did not act on it.
                    if (_listBox.SelectedItems.Contains(_listBox.Items[IndexUnderDragCursor]))
                    {
                        _listBox.SelectedItems.Remove(_listBox.Items[IndexUnderDragCursor]);
                    }
                }
                //однократный клик
                if (Keyboard.Modifiers == ModifierKeys.None && IndexUnderDragCursor > -1 &&
                    IndexUnderDragCursor < _listBox.Items.Count)
                {
                    _selectedIndex.Clear();
                    _selectedIndex.Add(IndexUnderDragCursor);
                    _listBox.SelectedItems.Clear();
                    _listBox.SelectedItems.Add(_listBox.Items[IndexUnderDragCursor]);
                }
            }
        }

        /// <summary>
        /// Mirrors the list box's selection rules into _selectedIndex before the list box handles
        /// the press. Presses on a scroll bar, an enabled text box or combo box, or an open
        /// drop-down never start a drag. Modifiers are compared exactly, so Ctrl+Shift together
        /// falls into the plain-click branch.
        /// </summary>
        private void ListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _delayClickAction = false;
            if (IsMouseoverScrollBar)
            {
                _canDrag = false;
                return;
            }

            if (IntoTextBoxDrop) //элемент не должен выделеться при клике в текстбокс
            {
                _canDrag = false;
                return;
            }

            int index = IndexUnderDragCursor;
            _canDrag = index > -1;

            if (_canDrag)
            {
                _mouseDownPosition = MouseUtilities.GetMousePosition(_listBox);
                // Ctrl or Shift adds the pressed index; Ctrl on an already selected item is
                // deferred to the button-up handler so the press can still start a drag of the
                // whole group.
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    if (!_selectedIndex.Contains(index))
                    {
                        _selectedIndex.Add(index);
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        _delayClickAction = true;
                        // Marking the press handled stops the list box from changing its selection
                        // now; ListBoxMouseLeftButtonUp applies the change later if no drag
                        // happened.
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    // A plain press on one of several selected items is deferred the same way, so
                    // dragging the group keeps all of it selected.
                    if (_selectedIndex.Contains(index) && _selectedIndex.Count > 1)
                    {
                        _delayClickAction = true;
                        e.Handled = true;
                        return;
                    }
                    _selectedIndex.Clear();
                    _selectedIndex.Add(index);
                }
            }
            else
            {
                // A press on empty space disallows dragging, moves the recorded press point far
                // outside the list, clears the selection and gives the list focus.
                _mouseDownPosition = new Point(-100000, 100000);
                _selectedIndex.Clear();
                _listBox.SelectedItem = null;
                _listBox.Focus();
            }
            if (!_listBox.IsFocused)
            {
                ParentWindow?.Activate();
            }
        }

        /// <summary>
        /// Builds the translucent ghost of the first dragged container from a VisualBrush of its
        /// visual at its rendered size, hidden until the scroll loop positions it. The press point
        /// is overwritten with the current cursor position.
        /// </summary>
        private AdornerLayer InitializeAdornerLayer(
            ObservableCollection<ListBoxItem> itemToDrag)
        {
            // Create the brush which will "material" the adorner.
            VisualBrush brush = new VisualBrush(itemToDrag[0]);

            // Create the adorner and initialize it to invisible.
            _dragAdorner = new DragAdorner(_listBox, itemToDrag[0].RenderSize, brush);
            _dragAdorner.Visibility = Visibility.Hidden;
            _dragAdorner.Opacity = AdornerOpacity;

            // Show the adorner.
            var layer = AdornerLayer.GetAdornerLayer(_listBox);
            layer.Add(_dragAdorner);

            // Record the position of the cursor
            _mouseDownPosition = MouseUtilities.GetMousePosition(_listBox);

            return layer;
        }

        /// <summary>
        /// Builds the insertion marker from an image resource: the System.Drawing bitmap is saved
        /// as PNG bytes and loaded into a WPF BitmapImage. The image reads from its own copy of the
        /// bytes, so disposing the first stream after EndInit leaves the copy in place. Each call
        /// replaces _dragAdornerLine, which the external and in-list drag paths share.
        /// </summary>
        private AdornerLayer InitializeAdornerLayer()
        {
            //create adorner line
            var memoryStream = new System.IO.MemoryStream();
            var resourceImage = Resources.палка;
            System.Drawing.Bitmap bitmapImage = new System.Drawing.Bitmap(resourceImage);
            bitmapImage.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
            bitmapImage.Dispose();
            resourceImage.Dispose();

            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new System.IO.MemoryStream(memoryStream.ToArray());
            image.EndInit();
            memoryStream.Dispose();
            var brushImageEmbededInListBox = new ImageBrush(image);

            // The marker's size equals the image's size, so the offsets in the worker loops are
            // measured against that fixed size.
            _dragAdornerLine = new DragAdorner(_listBox, new Size(image.Width, image.Height), brushImageEmbededInListBox);
            _dragAdornerLine.Visibility = Visibility.Hidden;

            var layerLine = AdornerLayer.GetAdornerLayer(_listBox);
            layerLine.Add(_dragAdornerLine);

            return layerLine;
        }

        /// <summary>
        /// Setting IsDragInProgress locks the public setters; clearing _canDrag keeps later mouse
        /// moves from starting a second drag until the next press over an item.
        /// </summary>
        private void InitializeDragOperation(ObservableCollection<ListBoxItem> itemToDrag)
        {
            IsDragInProgress = true;
            _canDrag = false;
            ListBoxItemDragState.SetIsBeingDragged(itemToDrag, true);
        }

        /// <summary>
        /// Initiate the dragging of the selected item in the listbox.
        /// </summary>
        private void PerformDragOperation()
        {
            var itemDrag = new List<TItemType>();
            DragDropEffects allowedEffects;
            for (int i = 0; i < _selectedIndex.Count; i++)
            {
                var obj = _listBox.Items[_selectedIndex[i]] as TItemType;
                itemDrag.Add(obj);
            }

            allowedEffects = DragDropEffects.Move | DragDropEffects.Copy;
            // When the drop reports an effect other than None, the dragged items are reselected,
            // since moving them in the collection can disturb the list box's selection.
            if (System.Windows.DragDrop.DoDragDrop(_listBox, itemDrag, allowedEffects) != DragDropEffects.None)
            {
                _listBox.SelectedItems.Clear();
                foreach (TItemType item in itemDrag)
                {
                    _listBox.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Both the ghost and the line marker depend on this, so an opacity of 0 switches off the
        /// marker too, not only the ghost.
        /// </summary>
        private bool ShowDragAdornerResolved
        {
            get { return this.ShowAdorner == true && this.AdornerOpacity > 0; }
        }

        /// <summary>
        /// Delete means the drag left this list; it is set by DragLeave, cleared by a drop here,
        /// and read after DoDragDrop returns.
        /// </summary>
        private enum DelayDropAction
        {
            None,
            Delete
        }
        private DelayDropAction _delayDropAction;

        /// <summary>
        ///Here the mouse location is tested to see if it is within the bounds
        ///of a scroll bar within our target listbox. 
        /// </summary>
        private bool IsMouseoverScrollBar
        {
            get
            {
                Point pos = MouseUtilities.GetMousePosition(_listBox);

                HitTestResult result = VisualTreeHelper.HitTest(_listBox, pos);
                if (result == null)
                {
                    return false;
                }

                DependencyObject vis = result.VisualHit;
                while (vis != null)
                {
                    if (vis is ScrollBar)
                    {
                        return true;
                    }

                    // VisualTreeHelper works with objects of type Visual or Visual3D.
                    // If the current object is not derived from Visual or Visual3D,
                    // then use the LogicalTreeHelper to find the parent element.
                    if (vis is Visual || vis is System.Windows.Media.Media3D.Visual3D)
                    {
                        vis = VisualTreeHelper.GetParent(vis);
                    }
                    else
                    {
                        vis = LogicalTreeHelper.GetParent(vis);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Set by a press over an item and cleared by a press elsewhere or when a drag starts.
        /// </summary>
        private bool _canDrag;
        /// <summary>
        /// Compares the cursor position in the target's own coordinates with its descendant bounds;
        /// a null target, such as a container that was not generated, never counts as under the
        /// cursor.
        /// </summary>
        private bool IsMouseOver(Visual target)
        {
            if (target == null)
            {
                return false;
            }

            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        /// <summary>
        /// True if any selected item's container is under the cursor, so a drag only starts from a
        /// press over one of the selected items.
        /// </summary>
        private bool IsMouseOver(List<int> selectIndex)
        {
            for (int i = 0; i < selectIndex.Count; i++)
            {
                var item = GetListBoxItem(selectIndex[i]);

                if (IsMouseOver(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every item in order and returns the first whose container is under the cursor, or
        /// -1; it also returns -1 while the generator has not produced containers.
        /// </summary>
        public int MouseOverIndex()
        {
            for (int i = 0; i < _listBox.Items.Count; i++)
            {
                var item = GetListBoxItem(i);

                if (IsMouseOver(item))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Tests are ordered cheapest first; a drag starts only with the left button still down, a
        /// press over an item, the cursor over a selected item, movement past the threshold, and no
        /// text box or combo box under the cursor.
        /// </summary>
        private bool CanStartDragOperation
        {
            get
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    return false;
                }

                if (!_canDrag)
                {
                    return false;
                }

                if (_selectedIndex == null || _selectedIndex.Count == 0)
                {
                    return false;
                }

                if (IsMouseOver(_selectedIndex) == false)
                {
                    return false;
                }

                if (HasCursorLeftDragThreshold == false)
                {
                    return false;
                }

                if (IntoTextBoxDrop == true)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True when a focused combo box has its drop-down open or the cursor is over an enabled
        /// TextBox or ComboBox inside the list. The first TextBox or ComboBox found ends the walk,
        /// so a disabled one returns false even if an enabled control lies further up.
        /// </summary>
        private bool IntoTextBoxDrop
        {
            get
            {
                if (Keyboard.FocusedElement is ComboBox)
                {
                    ComboBox combo = (ComboBox)Keyboard.FocusedElement;
                    if (combo.IsDropDownOpen)
                    {
                        return true;
                    }
                    return false;
                }

                Point pos = MouseUtilities.GetMousePosition(_listBox);

                HitTestResult result = VisualTreeHelper.HitTest(_listBox, pos);
                if (result == null)
                {
                    return false;
                }

                DependencyObject vis = result.VisualHit;
                while (vis != null)
                {
                    if (vis is TextBox)
                    {
                        TextBox textBox = (TextBox)vis;
                        if (textBox.IsEnabled == true)
                        {
                            // Side effect: a press in an enabled text box selects the row under
                            // the cursor, although the press itself is kept from starting a drag.
                            if (IndexUnderDragCursor != -1)
                            {
                                _listBox.SelectedItem = _listBox.Items[IndexUnderDragCursor];
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (vis is ComboBox)
                        {
                            ComboBox comboBox = (ComboBox)vis;
                            if (comboBox.IsEnabled == true)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // VisualTreeHelper works with objects of type Visual or Visual3D.
                            // If the current object is not derived from Visual or Visual3D,
                            // then use the LogicalTreeHelper to find the parent element.
                            if (vis is Visual || vis is System.Windows.Media.Media3D.Visual3D)
                            {
                                vis = VisualTreeHelper.GetParent(vis);
                            }
                            else
                            {
                                vis = LogicalTreeHelper.GetParent(vis);
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Clears the dragged state on the containers, unlocks the public setters, drops the hover
        /// highlight, and removes the ghost only when a layer is passed; with a null layer the
        /// ghost field is left as it is.
        /// </summary>
        private void FinishDragOperation(ObservableCollection<ListBoxItem> draggedItem,
            AdornerLayer layer)
        {
            // Let the ListBoxItem know that it is not being dragged anymore.
            ListBoxItemDragState.SetIsBeingDragged(draggedItem, false);
            IsDragInProgress = false;

            // Remove the drag adorner from the adorner layer.
            if (ItemUnderDragCursor != null)
            {
                ItemUnderDragCursor = default(TItemType);
            }

            if (layer != null && _dragAdorner != null)
            {
                layer.Remove(_dragAdorner);
                _dragAdorner = null;
            }
        }

        /// <summary>
        /// Nulling the field after removal makes the worker passes skip the marker on later
        /// iterations.
        /// </summary>
        private void FinishDragOperation(AdornerLayer layer)
        {
            if (layer != null && _dragAdornerLine != null)
            {
                layer.Remove(_dragAdornerLine);
                _dragAdornerLine = null;
            }
        }

        /// <summary>
        /// Gets/sets the data item over which the dragged data item
        /// is positioned currently.
        /// </summary>
        private TItemType ItemUnderDragCursor
        {
            get
            {
                return _itemUnderCursor;
            }

            set
            {
                if (_itemUnderCursor == value)
                {
                    return;
                }
                // The first pass handles the previous drag target and the second
                // pass handles the new one.
                for (int pass = 0; pass < 2; pass++)
                {
                    if (pass == 1)
                    {
                        _itemUnderCursor = value;
                    }

                    if (_itemUnderCursor != null)
                    {
                        ListBoxItem listBoxItem = GetListBoxItem(_itemUnderCursor);
                        if (listBoxItem != null)
                        {
                            var items = new ObservableCollection<ListBoxItem>() { listBoxItem };
                            ListBoxItemDragState.SetIsBeingDragged(items, pass == 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a rectangle centred on the press point and reports true once the cursor is
        /// outside it. Its width is twice the system horizontal minimum, and its height is twice
        /// the smaller of the vertical minimum and the press point's distance to the nearer edge of
        /// the last selected item. Example: with both minimums at 4 and a press 1 pixel below that
        /// item's top, the rectangle is 8 by 2, so a 2-pixel vertical move starts the drag.
        /// </summary>
        private bool HasCursorLeftDragThreshold
        {
            get
            {
                if (_selectedIndex == null || _selectedIndex.Count == 0)
                {
                    return false;
                }

                ListBoxItem item = GetListBoxItem(_selectedIndex[_selectedIndex.Count - 1]);

                Rect bounds = VisualTreeHelper.GetDescendantBounds(item);
                Point ptInItem = _listBox.TranslatePoint(_mouseDownPosition, item);

                //
                // The height of the threshold rectangle is limited by the distance
                // from the cursor to the nearer edge of the list item.
                //
                const int divider = 2;
                double distanceToTop = Math.Abs(ptInItem.Y);
                double distanceToBottom = Math.Abs(bounds.Height - ptInItem.Y);
                double minDistance = Math.Min(distanceToTop, distanceToBottom);
                double rctWidth = SystemParameters.MinimumHorizontalDragDistance * 2;
                double rctHeight = Math.Min(SystemParameters.MinimumVerticalDragDistance, minDistance) * divider;
                var size = new Size(rctWidth, rctHeight);
                var dragZone = new Rect(_mouseDownPosition, size);
                dragZone.Offset(size.Width / -divider, size.Height / -divider);

                Point cursorPosition = MouseUtilities.GetMousePosition(_listBox);
                return !dragZone.Contains(cursorPosition);
            }
        }

        /// <summary>
        /// Worker loop for in-list drags that does the marker placement of the external loop plus
        /// ghost movement and auto-scrolling. It returns at once when nothing is selected, and
        /// otherwise runs until aborted after DoDragDrop returns. Each pass runs on the UI thread
        /// through Dispatcher.Invoke at Background priority.
        /// </summary>
        private void ListBoxScroll()
        {
            if (_selectedIndex == null || _selectedIndex.Count == 0)
            {
                return;
            }

            while (true)
            {
                _listBox.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
                {
                    IsDragToFirst = false;
                    IsDragToNext = false;
                    // Both adorners are hidden at the start of each pass and shown again only when
                    // the cursor qualifies, so nothing stays visible while the cursor is outside
                    // the list.
                    if (_dragAdornerLine != null)
                        _dragAdornerLine.Visibility = System.Windows.Visibility.Hidden;

                    if (_dragAdorner != null)
                        _dragAdorner.Visibility = System.Windows.Visibility.Hidden;

                    Rect bounds = VisualTreeHelper.GetDescendantBounds(_listBox);
                    Point currentPosition = MouseUtilities.GetMousePosition(_listBox);
                    double cursorTop = currentPosition.Y;
                    double cursorDown = bounds.Height - currentPosition.Y;
                    double cursorLeft = currentPosition.X;
                    double cursorRight = bounds.Width - currentPosition.X;

                    ListBoxItem lbi;
                    int indexUnderCursor = IndexUnderDragCursor;
                    if (indexUnderCursor < _listBox.Items.Count && indexUnderCursor > -1)
                    {
                        lbi = GetListBoxItem(indexUnderCursor);
                    }
                    else
                    {
                        if (cursorTop <= 2)
                        {
                            lbi = GetListBoxItem(0);
                        }
                        else
                        {
                            lbi = GetListBoxItem(_listBox.Items.Count - 1);
                        }
                    }

                    double heightLbi = 0;
                    double widthLbi = 0;
                    if (lbi != null)
                    {
                        var itemBounds = VisualTreeHelper.GetDescendantBounds(lbi);
                        heightLbi = itemBounds.Height;
                        widthLbi = itemBounds.Width;

                        if (_dragAdornerLine != null)
                        {
                            if ((cursorTop < 0) || (cursorDown < 0) || (cursorLeft < 0) || (cursorRight < 0))
                            {
                                _dragAdornerLine.Visibility = System.Windows.Visibility.Hidden;
                            }
                            else
                            {
                                Point leftTop = itemBounds.Location;
                                Point leftTopInItem = _listBox.TranslatePoint(leftTop, lbi);
                                Point currentPositionElement = MouseUtilities.GetMousePosition(lbi);

                                if ((indexUnderCursor == -1) || (IndexUnderDragCursor == -1))
                                {
                                    // In this loop the left-edge band for inserting before the
                                    // first item is 2 pixels wide, compared with 4 in the
                                    // external-drag loop.
                                    if (cursorLeft <= 2)
                                    {
                                        _dragAdornerLine.SetOffsets(leftTop.X, leftTop.Y - leftTopInItem.Y + 12);
                                        IsDragToFirst = true;
                                    }
                                    else
                                    {
                                        _dragAdornerLine.SetOffsets(
                                            leftTop.X - leftTopInItem.X + widthLbi + 5,
                                            leftTop.Y - leftTopInItem.Y + 12.0);
                                    }
                                }
                                else if (currentPositionElement.X > widthLbi / 2)
                                {
                                    IsDragToNext = true;
                                    _dragAdornerLine.SetOffsets(
                                        leftTop.X - leftTopInItem.X + widthLbi + 5,
                                        leftTop.Y - leftTopInItem.Y + 12.0);
                                }
                                else
                                {
                                    _dragAdornerLine.SetOffsets(
                                        leftTop.X - leftTopInItem.X + 5,
                                        leftTop.Y - leftTopInItem.Y + 12.0);
                                }
                                if (_dragAdornerLine.Visibility != Visibility.Visible)
                                {
                                    _dragAdornerLine.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }

                    if (_dragAdorner != null)
                    {
                        // Centres the ghost on the cursor using the size of the item under the
                        // cursor, or of the first or last item chosen above, which can differ from
                        // the size of the dragged item.
                        _dragAdorner.SetOffsets(
                        currentPosition.X - widthLbi / 2,
                        currentPosition.Y - heightLbi / 2);

                        if (_dragAdorner.Visibility != Visibility.Visible && IsMouseOver(_listBox))
                        {
                            _dragAdorner.Visibility = Visibility.Visible;
                        }
                    }

                    // Auto-scroll bands: with the cursor 30 to 70 pixels above the bottom edge,
                    // the item five rows ahead is scrolled into view. Example: over item 10 of 30
                    // items that is item 15; within five items of the end, the last item is used.
                    if ((cursorDown < 70) && (cursorDown > 30))
                    {
                        if (IndexUnderDragCursor > -1)
                        {
                            if (IndexUnderDragCursor < _listBox.Items.Count - 5)
                            {
                                _listBox.ScrollIntoView(_listBox.Items[IndexUnderDragCursor + 5]);
                            }
                            else
                            {
                                _listBox.ScrollIntoView(_listBox.Items[_listBox.Items.Count - 1]);
                            }

                            if (_dragAdorner != null)
                                _dragAdorner.SetOffsets(
                                    currentPosition.X - widthLbi / 2,
                                    currentPosition.Y - heightLbi / 2);

                            // The pause runs inside the dispatched delegate, so it holds the UI
                            // thread and sets the scroll pace: 200 ms per step in the outer band,
                            // 100 ms in the inner one. Return ends only this pass, not the loop.
                            Thread.Sleep(200);
                            return;
                        }
                    }
                    else
                    {
                        // Within 30 pixels of the bottom edge the same five-row step is taken with
                        // a shorter pause, so scrolling speeds up nearer the edge.
                        if ((cursorDown < 30) && (cursorDown > 0))
                        {
                            if (IndexUnderDragCursor > -1)
                            {
                                if (IndexUnderDragCursor < _listBox.Items.Count - 5)
                                {
                                    _listBox.ScrollIntoView(
                                        _listBox.Items[IndexUnderDragCursor + 5]);
                                }
                                else
                                {
                                    _listBox.ScrollIntoView(
                                        _listBox.Items[_listBox.Items.Count - 1]);
                                }

                                if (_dragAdorner != null)
                                    _dragAdorner.SetOffsets(
                                        currentPosition.X - widthLbi / 2,
                                        currentPosition.Y - heightLbi / 2);

                                Thread.Sleep(100);
                                return;
                            }
                        }
                        else
                        {
                            // Top bands mirror the bottom ones, scrolling five rows back and
                            // falling back to the first item; index 0 is excluded because nothing
                            // lies above it.
                            if ((cursorTop < 70) && (cursorTop > 30))
                            {
                                if (IndexUnderDragCursor > 0)
                                {
                                    if (IndexUnderDragCursor <= _listBox.Items.Count &&
                                        IndexUnderDragCursor >= 5)
                                    {
                                        _listBox.ScrollIntoView(
                                            _listBox.Items[IndexUnderDragCursor - 5]);
                                    }
                                    else
                                    {
                                        _listBox.ScrollIntoView(_listBox.Items[0]);
                                    }

                                    if (_dragAdorner != null)
                                        _dragAdorner.SetOffsets(
                                            currentPosition.X - widthLbi / 2,
                                            currentPosition.Y - heightLbi / 2);

                                    Thread.Sleep(200);
                                    return;
                                }
                            }
                            else
                            {
                                if ((cursorTop < 30) && (cursorTop > 0))
                                {
                                    if (IndexUnderDragCursor > 0)
                                    {
                                        if (IndexUnderDragCursor <= _listBox.Items.Count &&
                                            IndexUnderDragCursor >= 5)
                                        {
                                            _listBox.ScrollIntoView(
                                                _listBox.Items[IndexUnderDragCursor - 5]);
                                        }
                                        else
                                        {
                                            _listBox.ScrollIntoView(_listBox.Items[0]);
                                        }

                                        if (_dragAdorner != null)
                                            _dragAdorner.SetOffsets(
                                                currentPosition.X - widthLbi / 2,
                                                currentPosition.Y - heightLbi / 2);

                                        Thread.Sleep(100);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                ));
            }
        }

        /// <summary>
        /// Gets the index of the listboxitem underneath the drag cursor.
        /// </summary>
        private int IndexUnderDragCursor
        {
            get
            {
                int index = -1;
                for (int i = 0; i < _listBox.Items.Count; ++i)
                {
                    var item = GetListBoxItem(i);
                    if (IsMouseOver(item))
                    {
                        index = i;
                        break;
                    }
                }

                return index;
            }
        }

        /// <summary>
        /// Get the ListBoxItem at the specified index.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        /// <returns>The ListBoxItem, or null if the containers are not generated.</returns>
        private ListBoxItem GetListBoxItem(int index)
        {
            if (_listBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return _listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        /// <summary>
        /// Get the ListBoxItem that contains the specified data item.
        /// </summary>
        /// <param name="dataItem">The data item whose container is retrieved.</param>
        /// <returns>The ListBoxItem that contains the data item.</returns>
        private ListBoxItem GetListBoxItem(TItemType dataItem)
        {
            if (_listBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return _listBox.ItemContainerGenerator.ContainerFromItem(dataItem) as ListBoxItem;
        }

        /// <summary>
        /// Public fields written on the UI thread by the worker loops, reset and set again on every
        /// pass, and read by ListBoxDrop to choose between inserting after the target and at slot
        /// 0.
        /// </summary>
        public bool IsDragToNext;
        public bool IsDragToFirst;

        /// <summary>
        /// Created for each in-list drag and aborted as soon as DoDragDrop returns.
        /// </summary>
        private System.Threading.Thread _scrollWatchThread;
        /// <summary>
        /// Activated after clicks when the list box lacks keyboard focus; the null-conditional
        /// calls allow it to be null.
        /// </summary>
        Window ParentWindow;

        ////external drag drop
        private bool IsExternalDragDropFile;

        /// <summary>
        /// The marker thread for external file drags, started in ListBoxDragEnter and aborted in
        /// ListBoxDrop or ListBoxPreviewMouseMove.
        /// </summary>
        Thread th_externalDrop;

        /// <summary>
        /// Layer holding the marker during an external drag; null when adorners are off, which
        /// FinishDragOperation(layer) accepts.
        /// </summary>
        private AdornerLayer adornerLayerLineExternal;

        private ObservableCollection<ListBoxItem> ItemsToDelete;

        /// <summary>
        /// Set when a left press defers its selection change to button-up, and reset at the start
        /// of every left press.
        /// </summary>
        private bool _delayClickAction;
    }
}
