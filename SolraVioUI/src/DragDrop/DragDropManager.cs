/*
 * Reorders items inside a WPF ListBox by drag and drop. Mouse-down and mouse-up handlers keep a
 * list of selected indexes. A mouse move past a small threshold starts DoDragDrop with the
 * selected data items as a List<TItemType>. While the drag runs, a background thread repeatedly
 * marshals work onto the UI thread to place an insertion-line adorner, move the optional
 * item-image adorner and auto-scroll near the list's edges. On Drop, the handler works out the
 * target index from the cursor and the line position and writes that index back into the drag data
 * rather than moving the items itself. Handlers are attached only through the ListBox property
 * setter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Threading;
using System.Windows.Media.Imaging;
using SolraVio.UI.DragDrop.DragDropTwoListsManager;

namespace SolraVio.UI.DragDrop
{
    /// <summary>
    /// Manages the complete drag drop operation.
    /// </summary>
    /// <typeparam name="TItemType">The data item type.</typeparam>
    public class DragDropManager<TItemType>
        where TItemType : class
    {
        #region Data

        /// <summary>
        /// Set to true by a left or right press that lands on an item, and to false by a press on
        /// blank space, a scroll bar or an active editor. InitializeDragOperation clears it, so one
        /// press starts at most one drag.
        /// </summary>
        private bool _canDrag;                                  // Indicates if drag operation is allowed

        /// <summary>
        /// Exists only while a single item is being dragged with adorners enabled; stays null for
        /// multi-item drags. FinishDragOperation removes it and sets it back to null.
        /// </summary>
        private DragAdorner _dragAdorner;                       // Visual element that shadows the dragged data item

        /// <summary>
        /// Created for every drag while ShowDragAdornerResolved is true. Besides being drawn, its
        /// top offset is read by ListBoxDrop to adjust the target index.
        /// </summary>
        private DragAdorner _dragAdornerLine;                       // Line that marks the drop position

        private double _adornerOpacity;                         // Opacity of DragAdorner

        /// <summary>
        /// Positions in ListBox.Items. The mouse handlers edit this list, and every mouse move
        /// rebuilds it from SelectedItems and sorts it, so entry 0 is the topmost selected item
        /// while a drag runs.
        /// </summary>
        private List<int> _selectedIndex;      // Indexes of the data items that will be dragged

        /// <summary>
        /// Only ever cleared in this class; nothing reads it.
        /// </summary>
        private ObservableCollection<TItemType> _selectedItems;      // Data item that will be draggeed

        /// <summary>
        /// Backing field for ItemUnderDragCursor; change it only through that setter, so the
        /// drag-state flag on the containers stays in step.
        /// </summary>
        private TItemType _itemUnderCursor;                 // Data item under mouse cursor

        private ListBox _listBox;

        /// <summary>
        /// Position of mouse when left mouse button is pressed down
        /// </summary>
        private Point _mouseDownPosition;

        /// <summary>
        /// Combined with a positive opacity in ShowDragAdornerResolved to decide whether any
        /// adorner is created.
        /// </summary>
        private bool _showAdorner;

        /// <summary>
        /// Runs ListBoxScroll for the length of one DoDragDrop call; a new thread is created for
        /// each drag.
        /// </summary>
        private Thread _scrollWatchThread ;

        /// <summary>
        /// Delegate definition for reporting a move from one index to another.
        /// </summary>
        public delegate void DragDropEventHandler(int oldIndex, int newIndex);
        public DragDropEventHandler DragDropeEvent;

        /// <summary>
        /// Set when a press lands on an item that should not lose its selection yet: a Ctrl press
        /// on an already-selected item, or a plain press inside a multi-selection.
        /// ListBoxMouseLeftButtonUp then applies the selection change if no drag took place. This
        /// lets the user press on a group and drag all of it.
        /// </summary>
        private bool _delayClickAction;

        /// <summary>
        /// DragDropManager constructor.
        /// </summary>
        public DragDropManager()
        {
            // Defaults shared by all constructors: no drag allowed yet, opacity 0.7 and adorners
            // shown.
            _canDrag = false;

            _adornerOpacity = 0.7;

            _selectedIndex = new List<int>();
            _selectedItems = new ObservableCollection<TItemType>();

            _showAdorner = true;
        }

        /// <summary>
        /// DragDropManager constructor.
        /// </summary>
        /// <param name="listBox">The ListBox managed by the DragDropManager.</param>
        public DragDropManager(ListBox listBox)
            : this()
        {
            // Assigns the field and not the ListBox property, so this constructor attaches no
            // event handlers and leaves AllowDrop untouched.
            _listBox = listBox;
        }

        /// <summary>
        /// DragDropManager constructor.
        /// </summary>
        /// <param name="listBox">The ListBox managed by the DragDropManager.</param>
        /// <param name="opacity">Opacity value for dragged data item.</param>
        public DragDropManager(ListBox listBox, double opacity)
            : this(listBox)
        {
            // Stored without the range check that the AdornerOpacity setter applies;
            // ShowDragAdornerResolved treats 0 or less as no adorner.
            _adornerOpacity = opacity;
        }

        /// <summary>
        /// DragDropManager constructor.
        /// </summary>
        /// <param name="listBox">The ListBox managed by the DragDropManager.</param>
        /// <param name="showAdorner">Indicates whether to draw adorner or not</param>
        public DragDropManager(ListBox listBox, bool showAdorner)
            : this(listBox)
        {
            _showAdorner = showAdorner;
        }

        #endregion

        /// <summary>
        /// Gets/sets Opacity of DragAdorner.
        /// </summary>
        public double AdornerOpacity
        {
            get { return _adornerOpacity; }
            set
            {
                // Opacity is copied into the adorners when they are created, so a change during a
                // drag would not reach them.
                if (IsDragInProgress)
                {
                    throw new InvalidOperationException("Cannot set opacity while dragging");
                }

                // 0 is accepted and switches adorners off through ShowDragAdornerResolved.
                // Example: 1.5 throws, and 0.0 hides both adorners on the next drag.
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("AdornerOpacity", value, "Value must be between 0 and 1");
                }

                _adornerOpacity = value;
            }
        }

        /// <summary>
        /// Gets whether any drag operation managed by this DragDropManager
        /// is currently in progress.
        /// </summary>
        public bool IsDragInProgress { get; private set; }

        /// <summary>
        /// Gets/sets the ListBox that is managed by DragDropManager.
        /// </summary>
        public ListBox ListBox
        {
            get { return _listBox; }
            set
            {
                // Swapping the list mid-drag would leave handlers and adorners on the old list
                // while DoDragDrop still runs on it.
                if (IsDragInProgress)
                {
                    throw new InvalidOperationException("Cannot set ListBox while dragging");
                }

                // remove all registrations on current listbox
                if (_listBox != null)
                {
                    // Removing first means assigning the same ListBox twice still leaves exactly
                    // one subscription per event, because -= followed by += nets to one handler.
                    _listBox.PreviewMouseLeftButtonDown -= ListBoxPreviewMouseLeftButtonDown;
                    _listBox.MouseLeftButtonUp -= ListBoxMouseLeftButtonUp;
                    _listBox.PreviewMouseRightButtonDown -= ListBoxPreviewMouseRightButtonDown;
                    _listBox.PreviewMouseMove -= ListBoxPreviewMouseMove;
                    _listBox.DragOver -= ListBoxDragOver;
                    _listBox.DragLeave -= ListBoxDragLeave;
                    _listBox.DragEnter -= ListBoxDragEnter;
                    _listBox.Drop -= ListBoxDrop;
                }

                _listBox = value;

                if (_listBox != null)
                {
                    // add required registrations on new listbox
                    if (!_listBox.AllowDrop)
                    {
                        // WPF raises DragEnter, DragOver, DragLeave and Drop on an element only
                        // when AllowDrop is true.
                        _listBox.AllowDrop = true;
                    }

                    // The order of subscription does not matter; each handler reads the shared
                    // selection and drag fields when it fires.
                    _listBox.PreviewMouseLeftButtonDown += ListBoxPreviewMouseLeftButtonDown;
                    _listBox.MouseLeftButtonUp += ListBoxMouseLeftButtonUp;
                    _listBox.PreviewMouseRightButtonDown += ListBoxPreviewMouseRightButtonDown;
                    _listBox.PreviewMouseMove += ListBoxPreviewMouseMove;
                    _listBox.DragOver += ListBoxDragOver;
                    _listBox.DragLeave += ListBoxDragLeave;
                    _listBox.DragEnter += ListBoxDragEnter;
                    _listBox.Drop += ListBoxDrop;
                }
            }
        }

        /// <summary>
        /// Event that allows client to implement drop event, typically to update item source.
        /// </summary>
        public event EventHandler<ProcessDropEventArgs<TItemType>> ProcessDrop;

         /// <summary>
        /// Gets/sets whether to show adorner or not
        /// </summary>
        public bool ShowAdorner
        {
            get { return _showAdorner; }
            set
            {
                if (IsDragInProgress)
                {
                    throw new InvalidOperationException("Cannot set adorner while dragging");
                }

                _showAdorner = value;
            }
        }

        #region Drag drop event handlers

        private void ListBoxDrop(object sender, DragEventArgs e)
        {
            // A drop released over the list's scroll bar is ignored entirely, and the index is not
            // written back.
            if (IsMouseoverScrollBar) { _canDrag = false; return; }
            // clear highlighted item
            if (ItemUnderDragCursor != null)
            {
                // Clearing through the setter removes the drag-state highlight from the target
                // container.
                ItemUnderDragCursor = null;
            }

            // The effect reported back stays None, so the DoDragDrop call in PerformDragOperation
            // returns None for drops handled here.
            e.Effects = DragDropEffects.None;

            // get the data item to be dropped
            List<TItemType> itemToDrop = null;
            
            
            // use this until find other way of ensure that GetData is acting upon the most recently dragged object
            if (!e.Data.GetDataPresent(typeof(List<TItemType>)))
            {
                // When the List<TItemType> format is missing, every available format is tried in
                // turn and the first one whose data casts to List<TItemType> is used. Any
                // exception while reading leaves the drop item null, and the drop is skipped.
                string[] formats = e.Data.GetFormats();
                try
                {
                    for (int i = 0; i < formats.Length; i++)
                    {
                        itemToDrop = e.Data.GetData(formats[i]) as List<TItemType>;
                        if (itemToDrop != null) { break; }
                    }
                }
                catch (Exception) {itemToDrop = null; }
            }
            else
            { 
                itemToDrop = e.Data.GetData(typeof(List<TItemType>)) as List<TItemType>;
                
            }
            // Empty or foreign payloads end the drop with no index written.
            if (itemToDrop == null || itemToDrop.Count == 0)
            {
                return;
            }  // The data we want to drop is no longer here
            // Only items that belong to this ListBox are reordered. A payload whose first item is
            // not in Items, such as one dragged from another list, is ignored.
            if (!_listBox.Items.Contains(itemToDrop[0])) { return;}
            // ItemsSource is only used here to find the old index, but it must be an
            // ObservableCollection<TItemType>; any other source throws.
            ObservableCollection<TItemType> collection = _listBox.ItemsSource as ObservableCollection<TItemType>;
            // verify that the listbox item source collection is observable collection
            if (collection == null)
            {
                throw new Exception("Listbox managed by DragDropManager must have its ItemSource property set to an ObservableCollection");
            }

            // The old index comes from the first dragged item only. Because the payload follows
            // the sorted _selectedIndex order, that is the topmost selected item.
            int oldIndex = collection.IndexOf(itemToDrop[0]);   // determine the index of dragged item
            // Recomputed by scanning the containers; it is -1 when the cursor is over no item.
            int newIndex = IndexUnderDragCursor ;                     // determine index where to drop

            // IsDragToNext is set by the scroll loop when the cursor is in the lower half of the
            // item, so the drop goes after it. Example: cursor in the lower half of item 3 gives
            // newIndex 4. The increment is skipped when the target is item 0 and the dragged item
            // starts at index 0 or at the last index.
            if (IsDragToNext && newIndex <= (_listBox.Items.Count - 1))
            {
                if (newIndex != 0 || (oldIndex != 0 && oldIndex != (_listBox.Items.Count - 1) && oldIndex != (_listBox.Items.Count - 1)) )
                {
                    newIndex += 1;
                }
            }
            Point mousePos = MouseUtilities.GetMousePosition(_listBox);

            // When the cursor lies within 24.5 units above or below the insertion line's top
            // offset and the move is downward, the index is decreased by one. Example: old index 1
            // and a computed newIndex 4 near the line give 3.
            if (_dragAdornerLine != null && _dragAdornerLine.OffsetTop - 24.5 < mousePos.Y && mousePos.Y <  _dragAdornerLine.OffsetTop + 24.5)
            {
                if (newIndex > oldIndex)
                {
                    newIndex--;
                }
            }
            // A miss (-1) or an index past the end becomes the last index. Example: releasing
            // below the last of 5 items gives -1, then 4.
            if( newIndex < 0 || newIndex > _listBox.Items.Count - 1)
            {
                newIndex = _listBox.Items.Count - 1;
            }

            // The result goes back as an Int32 in the same data object, next to the dragged list.
            e.Data.SetData(newIndex);
        }

        private void ListBoxDragEnter(object sender, DragEventArgs e)
        {
            // Brings back the item adorner that DragLeave or the scroll loop hid, moving it to the
            // cursor before it shows, so it does not flash at a stale spot.
            if (_dragAdorner != null && _dragAdorner.Visibility != Visibility.Visible)
            {
                UpdateDragAdornerLocation();
                _dragAdorner.Visibility = Visibility.Visible;
            }
        }

        private void ListBoxDragLeave(object sender, DragEventArgs e)
        {
            // DragLeave also fires when the cursor crosses between child elements, so highlight
            // and adorners are cleared only when the cursor is really outside the list's bounds.
            if (!IsMouseOver(_listBox))
            {
                if (ItemUnderDragCursor != null)
                {
                    ItemUnderDragCursor = null;
                }

                if (_dragAdorner != null)
                {
                    _dragAdorner.Visibility = Visibility.Collapsed;
                }
                if (_dragAdornerLine != null)
                {
                    _dragAdornerLine.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Handler for PreviewDragOver event of the ListBox.
        /// Used to set the effect of the drag and determine data item under the drop cursor.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args.</param>
        private void ListBoxDragOver(object sender, DragEventArgs e)
        {
            // Effects is set to None on every DragOver; the handler's other job is tracking the
            // target item.
            e.Effects = DragDropEffects.None;

            // update item under cursor
            int index = IndexUnderDragCursor;
            // An index of -1 clears the highlight; otherwise the setter moves the drag-state flag
            // to the new target's container.
            ItemUnderDragCursor =  index >= 0 ? ListBox.Items[index] as TItemType : null ;
        }

        /// <summary>
        /// Handler for MouseMove event of the ListBox.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args.</param>
        private void ListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // With nothing selected there is nothing to drag, and the index list is left as it
            // was.
            if (_listBox.SelectedItems == null || _listBox.SelectedItems.Count == 0) return;

            // determine indexees of items to drag
            _selectedIndex.Clear();
            // Rebuilt from the ListBox's own selection on every move, so that selection wins over
            // indexes recorded at mouse-down. IndexOf returns the first match, so duplicate items
            // map to the same index.
            foreach(TItemType item in _listBox.SelectedItems)
            {
                _selectedIndex.Add( _listBox.Items.IndexOf(item) );
            }
            // Sorting makes the drag payload follow list order rather than click order, and makes
            // entry 0 the topmost item used for adorner placement.
            _selectedIndex.Sort();

            if (CanStartDragOperation)
            {
                ObservableCollection<ListBoxItem> itemToDrag = new ObservableCollection<ListBoxItem>();
                // Containers are looked up by index; a selected item with no generated container
                // is left out, and the drag starts only if at least one container is found.
                for(int i=0; i<_selectedIndex.Count; i++)
                {
                    // An item scrolled out of a virtualized list has no container to mark.
                    ListBoxItem lbi = GetListBoxItem(_selectedIndex[i]);
                    if (lbi != null) itemToDrag.Add(lbi);
                }
                 
                if (itemToDrag == null || itemToDrag.Count == 0) return;

                AdornerLayer adornerLayer = null;
                // The item-image adorner is built only for a single selected item; a multi-item
                // drag shows only the insertion line.
                if (_selectedIndex.Count == 1)
                {
                    // get layer to be used for drag adorner
                    adornerLayer = (ShowDragAdornerResolved) ? InitializeAdornerLayer(itemToDrag) : null;
                }

                // The line adorner is sized from the top selected item, so it needs _selectedIndex
                // filled, which happened above.
                AdornerLayer adornerLayerLine = ShowDragAdornerResolved ? InitializeAdornerLayer() : null;
                // perform drag drop operation once all the setup is done
                InitializeDragOperation(itemToDrag);
                // ListBoxScroll touches the UI only through Dispatcher.Invoke, so this thread does
                // no UI work of its own.
                _scrollWatchThread = new Thread(ListBoxScroll);
                try
                {
                    // Positions the adorners before DoDragDrop takes over; PerformDragOperation
                    // does not return until the drop or cancel.
                    UpdateDragAdornerLocation();
                    _scrollWatchThread.Start();
                    PerformDragOperation();
                }
                finally
                {
                    // The scroll loop has no exit of its own, so it is aborted once DoDragDrop
                    // returns or throws.
                    _scrollWatchThread.Abort();

                    // Both adorners are removed and the drag state is cleared after every drag,
                    // whether dropped, cancelled or failed.
                    if (adornerLayer!= null) FinishDragOperation(itemToDrag, adornerLayer);
                    else FinishDragOperation(itemToDrag, null);

                    // The line adorner is removed separately from the item adorner because the two
                    // are created and passed on independently.
                    FinishDragOperation(adornerLayerLine);
                }
            }
        }


        private void ListBoxPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press on an item keeps the current selection and allows a drag; a right
            // press on blank space clears everything, as a blank left press does.
            int index = IndexUnderDragCursor;
            _canDrag =  index > -1;

            if(!_canDrag)
            {
                // Resets the press point to a fixed spot away from the list, together with
                // clearing the selection and focusing the list.
                _mouseDownPosition = new Point(-100000, 100000);
                _selectedIndex.Clear();
                _selectedItems.Clear();
                _listBox.SelectedItem = null;
                _listBox.Focus();
            }
        }

        private void ListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs only after a press that ListBoxPreviewMouseLeftButtonDown deferred and that did
            // not turn into a drag. Example: three items selected and a plain click on the second
            // one without moving leaves only the second one selected.
            if (_delayClickAction)
            {
                // IndexUnderDragCursor is re-scanned on each access here, so the item under the
                // pointer at release decides the result.
                if (Keyboard.Modifiers == ModifierKeys.Control && IndexUnderDragCursor > -1)
                {
                    // List<int>.Remove removes the first matching value, not the item at that
                    // position, so the clicked index is dropped from the list.
                    if (_selectedIndex.Contains(IndexUnderDragCursor)) _selectedIndex.Remove(IndexUnderDragCursor);
                    if (_listBox.SelectedItems.Contains(_listBox.Items[IndexUnderDragCursor])) _listBox.SelectedItems.Remove(_listBox.Items[IndexUnderDragCursor]);
                }
                // With no modifier, the selection collapses to the clicked item in both the index
                // list and the ListBox.
                if (Keyboard.Modifiers == ModifierKeys.None && IndexUnderDragCursor > -1 && IndexUnderDragCursor < _listBox.Items.Count)
                {
                    _selectedIndex.Clear();
                    _selectedIndex.Add(IndexUnderDragCursor);
                    _listBox.SelectedItems.Clear();
                    _listBox.SelectedItems.Add(_listBox.Items[IndexUnderDragCursor]);
                  
                }
            }
        }
        private void ListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the scroll bar, an enabled text box or combo box, or while a combo box
            // drop-down is open, never start a drag and are left to those controls.
            if (IsMouseoverScrollBar) { _canDrag = false; return; }
            if (IntoTextBoxDrop) { _canDrag = false; return; }

            int index = IndexUnderDragCursor;
            _canDrag = index > -1;

            if(_canDrag)
            {
                // update the mouse position on MouseLeftButtonDown
                _mouseDownPosition = MouseUtilities.GetMousePosition(_listBox);

                // Ctrl or Shift adds the clicked index. A Ctrl press on an already-selected item
                // is deferred so that releasing without a drag can deselect it.
                if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    if (!_selectedIndex.Contains(index)) _selectedIndex.Add(index);
                    else if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        _delayClickAction = true;
                        // Marking the press handled stops the ListBox from changing its selection
                        // now, keeping the group intact for a drag.
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    // A plain press on a member of a multi-selection is deferred in the same way;
                    // a plain press anywhere else selects just that index.
                    if (_selectedIndex.Contains(index) && _selectedIndex.Count > 1)
                    {
                        _delayClickAction = true;
                        e.Handled = true;
                        return;
                    }
                    _selectedIndex.Clear();
                    _selectedIndex.Add(index) ;
                }

            }
            else
            {
                _mouseDownPosition = new Point(-100000, 100000);
                _selectedIndex.Clear();
                _selectedItems.Clear();
                _listBox.SelectedItem = null;
                _listBox.Focus();
            } 
            // Any press that is not deferred clears the flag, so a later mouse-up does nothing.
            _delayClickAction = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The VisualBrush draws the first container's live visual, sized to its RenderSize. The
        /// press point is reset to the current mouse position, so the adorner offsets start from
        /// zero at the moment the drag begins.
        /// </summary>
        private AdornerLayer InitializeAdornerLayer(ObservableCollection<ListBoxItem> itemToDrag)
        {
            // map item bounds to VisualBrush
                VisualBrush brush = new VisualBrush(itemToDrag[0]);


               _dragAdorner = new DragAdorner(_listBox, itemToDrag[0].RenderSize, brush);
                _dragAdorner.Opacity = AdornerOpacity;
 
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_listBox ); 
                layer.Add(_dragAdorner);

            
            // set mouse down point
            _mouseDownPosition = MouseUtilities.GetMousePosition(_listBox);
            

            return layer;
        }

        private AdornerLayer InitializeAdornerLayer()
        {
            // The bitmap resource goes through an in-memory PNG so that WPF can load it as a
            // BitmapImage.
            System.Drawing.Bitmap lineResource = Common.Properties.Resources.line_1;
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(lineResource);
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            lineResource.Dispose();
            bitmap.Dispose();
             
            BitmapImage bmi= new BitmapImage();
            bmi.BeginInit();
            // The BitmapImage gets its own copy of the bytes, so the first stream can be disposed
            // right after.
            bmi.StreamSource = new MemoryStream(ms.ToArray());
            ms.Dispose();
            bmi.EndInit();
            
            // Line width follows the top selected item's bounds; if that container is missing, the
            // bounds are an empty Rect and the width is 0.
            ListBoxItem itemToDrag = GetListBoxItem(_selectedIndex[0]);
            Rect itemBounds = GetListBoxItemBounds(itemToDrag);

            ImageBrush brush = new ImageBrush(bmi);
            // Height comes from the image, so the line is as thick as the bitmap.
            _dragAdornerLine= new DragAdorner(_listBox, new Size(itemBounds.Width, bmi.Height), brush);
            _dragAdornerLine.Opacity = AdornerOpacity;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_listBox);
            layer.Add(_dragAdornerLine);

            return layer;
        }

        private void InitializeDragOperation(ObservableCollection<ListBoxItem> itemToDrag)
        {
            // Turning _canDrag off here keeps further mouse moves during the drag from starting a
            // second one.
            IsDragInProgress = true;
            _canDrag = false;

            // The attached drag state marks every dragged container; FinishDragOperation clears
            // it.
            ListBoxItemDragState.SetIsBeingDragged(itemToDrag, true);
        }

        private void PerformDragOperation()
        {
            // The payload follows the sorted index order; the as cast yields null entries for
            // items that are not TItemType.
            List<TItemType> dragObjs = new List<TItemType>();
            for (int i = 0; i < _selectedIndex.Count; i++)
            {
                TItemType item = _listBox.Items[_selectedIndex[i]] as TItemType;
                dragObjs.Add(item);
            }
            DragDropEffects allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
            // DoDragDrop blocks until the drop or cancel; the payload type List<TItemType> is the
            // format ListBoxDrop looks for first.
            if (System.Windows.DragDrop.DoDragDrop(_listBox, dragObjs, allowedEffects) != DragDropEffects.None)
            {
                // items were moved/copied - clear the selection
                _listBox.SelectedItem = null;
            }
        }

        /// <summary>
        /// Indicates whether to show DragAdorner or not
        /// </summary>
        private bool ShowDragAdornerResolved
        {
            // An opacity of 0 counts as hidden even while ShowAdorner is true.
            get { return ((ShowAdorner == true) && (AdornerOpacity > 0)); }
        }

        /// <summary>
        /// Updates the location of the DragAdorner based on current mouse position.
        /// </summary>
        private void UpdateDragAdornerLocation()
        {
            // update location of the adorner
            if (_dragAdorner != null)
            {
                // Horizontal offset follows the cursor's movement since the press. Vertical offset
                // is the item's top inside the list plus the vertical movement. Example: item top
                // 40, press at y 50, cursor now at y 80 gives a top offset of 70.
                Point currentPosition = MouseUtilities.GetMousePosition(ListBox);
                double leftOffset = currentPosition.X - _mouseDownPosition.X;
                
                ListBoxItem itemToDrag = GetListBoxItem(_selectedIndex[0]);
                Point initPosition = itemToDrag.TranslatePoint(new Point(0.0, 0.0), ListBox);
                double topOffset = initPosition.Y + currentPosition.Y  - _mouseDownPosition.Y;

                _dragAdorner.SetOffsets(leftOffset, topOffset);
            }
            if (_dragAdornerLine != null)
            {
                Point currentPosition = MouseUtilities.GetMousePosition(ListBox);
                double leftOffset = currentPosition.X - _mouseDownPosition.X;

                ListBoxItem itemToDrag = GetListBoxItem(_selectedIndex[0]) ;
                // The top selected item has no container once it is scrolled out of a virtualized
                // list; the line then starts at the cursor.
                Point initPosition = itemToDrag != null ? itemToDrag.TranslatePoint(new Point(0.0, 0.0), ListBox) : _mouseDownPosition;
                // Same sum as for the item adorner, so both adorners start aligned with the top
                // selected item.
                double topOffset = initPosition.Y + currentPosition.Y -   _mouseDownPosition.Y;

                _dragAdornerLine.SetOffsets(leftOffset, topOffset);
            }
        }

        /// <summary>
        /// Hit-tests at the mouse position and walks up the visual tree, or the logical tree for
        /// non-visual nodes, looking for a ScrollBar. A null hit returns false.
        /// </summary>
        bool IsMouseoverScrollBar
        {
            get
            {
                Point ptMouse = MouseUtilities.GetMousePosition(_listBox);
                System.Windows.Media.HitTestResult hitTestResult = VisualTreeHelper.HitTest(_listBox, ptMouse);
                if (hitTestResult == null) return false;
                DependencyObject target = hitTestResult.VisualHit;
                while (target != null)
                {
                    if (target is ScrollBar)
                    {
                        return true;
                    }

                    if (target is Visual || target is Visual3D)
                    {
                        target = VisualTreeHelper.GetParent(target);
                    }
                    else
                    {
                        target = LogicalTreeHelper.GetParent(target);
                    }
                }

                return false;               
            }
        }


        
        private bool  IsMouseOver(Visual target)
        {
            // A null target, such as a container that was never generated, counts as not under the
            // mouse.
            if (target == null) { return false; }

            Rect bounds = new Rect();

            // List items use GetListBoxItemBounds for its fallback on infinite bounds; other
            // visuals use their descendant bounds.
            if (target is ListBoxItem)
            {
                ListBoxItem item = target as ListBoxItem;
                bounds = GetListBoxItemBounds(item);
            }
            else
            { // Get the bounds of the visual
                bounds = VisualTreeHelper.GetDescendantBounds(target);
            }

            // The mouse is taken in the target's own coordinates, matching the local bounds it is
            // tested against.
            Point mousePos = MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        private bool IsMouseOver(List<int> selectIndex)
        {
            // True as soon as any selected container contains the mouse; missing containers are
            // skipped through the null check above.
            for (int i = 0; i < selectIndex.Count; i++)
            {
                if (IsMouseOver(GetListBoxItem(selectIndex[i])))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Indicates whether there is an ongoing drag operation that can be started.
        /// </summary>
        private bool CanStartDragOperation
        {
            get
            {
                // All six checks must pass. The cheap button and flag tests come first, and the
                // last one, IntoTextBoxDrop, may change the ListBox selection as a side effect.
                if (Mouse.LeftButton != MouseButtonState.Pressed)  return false;
                if (!_canDrag) return false;
                if (_selectedIndex == null || _selectedIndex.Count == 0) return false;
                if (!IsMouseOver(_selectedIndex)) return false;
                if (!HasCursorLeftDragThreshold) return false;
                if (IntoTextBoxDrop) return false;
 
                return true;
            }
        }

        bool IntoTextBoxDrop
        {
            get
            {
                // An open combo box drop-down blocks dragging wherever the mouse is.
                if (Keyboard.FocusedElement is ComboBox)
                {
                    ComboBox cb = (ComboBox)Keyboard.FocusedElement;
                    if (cb.IsDropDownOpen) return true;
                    else return false;
                }

                // Otherwise the element under the mouse and its ancestors are checked, and the
                // first TextBox or ComboBox found decides. Enabled means an editor is hit;
                // disabled ends the search with false.
                Point ptMouse = MouseUtilities.GetMousePosition(_listBox);
                System.Windows.Media.HitTestResult hitTestResult = VisualTreeHelper.HitTest(_listBox, ptMouse);
                if (hitTestResult == null) return false;
                DependencyObject target = hitTestResult.VisualHit;

                while (target != null)
                {
                    if (target is TextBox)
                    {
                        TextBox tb = (TextBox)target;
                        if (tb.IsEnabled)
                        {
                            // Hitting an enabled text box inside a row also selects that row in
                            // the ListBox.
                            if (IndexUnderDragCursor != -1) _listBox.SelectedItem = _listBox.Items[IndexUnderDragCursor];
                            return true;
                        }
                        else return false;
                    }
                    if (target is ComboBox)
                    {
                        ComboBox cb = (ComboBox)target;
                        if (cb.IsEnabled) return true;
                        else return false;
                    }

                    // Visual and 3D nodes walk the visual tree; content elements such as text runs
                    // have no visual parent, so the logical tree is used for them.
                    if (target is Visual || target is Visual3D)
                    {
                        target = VisualTreeHelper.GetParent(target);
                    }
                    else
                    {
                        target = LogicalTreeHelper.GetParent(target);
                    }
                }

                return false;               
            }
        }
        private void FinishDragOperation(ObservableCollection<ListBoxItem> draggedItem, AdornerLayer layer)
        {
            // Clears the drag state on the dragged containers and the in-progress flag, so the
            // property setters work again.
            ListBoxItemDragState.SetIsBeingDragged(draggedItem, false);
            IsDragInProgress = false;

            if (ItemUnderDragCursor != null)
            {
                // Clearing through the setter also removes the highlight from the last target
                // container.
                ItemUnderDragCursor = null;
            }
            
            // A null layer, passed when no item adorner was made, leaves _dragAdorner alone.
            if(layer != null && _dragAdorner != null)
            {
                layer.Remove(_dragAdorner);
                _dragAdorner = null;
            }
        }
        private void FinishDragOperation(AdornerLayer layer)
        {
            if (layer != null && _dragAdornerLine != null)
            {
                // Removing the line and nulling the field also stops ListBoxDrop and the scroll
                // loop from using it.
                layer.Remove(_dragAdornerLine);
                _dragAdornerLine = null;
            }
        }
        /// <summary>
        /// Gets/sets the data item under the drag cursor.
        /// </summary>
        private TItemType ItemUnderDragCursor
        {
            get { return _itemUnderCursor; }
            set
            {
                // Setting the same item again does nothing. Otherwise the old container is
                // unmarked and the new one is marked, and containers that are not generated are
                // skipped.
                if (_itemUnderCursor != value)
                {
                    if(_itemUnderCursor != null)
                    {
                        ListBoxItem lbi = GetListBoxItem(_itemUnderCursor);
                        if (lbi != null) { ListBoxItemDragState.SetIsBeingDragged(new ObservableCollection<ListBoxItem>() { lbi }, false); }
                    }
                     
                    _itemUnderCursor = value;

                    if (_itemUnderCursor != null)
                    {
                        ListBoxItem lbi = GetListBoxItem(_itemUnderCursor);
                        if(lbi != null)
                        { ListBoxItemDragState.SetIsBeingDragged(new ObservableCollection<ListBoxItem>(){lbi}, true);}
                        

                    }
                }
            }
        }

        private bool HasCursorLeftDragThreshold
        {
            get
            {
                // Without a selection no threshold can be measured, so no drag may start.
                if (_selectedIndex == null || _selectedIndex.Count == 0) return false;

                // The threshold is measured against the last, that is the bottom-most, selected
                // container.
                ListBoxItem lbi = GetListBoxItem(_selectedIndex[_selectedIndex.Count -1]);
                Rect bounds = GetListBoxItemBounds(lbi);

                // The press point is converted into that item's coordinates to find how far it
                // lies from the item's top and bottom edges.
                Point ptInItem = _listBox.TranslatePoint(_mouseDownPosition, lbi);

                double topOffset = Math.Abs(ptInItem.Y);

                double btmOffset = Math.Abs(bounds.Height - ptInItem.Y);

                double vOffset = Math.Min(topOffset, btmOffset);
                double width = SystemParameters.MinimumHorizontalDragDistance * 2;
                // The box is twice the system drag distance wide, and twice the smaller of the
                // system vertical distance and the edge distance high. Example: a press 3 units
                // below the top of a 20-unit item with a system distance of 4 gives a height of 6,
                // so a 4-unit vertical move starts the drag.
                double height = Math.Min(SystemParameters.MinimumVerticalDragDistance, vOffset) * 2;
                Size szDragThreshold = new Size(width, height);

                // The box is centred on the press point, and the drag starts once the mouse leaves
                // it.
                Rect rect = new Rect(_mouseDownPosition, szDragThreshold);
                rect.Offset(szDragThreshold.Width / -2, szDragThreshold.Height / -2);
                Point p = MouseUtilities.GetMousePosition(_listBox);
                return !rect.Contains(p);
            }
        }
        /// <summary>
        /// Written by the scroll loop's UI callback and read by ListBoxDrop; it is true when the
        /// cursor is in the lower half of its item.
        /// </summary>
        bool IsDragToNext = false ;
        bool IsDragToFirst = false ;
        /// <summary>
        /// Loops forever on the background thread and ends only when aborted in
        /// ListBoxPreviewMouseMove. Each pass runs synchronously on the UI thread at Render
        /// priority, so passes never overlap. The Sleep calls inside the callback hold the UI
        /// thread for 100 or 200 ms, which sets the auto-scroll speed.
        /// </summary>
        void ListBoxScroll()
        {
            if (_selectedIndex == null || _selectedIndex.Count == 0) return;
            while (true)
            {
                _listBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
                {
                    // The flags are reset on every pass, so they describe only the latest cursor
                    // position.
                    IsDragToFirst = false; IsDragToNext = false;
                    if (_dragAdornerLine != null)
                    {
                        // The line is hidden first and shown again only when a valid spot is found
                        // in this pass.
                        _dragAdornerLine.Visibility = Visibility.Collapsed;
                    }
                    Rect r = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(_listBox);
                    Point mousePos = MouseUtilities.GetMousePosition(_listBox);

                    // Distance from the list's top, and from the bottom of its descendant bounds.
                    double top = mousePos.Y ;
                    double bottom = r.Height - mousePos.Y;

                    ListBoxItem lbi;
                    int curIndex = IndexUnderDragCursor ;
                    // With no item under the cursor, the reference item is the first one when the
                    // cursor is within 69 units of the top and the last one otherwise.
                    if (curIndex < _listBox.Items.Count && curIndex >-1) lbi = GetListBoxItem(curIndex);
                    else
                    {
                        if (top <= 69) lbi = GetListBoxItem(0);
                        else lbi = GetListBoxItem(_listBox.Items.Count - 1);
                    }
                    
                    double heightLbi=0;
                    if (lbi != null)
                    {
                        Rect bounds = GetListBoxItemBounds(lbi);
                        heightLbi = bounds.Height;

                        // Outside the list's actual size or over its scroll bar, both adorners are
                        // hidden.
                        bool IsMouseOutside = (mousePos.Y >= _listBox.ActualHeight || mousePos.X >= _listBox.ActualWidth || mousePos.Y <= 0 || mousePos.X <= 0);
                        if (_dragAdornerLine != null)
                        {
                            if (IsMouseOutside || IsMouseoverScrollBar)
                            { 
                                _dragAdornerLine.Visibility = Visibility.Collapsed;
                                if (_dragAdorner != null) _dragAdorner.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                Point listBoxPos = bounds.Location;

                                // Translating the item's local origin from list coordinates into
                                // item coordinates gives its negative position, so the subtraction
                                // below yields the item's top-left in the list. Example: origin 0
                                // and item at y 60 give a translated y of -60 and an offset of 60.
                                Point pointInTarget = _listBox.TranslatePoint(listBoxPos, lbi);
                                Point curPos = MouseUtilities.GetMousePosition(lbi);

                                _dragAdornerLine.Visibility = Visibility.Visible;

                                // Off any item, the line goes to the top of the first item when
                                // the cursor is near the top, and below the last item otherwise.
                                if ((curIndex  == -1   || IndexUnderDragCursor == -1))
                                {
                                    if (top <= 69)
                                    {
                                        _dragAdornerLine.SetOffsets(listBoxPos.X - pointInTarget.X, listBoxPos.Y - pointInTarget.Y);
                                        IsDragToFirst = true;
                                    }
                                    else
                                    {
                                        _dragAdornerLine.SetOffsets(listBoxPos.X - pointInTarget.X, listBoxPos.Y - pointInTarget.Y + heightLbi);
                                    }
                                }
                                else
                                {
                                    // A cursor below the item's midpoint puts the line under the
                                    // item and marks the drop as after it. Example: an item height
                                    // of 20 and a cursor at 12 inside it.
                                    if (curPos.Y > heightLbi / 2)
                                    {
                                        IsDragToNext = true;
                                        _dragAdornerLine.SetOffsets(listBoxPos.X - pointInTarget.X, listBoxPos.Y - pointInTarget.Y + heightLbi);
                                    }
                                    else
                                        _dragAdornerLine.SetOffsets(listBoxPos.X - pointInTarget.X, listBoxPos.Y - pointInTarget.Y);
                                }
                            }
                        }
                    }
                    if (_dragAdorner != null)
                    {
                        double leftOffset = mousePos.X - _mouseDownPosition.X;
                        // The item adorner follows the cursor horizontally relative to the press
                        // point and is centred vertically on it, using the reference item's
                        // height.
                        _dragAdorner.SetOffsets(leftOffset, mousePos.Y - heightLbi / 2);
                    }


                    // No auto-scroll happens while the cursor is over no item.
                    if (IndexUnderDragCursor+1 < 0 || curIndex <0 ) return;
                    // Bands near the bottom: 25 to 50 units scrolls one item with a 200 ms pause,
                    // and 0 to 25 scrolls with a 100 ms pause. Example: in a 300-unit list, a
                    // cursor at y 270 has bottom 30, so it uses the slower band. A distance of
                    // exactly 25 or 50 falls in no band.
                    if (bottom < 50 && bottom > 25)
                    {
                        if (IndexUnderDragCursor < _listBox.Items.Count - 1 && IndexUnderDragCursor > -1)
                        {
                            // Bringing the next item into view scrolls the list down by about one
                            // item per pass.
                            if (IndexUnderDragCursor != -1) _listBox.ScrollIntoView(_listBox.Items[IndexUnderDragCursor + 1]);
                            else _listBox.ScrollIntoView(_listBox.Items[_listBox.Items.Count ]);
                            if(_dragAdorner != null) _dragAdorner.SetOffsets(mousePos.X - _mouseDownPosition.X, mousePos.Y - heightLbi / 2);
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                    else if (bottom < 25 && bottom > 0)
                    {
                        if (IndexUnderDragCursor < _listBox.Items.Count - 1 && IndexUnderDragCursor > -1)
                        { 
                            if (IndexUnderDragCursor != -1) _listBox.ScrollIntoView(_listBox.Items[IndexUnderDragCursor + 1]);
                            else _listBox.ScrollIntoView(_listBox.Items[_listBox.Items.Count]);
                            if (_dragAdorner != null) _dragAdorner.SetOffsets(mousePos.X - _mouseDownPosition.X, mousePos.Y - heightLbi / 2);
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    else if (top < 50 && top > 25)
                    {
                        // The top bands mirror the bottom ones and bring the previous item into
                        // view.
                        if (IndexUnderDragCursor > 0 && IndexUnderDragCursor <= _listBox.Items.Count)
                        {
                            _listBox.ScrollIntoView(_listBox.Items[IndexUnderDragCursor - 1]);
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                    else if (top < 25 && top > 0)
                    {

                        if (IndexUnderDragCursor > 0 && IndexUnderDragCursor <= _listBox.Items.Count)
                        {
                            _listBox.ScrollIntoView(_listBox.Items[IndexUnderDragCursor - 1]);
                            if (_dragAdorner != null) _dragAdorner.SetOffsets(mousePos.X - _mouseDownPosition.X, mousePos.Y - heightLbi / 2);
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                } ));
            }

        }
        #region Get ListBox item

        /// <summary>
        /// Gets the index of the item under the drag cursor.
        /// </summary>
        private int IndexUnderDragCursor
        {
            // A linear scan over all containers that returns the first one containing the mouse.
            // Missing containers are skipped, and every access repeats the whole scan.
            get
            {
                int index = -1;
                for (int i = 0; i < _listBox.Items.Count; ++i)
                {

                    ListBoxItem item = GetListBoxItem(i);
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
        /// Gets the item container of the item located at the specified index.
        /// </summary>
        /// <param name="index">The index of the container.</param>
        /// <returns>Container item or null.</returns>
        private ListBoxItem GetListBoxItem(int index)
        {
            // Until the generator has finished generating, no container is returned, and every
            // caller treats that as no item.
            if (_listBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return _listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        /// <summary>
        /// Gets the item container of the data item specified.
        /// </summary>
        /// <param name="dataItem">The data item to locate ListBoxItem for.</param>
        /// <returns>Container item or null.</returns>
        private ListBoxItem GetListBoxItem(TItemType dataItem)
        {
            if (_listBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return _listBox.ItemContainerGenerator.ContainerFromItem(dataItem) as ListBoxItem;
        }

        /// <summary>
        /// Gets the bounds of the specified item.
        /// </summary>
        /// <param name="item">The item to get the bounds for.</param>
        /// <returns>Bounding rectangle for the item.</returns>
        private Rect GetListBoxItemBounds(ListBoxItem item)
        {
            // A null item yields an empty Rect, so containment tests on it are false.
            if (item == null) return new Rect();

            Rect bounds = VisualTreeHelper.GetDescendantBounds(item);
            // Fix: Render transforms are disregarded
            if (Double.IsInfinity(bounds.Width) || Double.IsInfinity(bounds.Height))
            {
                // The fallback rectangle uses the item's explicit Width and Height from a fixed
                // small offset.
                bounds = new Rect(1.3, 1.3, item.Width, item.Height);
            }

            return bounds;
        }

        #endregion
        #endregion
    }
}
