/*
 * Drags the selected rows of a source ListBox onto a target ListBox, turning each dragged
 * TrackViewModel into a new PlaylistTrackViewModel and showing a floating image of the row plus an
 * insertion-line image while the pointer moves. Assigning the two ListBox properties hooks the
 * mouse and drag events. A left press records the rows and the press position, and a later mouse
 * move that passes the drag checks marks the drag as in progress and calls the blocking
 * DoDragDrop. While that call runs, a background thread repeatedly marshals onto the list's
 * dispatcher to move the adorners, auto-scroll the target and set the IsDragToFirst and
 * IsDragToNext flags. The target's Drop handler reads the payload, works out an insertion index
 * from the row under the cursor and those flags, and stores that index back into the drag data,
 * while the opacity, adorner and list properties throw if changed during the drag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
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
using SolraVio.UI.ViewModels;

namespace SolraVio.UI.DragDrop.DragDropTwoListsManager
{
    /// <summary>
    /// TItemType is used to cast target rows for the under-cursor marker and to test the drop's
    /// data format; the payload this class starts a drag with is always a
    /// List&lt;PlaylistTrackViewModel&gt;.
    /// </summary>
    public class DragDropTwoListsManager<TItemType> where TItemType : class
    {
        public delegate void DragDropTwoListsEventHandler(int oldIndex, int newIndex);

        /// <summary>
        /// Set to whether a left or right press landed on a source row, cleared when a drag starts,
        /// by a press on a scrollbar or editing control, and by a drop over the target's scrollbar;
        /// CanStartDragOperation requires it.
        /// </summary>
        private bool _canDrag;
        /// <summary>
        /// Floating image of the dragged row; created only when exactly one row is dragged and
        /// adorners are enabled.
        /// </summary>
        private DragAdorner _dragAdorner;
        /// <summary>
        /// Insertion-line image drawn at the target position; it lives on the source list's adorner
        /// layer.
        /// </summary>
        private DragAdorner _dragAdornerLine;
        private double _adornerOpacity;
        /// <summary>
        /// Source-list indices of the rows to drag; updated by presses and clicks and rebuilt and
        /// sorted on every mouse move so the payload follows list order.
        /// </summary>
        private List<int> _selectedIndex;
        private ObservableCollection<TItemType> _selectedItems;
        /// <summary>
        /// Target row currently marked with the being-dragged state; changed only through
        /// ItemUnderDragCursor so the old row is unmarked first.
        /// </summary>
        private TItemType _itemUnderCursor;
        private ListBox _listBoxSource;
        private ListBox _listBoxTarget;
        /// <summary>
        /// Press position; first taken relative to the target list, re-taken relative to the source
        /// list when the row adorner is created, and reset to a fixed point when a press misses
        /// every row.
        /// </summary>
        private Point _mouseDownPosition;
        private bool _showAdorner;
        /// <summary>
        /// Runs ListBoxScroll for the length of the DoDragDrop call and is aborted after that call
        /// returns.
        /// </summary>
        private Thread _scrollWatchThread;
        public DragDropTwoListsEventHandler DragDropeTwoListsEvent;
        /// <summary>
        /// Set when a press on an already selected row is marked handled so the ListBox keeps its
        /// multi-selection; the button-up handler then applies the held-back click.
        /// </summary>
        private bool _delayClickAction;
        /// <summary>
        /// Written on the dispatcher by each ListBoxScroll pass: IsDragToNext when the line sits
        /// under the reference row, IsDragToFirst when the pointer is near the top with no row
        /// above it; the Drop handler reads IsDragToFirst.
        /// </summary>
        private bool IsDragToNext;
        private bool IsDragToFirst;

        /// <summary>
        /// Defaults: no drag armed, adorner opacity 0.7, empty selection and adorners shown.
        /// </summary>
        public DragDropTwoListsManager()
        {
            _canDrag = false;
            _adornerOpacity = 0.7;
            _selectedIndex = new List<int>();
            _selectedItems = new ObservableCollection<TItemType>();
            _showAdorner = true;
        }

        /// <summary>
        /// Assigns through the properties rather than the fields so the event handlers get attached
        /// and AllowDrop is turned on.
        /// </summary>
        public DragDropTwoListsManager(ListBox listBox, ListBox listBoxTarget)
            : this()
        {
            ListBoxSource = listBox;
            ListBoxTarget = listBoxTarget;
        }

        public DragDropTwoListsManager(ListBox listBox, ListBox listBoxTarget, double opacity)
            : this(listBox, listBoxTarget)
        {
            _adornerOpacity = opacity;
        }

        public DragDropTwoListsManager(ListBox listBox, ListBox listBoxTarget, bool showAdorner)
            : this(listBox, listBoxTarget)
        {
            _showAdorner = showAdorner;
        }

        public double AdornerOpacity
        {
            get { return _adornerOpacity; }
            set
            {
                // Opacity is copied into each adorner only when it is created, so it is locked
                // while a drag runs.
                if (IsDragInProgress)
                {
                    throw new InvalidOperationException("Cannot set opacity while dragging");
                }
                // The range is 0 to 1 inclusive; 0 is accepted and turns adorner creation off
                // through ShowDragAdornerResolved.
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("AdornerOpacity", value, "Value must be between 0 and 1");
                }
                _adornerOpacity = value;
            }
        }


        /// <summary>
        /// True from InitializeDragOperation until the first FinishDragOperation after DoDragDrop
        /// returns.
        /// </summary>
        public bool IsDragInProgress { get; private set; }



        public ListBox ListBoxSource
        {
            get { return _listBoxSource; }
            set
            {
                if (IsDragInProgress)
                {
                    throw new InvalidOperationException("Cannot set ListBox while dragging");
                }
                // The old list is unhooked before the field is replaced so it stops feeding this
                // manager; assigning the same list again unhooks and rehooks it, leaving one
                // subscription of each handler.
                if (_listBoxSource != null)
                {
                    _listBoxSource.PreviewMouseLeftButtonDown -= ListBoxPreviewMouseLeftButtonDown;
                    _listBoxSource.MouseLeftButtonUp -= ListBoxMouseLeftButtonUp;
                    _listBoxSource.PreviewMouseRightButtonDown -= ListBoxPreviewMouseRightButtonDown;
                    _listBoxSource.PreviewMouseMove -= ListBoxPreviewMouseMove;
                    _listBoxSource.DragOver -= ListBoxDragOver;
                    _listBoxSource.DragLeave -= ListBoxDragLeave;
                    _listBoxSource.DragEnter -= ListBoxDragEnter;
                }
                _listBoxSource = value;
                if (_listBoxSource != null)
                {
                    // Drag events only reach elements with AllowDrop set, so it is forced on.
                    if (!_listBoxSource.AllowDrop)
                    {
                        _listBoxSource.AllowDrop = true;
                    }
                    _listBoxSource.PreviewMouseLeftButtonDown += ListBoxPreviewMouseLeftButtonDown;
                    _listBoxSource.MouseLeftButtonUp += ListBoxMouseLeftButtonUp;
                    _listBoxSource.PreviewMouseRightButtonDown += ListBoxPreviewMouseRightButtonDown;
                    _listBoxSource.PreviewMouseMove += ListBoxPreviewMouseMove;
                    _listBoxSource.DragOver += ListBoxDragOver;
                    _listBoxSource.DragLeave += ListBoxDragLeave;
                    _listBoxSource.DragEnter += ListBoxDragEnter;
                }
            }
        }

        /// <summary>
        /// The target gets the same press and drag handlers as the source except PreviewMouseMove,
        /// so drags only start from the source, and it alone handles Drop.
        /// </summary>
        public ListBox ListBoxTarget
        {
            get { return _listBoxTarget; }
            set
            {
                if (IsDragInProgress)
                {
                    throw new InvalidOperationException("Cannot set ListBox while dragging");
                }
                if (_listBoxTarget != null)
                {
                    _listBoxTarget.PreviewMouseLeftButtonDown -= ListBoxPreviewMouseLeftButtonDown;
                    _listBoxTarget.MouseLeftButtonUp -= ListBoxMouseLeftButtonUp;
                    _listBoxTarget.PreviewMouseRightButtonDown -= ListBoxPreviewMouseRightButtonDown;
                    _listBoxTarget.DragOver -= ListBoxDragOver;
                    _listBoxTarget.DragLeave -= ListBoxDragLeave;
                    _listBoxTarget.DragEnter -= ListBoxDragEnter;
                    _listBoxTarget.Drop -= TwoListBoxesDrop;
                }
                _listBoxTarget = value;
                if (_listBoxTarget != null)
                {
                    if (!_listBoxTarget.AllowDrop)
                    {
                        _listBoxTarget.AllowDrop = true;
                    }
                    _listBoxTarget.PreviewMouseLeftButtonDown += ListBoxPreviewMouseLeftButtonDown;
                    _listBoxTarget.MouseLeftButtonUp += ListBoxMouseLeftButtonUp;
                    _listBoxTarget.PreviewMouseRightButtonDown += ListBoxPreviewMouseRightButtonDown;
                    _listBoxTarget.DragOver += ListBoxDragOver;
                    _listBoxTarget.DragLeave += ListBoxDragLeave;
                    _listBoxTarget.DragEnter += ListBoxDragEnter;
                    _listBoxTarget.Drop += TwoListBoxesDrop;
                }
            }
        }

        public event EventHandler<ProcessDropEventArgs<PlaylistTrackViewModel>> ProcessTwoListsDrop; 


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



        /// <summary>
        /// Reads the dragged list, gives up on an empty payload or one whose first item is already
        /// a target row, and otherwise stores the chosen insertion index with SetData(int), so
        /// readers of the data object find it under the Int32 format.
        /// </summary>
        private void TwoListBoxesDrop(object sender, DragEventArgs e)
        {
            //if mouse under scrollbar
            if (IsMouseoverScrollBar)
            {
                // A drop released over the target's scrollbar is ignored and also disarms the next
                // drag.
                _canDrag = false;
                return;
            }

            //clear selected item
            if (ItemUnderDragCursor != null)
            {
                ItemUnderDragCursor = null;
            }

            // The drop itself reports no effect; its result is the index stored in the data at the
            // end.
            e.Effects = DragDropEffects.None;

            List<PlaylistTrackViewModel> dataObjects = null;

            // Without a List<TItemType> format, each format is tried in turn and the first whose
            // data casts to List<PlaylistTrackViewModel> wins; any read that throws ends the
            // search with no payload.
            if (!e.Data.GetDataPresent(typeof(List<TItemType>)))
            {
                //DRAG FROM MUSIC BOX 
                string[] formats = e.Data.GetFormats();

                try
                {
                    for (int i = 0; i < formats.Length; i++)
                    {
                        dataObjects = e.Data.GetData(formats[i]) as List<PlaylistTrackViewModel>;

                        if (dataObjects != null)
                        {
                            break;
                        }
                    }
                }
                catch (Exception)
                {

                    dataObjects = null;
                }

            }
            else
            {
                //DRAG IN PLAYLIST
                var list = e.Data.GetData(typeof(List<TrackViewModel>)) as List<TrackViewModel>;
                // A List<TItemType> format is read as List<TrackViewModel>, and each track is
                // wrapped in a new PlaylistTrack and PlaylistTrackViewModel, the same conversion
                // PerformDragOperation uses.
                dataObjects = new List<PlaylistTrackViewModel>();
                foreach (TrackViewModel track in list)
                {
                    dataObjects.Add(new PlaylistTrackViewModel(new SolraVio.Playback.Playlists.PlaylistTrack(track.TrackModel)));
                }
            }

            // Empty or unreadable payloads end the drop with nothing stored.
            if (dataObjects == null || dataObjects.Count == 0)
            {
                return;
            }

            //if track is already in target list, exit
            if (_listBoxTarget.Items.Contains(dataObjects[0]))
                return;

            var targetCollection = new ObservableCollection<PlaylistTrackViewModel>(dataObjects);

            if (targetCollection == null)
            {
                throw new Exception("Listbox managed by DragDropTwoListManager must have its ItemSource property set to an ObservableCollection");
            }

            // Index of the target row under the pointer, or -1 when it is over no realized row.
            int targetIndex = IndexUnderDragCursor(_listBoxTarget);

            // A miss resolves to 0 when ListBoxScroll last flagged the top zone and to Items.Count
            // otherwise, which means append; with 8 target rows and the pointer below the last,
            // the index becomes 8.
            if (targetIndex < 0)
            {
                if (targetCollection.Count == 0 || IsDragToFirst)
                {
                    targetIndex = 0;
                }
                else // indexUnderDragCursor is -1 if dragged to end of list
                {
                    targetIndex = _listBoxTarget.Items.Count;
                }
            }

            e.Data.SetData(targetIndex);
        }

        /// <summary>
        /// Shows the row adorner again after DragLeave collapsed it, moving it first so it does not
        /// appear at its old spot, then marks the target row under the pointer.
        /// </summary>
        private void ListBoxDragEnter(object sender, DragEventArgs e)
        {
            if (_dragAdorner != null && _dragAdorner.Visibility != Visibility.Visible)
            {
                // Update the location of the adner and then show it.
                UpdateDragAdornerLocation();
                _dragAdorner.Visibility = Visibility.Visible;
            }

            int index = IndexUnderDragCursor(_listBoxTarget);
            ItemUnderDragCursor = (index < 0) ? null : ListBoxTarget.Items[index] as TItemType;
        }

        /// <summary>
        /// DragLeave bubbles up from child elements as well, so markers and adorners are hidden
        /// only once the pointer is over neither list.
        /// </summary>
        private void ListBoxDragLeave(object sender, DragEventArgs e)
        {
            if (!IsMouseOver(_listBoxSource) && !IsMouseOver(_listBoxTarget))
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

        private void ListBoxDragOver(object sender, DragEventArgs e)
        {
            // The target accepts the drop as a copy. The source has no Drop handler, so it rejects
            // it. This also updates which target row is marked under the cursor.
            e.Effects = (sender == _listBoxTarget) ? DragDropEffects.Copy : DragDropEffects.None;
            int index = IndexUnderDragCursor(_listBoxTarget);
            ItemUnderDragCursor = (index < 0) ? null : ListBoxTarget.Items[index] as TItemType;
        }

        /// <summary>
        /// Drives a drag: the selection is read back from the ListBox itself, the guards in
        /// CanStartDragOperation run, adorners are created, and the handler then blocks in
        /// DoDragDrop before tearing everything down.
        /// </summary>
        private void ListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            //prepare for dragging
            if (_listBoxSource.SelectedItems == null || _listBoxSource.SelectedItems.Count == 0)
                return;

            //4. Set _selectedIndex, sequence of items that are going to be dragged
            _selectedIndex.Clear();
            // The foreach casts each selected item to TrackViewModel; sorting afterwards restores
            // list order, so selecting row 5 then row 2 yields [2, 5] and row 2 leads the payload.
            foreach (TrackViewModel track in _listBoxSource.SelectedItems )
            {
                _selectedIndex.Add(_listBoxSource.Items.IndexOf(track));
            }

            _selectedIndex.Sort();

            // Conditions for beginning a drag operation.  
            if (!CanStartDragOperation)
            {
                return;
            }

            // Get the ListBoxItem to drag based on _selectedIndex.
            var itemToDrag = new ObservableCollection<ListBoxItem>();
            // One container per selected index; a selected row without a realized container adds
            // null here.
            for (int i = 0; i < _selectedIndex.Count; i++)
            {
                itemToDrag.Add(GetListBoxItem(_selectedIndex[i], _listBoxSource));
            }

            if (itemToDrag == null || itemToDrag.Count == 0)
            {
                return;
            }

            AdornerLayer adornerLayer = null;

            // We want to show the adorner for single selecion here
            if (itemToDrag.Count == 1)
            {
                // The floating row image is built only for a single-row drag; multi-row drags show
                // just the insertion line.
                adornerLayer = ShowDragAdornerResolved
                    ? InitializeAdornerLayer(itemToDrag)
                    : null;
            }

            // The insertion line is attempted for any drag while adorners are enabled and comes
            // back null when the target has no rows or no usable visible row.
            AdornerLayer adornerLayerLine = ShowDragAdornerResolved ? InitializeAdornerLayer() : null;

            // IsDragInProgress is set before the blocking call so the settings properties reject
            // changes during it.
            InitializeDragOperation(itemToDrag);

            // The scroll thread starts before DoDragDrop because DoDragDrop blocks this handler
            // until the drop or cancel. The thread is stopped once that call ends, even by an
            // exception, since its loop never ends on its own.
            _scrollWatchThread = new Thread(ListBoxScroll);
            // Places the adorners at the pointer before the thread starts moving them.
            UpdateDragAdornerLocation();
            _scrollWatchThread.Start();
            try
            {
                PerformDragOperation();
            }
            finally
            {
                _scrollWatchThread.Abort();
            }

            // This call clears the dragged state and removes the row adorner; the insertion line
            // is removed by the separate overload afterwards.
            if (adornerLayer != null)
            {
                FinishDragOperation(itemToDrag, adornerLayer);
            }
            else
            {
                FinishDragOperation(itemToDrag, null);
            }

            // This will terminate the drag operation. No more data processing.
            FinishDragOperation(adornerLayerLine);
        }

        /// <summary>
        /// A right press on no source row clears the tracked and visible selection and disarms
        /// dragging; on a row it only arms dragging and leaves the selection to the ListBox.
        /// </summary>
        private void ListBoxPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = IndexUnderDragCursor(_listBoxSource);
            _canDrag = index > -1;

            if (!_canDrag)
            {
                _mouseDownPosition = new Point(-100000, 100000);
                _selectedIndex.Clear();
                _selectedItems.Clear();
                _listBoxSource.SelectedItem = null;
                _listBoxSource.Focus();
            }
        }

        /// <summary>
        /// Applies a click held back by the left-press handler: with Ctrl, the row under the
        /// pointer leaves _selectedIndex and its container is unselected; with no modifier, the
        /// selection collapses to that row. The flag stays set until a later left press reaches the
        /// end of that handler.
        /// </summary>
        private void ListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_delayClickAction)
            {
                // for CTRL+click
                if ((Keyboard.Modifiers == ModifierKeys.Control) && (IndexUnderDragCursor(_listBoxSource) > -1))
                {

                    if (_selectedIndex.Contains(IndexUnderDragCursor(_listBoxSource)))
                        _selectedIndex.Remove(IndexUnderDragCursor(_listBoxSource));

                    if (_listBoxSource.SelectedItems.Contains(_listBoxSource.Items[IndexUnderDragCursor(_listBoxSource)]))
                        GetListBoxItem(IndexUnderDragCursor(_listBoxSource), _listBoxSource).IsSelected = false;
                }

                // for regular click
                if ((Keyboard.Modifiers == ModifierKeys.None) && (IndexUnderDragCursor(_listBoxSource) > -1) && (IndexUnderDragCursor(_listBoxSource) < _listBoxSource.Items.Count))
                {
                    _selectedIndex.Clear();
                    _selectedIndex.Add(IndexUnderDragCursor(_listBoxSource));
                    _listBoxSource.SelectedItem = _listBoxSource.Items[IndexUnderDragCursor(_listBoxSource)];
                }
            }
        }

        /// <summary>
        /// Runs before the ListBox updates its own selection. Presses on a scrollbar or editing
        /// control disarm dragging, a press on a row arms it and records the position, and a press
        /// elsewhere clears everything.
        /// </summary>
        private void ListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //if mouse under scrollbar
            if (IsMouseoverScrollBar)
            {
                _canDrag = false;
                return;
            }

            //if drag to textbox etc
            if (IntoTextBoxDrop)
            {
                _canDrag = false;
                return;
            }

            int index = IndexUnderDragCursor(_listBoxSource);
            _canDrag = index > -1;

            if (_canDrag)
            {
                _mouseDownPosition = MouseUtilities.GetMousePosition(_listBoxTarget);

                // Ctrl or Shift adds the row if it is new; Ctrl on a row already listed is marked
                // handled so the ListBox does not toggle it on press, leaving that to the
                // button-up handler. Shift adds only the pressed row, and the next mouse move
                // rebuilds the list from SelectedItems anyway.
                if ((Keyboard.Modifiers == ModifierKeys.Control) || (Keyboard.Modifiers == ModifierKeys.Shift))
                {
                    // Add the item only if it is not already in the selected items list

                    if (!_selectedIndex.Contains(index))
                    {
                        _selectedIndex.Add(index);
                    }
                    else
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            _delayClickAction = true;
                            e.Handled = true;
                            return;
                        }

                }
                else
                {
                    // A plain press on one row of a multi-selection is held back so the whole
                    // selection can still be dragged; if no drag follows, the button-up handler
                    // collapses the selection to this row.
                    if (_selectedIndex.Contains(index) && _selectedIndex.Count > 1)
                    {
                        _delayClickAction = true;
                        e.Handled = true;
                        return;
                    }

                    //1. clear selection in _selectedIndex
                    _selectedIndex.Clear();

                    //2. Add selected item
                    _selectedIndex.Add(index);
                }
            }
            else
            {
                _mouseDownPosition = new Point(-100000, 100000);
                _selectedIndex.Clear();
                _selectedItems.Clear();
                _listBoxSource.SelectedItem = null;
                _listBoxSource.Focus();
            }

            // Only presses that reach this point clear the held-back-click flag; the early returns
            // above leave it as it was or set it.
            _delayClickAction = false;
        }

        //it is for dragged ListBoxItem
        private AdornerLayer InitializeAdornerLayer(ObservableCollection<ListBoxItem> itemToDrag)
        {
            //Prepare for dradging
            var brushItemToDrag = new VisualBrush(itemToDrag[0]);
            // The first dragged row's container is painted through a VisualBrush at its rendered
            // size onto the source list's adorner layer.
            _dragAdorner = new DragAdorner(_listBoxSource, itemToDrag[0].RenderSize, brushItemToDrag);
            _dragAdorner.Opacity = AdornerOpacity;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_listBoxSource);
            layer.Add(_dragAdorner);

            // From here the press position is relative to the source list, which is the frame the
            // adorner offset math uses.
            _mouseDownPosition = MouseUtilities.GetMousePosition(_listBoxSource);

            return layer;
        }

        //it is for position where ListBoxItem should be insert
        private AdornerLayer InitializeAdornerLayer()
        {
            // The resource bitmap is written to PNG in memory so WPF can load it as a BitmapImage.
            // Each read of the resource property gives a new Bitmap, so it is ours to dispose.
            System.Drawing.Bitmap lineResource = Resources.line_1;
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(lineResource);
            MemoryStream ms = new MemoryStream();

            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            lineResource.Dispose();
            bmp.Dispose();
            BitmapImage imageSource = new BitmapImage();

            imageSource.BeginInit();
            imageSource.StreamSource = new MemoryStream(ms.ToArray());
            imageSource.EndInit();
            ms.Dispose();

            // If there is no any items do not create the adorner layer
            if (_listBoxTarget.Items.Count == 0)
            {
                return null;
            }

            // Scans from the top for the first row IsItemVisible accepts; if none is, the loop
            // ends at Items.Count and that index is looked up.
            int visibleIndex = 0;
            for (; visibleIndex < _listBoxTarget.Items.Count; visibleIndex++)
            {
                if (this.IsItemVisible(_listBoxTarget, visibleIndex))
                {
                    break;
                }
            }

            ListBoxItem visibleItem = GetListBoxItem(visibleIndex, _listBoxTarget);

            // Without a target row container there is no width for the line, so no layer either
            if (visibleItem == null)
            {
                return null;
            }

            var brush = new ImageBrush(imageSource);

            _dragAdornerLine = new DragAdorner(_listBoxSource, new Size(visibleItem.ActualWidth, imageSource.Height), brush);
            _dragAdornerLine.Opacity = AdornerOpacity;

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_listBoxSource);
            layer.Add(_dragAdornerLine);

            return layer;
        }

        /// <summary>
        /// Treats the items host's VerticalOffset and ViewportHeight as row counts, which holds
        /// when the panel scrolls by item; with offset 10 and viewport 5, indices 10 to 15 count as
        /// visible, both ends included. A row without a realized container is reported as not
        /// visible.
        /// </summary>
        public bool IsItemVisible(ListBox lb, int index)
        {
            if (lb.Items.Count == 0)
            {
                return false;
            }

            var container = lb.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;

            VirtualizingStackPanel itemsHost;
            if (container != null)
            {
                // The container's visual parent must be a VirtualizingStackPanel for its offsets
                // to be read.
                itemsHost = VisualTreeHelper.GetParent(container) as VirtualizingStackPanel;
            }
            else
            {
                return false;
            }

            int firstVisibleIndex = (int)itemsHost.VerticalOffset;
            int visibleItemCount = (int)itemsHost.ViewportHeight;
            if (index >= firstVisibleIndex && index <= firstVisibleIndex + visibleItemCount)
                return true;
            return false;
        }

        /// <summary>
        /// Marks the drag started, disarms _canDrag so another drag needs a fresh press, and flags
        /// the dragged containers.
        /// </summary>
        private void InitializeDragOperation(ObservableCollection<ListBoxItem> itemToDrag)
        {
            IsDragInProgress = true;
            _canDrag = false;
            ListBoxItemDragState.SetIsBeingDragged(itemToDrag, true);
        }

        /// <summary>
        /// The payload holds new PlaylistTrackViewModel objects, one per selected source row in
        /// sorted index order, not the source items. DoDragDrop is started from the target list and
        /// blocks until drop or cancel; a non-None result clears the source selection and selects
        /// the first new object in the target.
        /// </summary>
        private void PerformDragOperation()
        {
            var dragCollection = new List<PlaylistTrackViewModel>();
            for (int i = 0; i < _selectedIndex.Count; i++)
            {
                var track = _listBoxSource.Items[_selectedIndex[i]] as TrackViewModel;
                var playlistTrack = new PlaylistTrackViewModel(new SolraVio.Playback.Playlists.PlaylistTrack(track.TrackModel));
                dragCollection.Add(playlistTrack);
            }

            var allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
            if (System.Windows.DragDrop.DoDragDrop(_listBoxTarget, dragCollection, allowedEffects) != DragDropEffects.None)
            {
                _listBoxSource.SelectedItem = null;
                _listBoxTarget.SelectedItem = dragCollection[0];
            }
        }

        /// <summary>
        /// Adorners are created only when shown and not fully transparent.
        /// </summary>
        private bool ShowDragAdornerResolved
        {
            get { return ShowAdorner && AdornerOpacity > 0; }
        }

        /// <summary>
        /// Both adorners get the same offsets: horizontal pointer travel since the press, and the
        /// first selected row's top in the source plus vertical travel. With that row at y 40, a
        /// press at y 50 and the pointer at y 80, top becomes 70.
        /// </summary>
        private void UpdateDragAdornerLocation()
        {
            if (_dragAdorner != null)
            {
                var currentPosition = MouseUtilities.GetMousePosition(ListBoxSource);

                double left = currentPosition.X - _mouseDownPosition.X;

                ListBoxItem itemToDrag = GetListBoxItem(_selectedIndex[0], _listBoxSource);
                Point initPosition = itemToDrag.TranslatePoint(new Point(0, 0), ListBoxSource);
                double top = initPosition.Y + currentPosition.Y - _mouseDownPosition.Y;

                _dragAdorner.SetOffsets(left, top);
            }

            if (_dragAdornerLine != null)
            {
                var currentPosition = MouseUtilities.GetMousePosition(ListBoxSource);

                double left = currentPosition.X - _mouseDownPosition.X;

                ListBoxItem itemToDrag = GetListBoxItem(_selectedIndex[0], _listBoxSource);
                Point initPosition = itemToDrag.TranslatePoint(new Point(0, 0), ListBoxSource);
                double top = initPosition.Y + currentPosition.Y - _mouseDownPosition.Y;

                _dragAdornerLine.SetOffsets(left, top);
            }
        }

        /// <summary>
        /// Hit-tests the target list at the pointer and walks up the visual tree, or the logical
        /// tree for non-visual nodes, until a ScrollBar is found or the root is passed; the
        /// source's handlers use this same target test.
        /// </summary>
        private bool IsMouseoverScrollBar
        {
            get
            {
                var mouse = MouseUtilities.GetMousePosition(_listBoxTarget);
                HitTestResult result = VisualTreeHelper.HitTest(_listBoxTarget, mouse);

                if (result == null)
                {
                    return false;
                }

                DependencyObject resultObject = result.VisualHit;
                while (resultObject != null)
                {
                    if (resultObject is ScrollBar)
                    {
                        return true;
                    }
                    if (resultObject is Visual || resultObject is System.Windows.Media.Media3D.Visual3D)
                    {
                        resultObject = VisualTreeHelper.GetParent(resultObject);
                    }
                    else
                    {
                        resultObject = LogicalTreeHelper.GetParent(resultObject);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Compares the pointer, taken relative to the element, with its descendant bounds; list
        /// rows go through GetListBoxItemBounds to get a finite rectangle.
        /// </summary>
        private bool IsMouseOver(Visual target)
        {
            if (target == null)
            {
                return false;
            }

            // Get the bounds of the target
            var bounds = new Rect();
            if (target is ListBoxItem)
            {
                ListBoxItem listBoxItem = (target as ListBoxItem);
                bounds = GetListBoxItemBounds(listBoxItem);
            }
            else
            {
                bounds = VisualTreeHelper.GetDescendantBounds(target);
            }

            // Calculate the mouse position on the target
            var mousePosition = MouseUtilities.GetMousePosition(target);

            // Determine if the target is under the mouse
            return bounds.Contains(mousePosition);
        }

        /// <summary>
        /// True when the pointer is over any selected source row; a null container never counts.
        /// </summary>
        private bool IsMouseOver(List<int> selectIndex)
        {
            for (int i = 0; i < selectIndex.Count; i++)
            {
                if (IsMouseOver(GetListBoxItem(selectIndex[i], _listBoxSource)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks in order: left button held, armed by a press, something selected, pointer still
        /// over a selected row, past the drag threshold, and not over an editing control.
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

                if (!IsMouseOver(_selectedIndex))
                {
                    return false;
                }

                if (!HasCursorLeftDragThreshold)
                {
                    return false;
                }

                if (IntoTextBoxDrop)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// A focused ComboBox decides alone, counting only while its drop-down is open, with no hit
        /// test. Otherwise the target is hit-tested and its ancestors walked: an enabled TextBox
        /// counts and also selects the target row under the pointer, a disabled one does not, and
        /// an enabled ComboBox counts.
        /// </summary>
        private bool IntoTextBoxDrop
        {
            get
            {
                //if press left mouse button in word list and comboBox is opened close comboBox 
                if (Keyboard.FocusedElement is ComboBox)
                {
                    ComboBox comboBox = (ComboBox)Keyboard.FocusedElement;
                    if (comboBox.IsDropDownOpen)
                    {
                        return true;
                    }

                    return false;
                }


                var mouse = MouseUtilities.GetMousePosition(_listBoxTarget);
                HitTestResult result = VisualTreeHelper.HitTest(_listBoxTarget, mouse);

                if (result == null)
                {
                    return false;
                }

                DependencyObject resultObject = result.VisualHit;
                while (resultObject != null)
                {
                    if (resultObject is TextBox)
                    {
                        TextBox textBox = (TextBox)resultObject;

                        if (textBox.IsEnabled)
                        {
                            if (IndexUnderDragCursor(_listBoxTarget) != -1)
                                _listBoxTarget.SelectedItem = _listBoxTarget.Items[IndexUnderDragCursor(_listBoxTarget)];
                        }
                        else
                        {
                            return false;
                        }
                        return true;
                    }
                    if (resultObject is ComboBox)
                    {
                        ComboBox comboBox = (ComboBox)resultObject;
                        if (comboBox.IsEnabled)
                        {
                            return true;
                        }
                        return false;
                    }
                    if (resultObject is Visual || resultObject is System.Windows.Media.Media3D.Visual3D)
                    {
                        resultObject = VisualTreeHelper.GetParent(resultObject);
                    }
                    else
                    {
                        resultObject = LogicalTreeHelper.GetParent(resultObject);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Clears the dragged state on the dragged rows and the under-cursor marker, ends
        /// IsDragInProgress and detaches the row adorner when one exists.
        /// </summary>
        private void FinishDragOperation(ObservableCollection<ListBoxItem> draggedItem, AdornerLayer layer)
        {
            ListBoxItemDragState.SetIsBeingDragged(draggedItem, false);
            IsDragInProgress = false;

            if (ItemUnderDragCursor != null)
            {
                ItemUnderDragCursor = null;
            }

            if (layer != null && _dragAdorner != null)
            {
                layer.Remove(_dragAdorner);
                _dragAdorner = null;
            }
        }

        /// <summary>
        /// Detaches the insertion line; with a null layer there is nothing to remove.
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
        /// Two passes: the first clears the being-dragged state on the old row, the second stores
        /// the new item and sets it. Containers are looked up in the source list's generator, so an
        /// item without a container there is still stored but changes no visual state.
        /// </summary>
        private TItemType ItemUnderDragCursor
        {
            get { return _itemUnderCursor; }
            set
            {
                if (_itemUnderCursor == value)
                    return;

                for (int i = 0; i < 2; i++)
                {
                    if (i == 1)
                    {
                        _itemUnderCursor = value;
                    }

                    if (_itemUnderCursor != null)
                    {
                        ListBoxItem listBoxItemUnderCursor = GetListBoxItem(_itemUnderCursor);

                        if (listBoxItemUnderCursor != null)
                        {
                            ListBoxItemDragState.SetIsBeingDragged(new ObservableCollection<ListBoxItem> { listBoxItemUnderCursor }, (i == 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True once the pointer leaves a rectangle centred on the press point. Its width is twice
        /// the system horizontal drag distance, and its height twice the smaller of the system
        /// vertical drag distance and the press's distance to the nearer edge of the last selected
        /// row. With a vertical distance of 4 and a press 3 units below the row top, the box spans
        /// 3 units above and below the press.
        /// </summary>
        private bool HasCursorLeftDragThreshold
        {
            get
            {
                if (_selectedIndex == null || _selectedIndex.Count == 0)
                {
                    return false;
                }

                ListBoxItem item = GetListBoxItem(_selectedIndex[_selectedIndex.Count - 1], _listBoxSource);
                Rect bounds = GetListBoxItemBounds(item);

                // 1. Calculates whether departure from item, that was clicked happened very soon or not
                Point ptInItem = _listBoxSource.TranslatePoint(_mouseDownPosition, item);
                double distanceToTop = Math.Abs(ptInItem.Y);
                double distanceToBottom = Math.Abs(bounds.Height - ptInItem.Y);
                double minDistance = Math.Min(distanceToTop, distanceToBottom);

                double width = SystemParameters.MinimumHorizontalDragDistance * 2;
                double height = (Math.Min(SystemParameters.MinimumVerticalDragDistance, minDistance) * 2);

                var size = new Size(width, height);
                var dragRect = new Rect(_mouseDownPosition, size);
                // Shifting by half the size centres the rectangle on the press.
                dragRect.Offset(size.Width / -2, size.Height / -2);

                Point ptInListBoxTarget = MouseUtilities.GetMousePosition(_listBoxTarget);
                return !dragRect.Contains(ptInListBoxTarget);
            }
        }

        // This function scroll Listbox when mouse achieve top or buttom of region
        private void ListBoxScroll()
        {
            // Runs on the worker thread for the whole DoDragDrop call and stops only when aborted;
            // each pass runs synchronously on the list's dispatcher at Render priority, so every
            // UI read and write stays on the UI thread.
            if (_selectedIndex == null || _selectedIndex.Count == 0)
            {
                return;
            }
            while (true)
            {
                _listBoxSource.Dispatcher.Invoke(DispatcherPriority.Render, new ThreadStart(() =>
                {
                    // Flags are cleared and the line hidden at the start of each pass, so they
                    // reflect only the latest pointer position.
                    IsDragToFirst = false;
                    IsDragToNext = false;
                    if (_dragAdornerLine != null)
                    {
                        _dragAdornerLine.Visibility = Visibility.Hidden;
                    }

                    // top and bottom are the pointer's distances from the source list's top and
                    // bottom edges; they choose the scroll zones below, although the scrolling
                    // acts on the target.
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(_listBoxSource);
                    Point ptInListControl = MouseUtilities.GetMousePosition(_listBoxSource);
                    double top = ptInListControl.Y;
                    double bottom = bounds.Height - ptInListControl.Y;

                    ListBoxItem listBoxItemUnderCursor = null;
                    // The reference row is the target row above the one under the pointer; without
                    // one, a pointer within 69 units of the source top uses the first target row
                    // and anything lower uses the last.
                    int indexAboveDragCursor = IndexUnderDragCursor(_listBoxTarget) - 1;
                    if (indexAboveDragCursor < _listBoxTarget.Items.Count && indexAboveDragCursor > -1)
                    {
                        listBoxItemUnderCursor = GetListBoxItem(indexAboveDragCursor, _listBoxTarget);
                    }
                    else
                    {
                        if (top <= 69)
                        {
                            listBoxItemUnderCursor = GetListBoxItem(0, _listBoxTarget);
                        }
                        else
                        {
                            listBoxItemUnderCursor = GetListBoxItem(_listBoxTarget.Items.Count - 1, _listBoxTarget);
                        }
                    }

                    double listBoxItemUnderCursorHeight = 0;

                    if (listBoxItemUnderCursor != null)
                    {
                        Rect boundsUnderDragCursor = GetListBoxItemBounds(listBoxItemUnderCursor);
                        listBoxItemUnderCursorHeight = boundsUnderDragCursor.Height;

                        if (_dragAdornerLine != null)
                        {
                            var cursorPosition = MouseUtilities.GetMousePosition(_listBoxTarget);

                            // Outside the target's area the line stays hidden.
                            if ((cursorPosition.Y >= _listBoxTarget.ActualHeight) || (cursorPosition.X >= _listBoxTarget.ActualWidth) || (cursorPosition.Y <= 0) || (cursorPosition.X <= 0))
                            {
                                _dragAdornerLine.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                // Subtracting the source-to-row translation from the row's bounds
                                // origin gives the row's top-left in source coordinates, where the
                                // adorner layer draws.
                                Point leftTop = boundsUnderDragCursor.Location;
                                Point leftTopInSource = _listBoxSource.TranslatePoint(leftTop, listBoxItemUnderCursor);
                                Point mouseInItem = MouseUtilities.GetMousePosition(listBoxItemUnderCursor);

                                _dragAdornerLine.Visibility = Visibility.Visible;
                                // With no row above or none under the pointer, the line goes along
                                // the first row's top and IsDragToFirst is set when near the top,
                                // otherwise under the last row.
                                if ((indexAboveDragCursor == -1) || (IndexUnderDragCursor(_listBoxTarget) == -1))
                                {
                                    if (top <= 69)
                                    {
                                        _dragAdornerLine.SetOffsets(leftTop.X - leftTopInSource.X,
                                            leftTop.Y - leftTopInSource.Y);
                                        IsDragToFirst = true;
                                    }
                                    else
                                    {
                                        _dragAdornerLine.SetOffsets(leftTop.X - leftTopInSource.X,
                                            leftTop.Y - leftTopInSource.Y + listBoxItemUnderCursorHeight);
                                    }
                                }
                                else
                                    if (mouseInItem.Y > (listBoxItemUnderCursorHeight / 2))
                                    {
                                        // Past the midpoint of the reference row the line goes
                                        // under it and IsDragToNext is set; otherwise it goes
                                        // along the row's top edge.
                                        IsDragToNext = true;
                                        _dragAdornerLine.SetOffsets(leftTop.X - leftTopInSource.X,
                                            leftTop.Y - leftTopInSource.Y + listBoxItemUnderCursorHeight);
                                    }
                                    else
                                    {
                                        _dragAdornerLine.SetOffsets(leftTop.X - leftTopInSource.X,
                                            leftTop.Y - leftTopInSource.Y);
                                    }
                            }
                        }
                    }

                    if (_dragAdorner != null)
                    {
                        // The row adorner follows the pointer, centred vertically by half the
                        // reference row's height, which is 0 when no row was found.
                        double left = ptInListControl.X - _mouseDownPosition.X;
                        _dragAdorner.SetOffsets(left, ptInListControl.Y - (listBoxItemUnderCursorHeight / 2));
                    }

                    // Auto-scroll is skipped unless the pointer is over a target row that has
                    // another row above it.
                    if ((IndexUnderDragCursor(_listBoxTarget) + 1 < 0) || (indexAboveDragCursor < 0))
                    {
                        return;
                    }

                    // Within 50 units of the bottom the next target row is scrolled into view;
                    // within 25 the pause after a step is 100 ms instead of 200, so scrolling
                    // speeds up near the edge. The pause runs inside the invoked delegate, so it
                    // holds the dispatcher too, and distances of exactly 25 or 50 fall in no zone.
                    if (bottom < 50 && bottom > 25)
                    {
                        if ((IndexUnderDragCursor(_listBoxTarget) < _listBoxTarget.Items.Count - 1) &&
                            IndexUnderDragCursor(_listBoxTarget) > -1)
                        {
                            _listBoxTarget.ScrollIntoView(_listBoxTarget.Items[IndexUnderDragCursor(_listBoxTarget) + 1]);
                            if (_dragAdorner != null)
                            {
                                _dragAdorner.SetOffsets(ptInListControl.X - _mouseDownPosition.X, ptInListControl.Y - (listBoxItemUnderCursorHeight / 2));
                            }
                            Thread.Sleep(200);

                        }
                    }
                    else
                        if (bottom < 25 && bottom > 0)
                        {
                            if ((IndexUnderDragCursor(_listBoxTarget) < _listBoxTarget.Items.Count - 1) && IndexUnderDragCursor(_listBoxTarget) > -1)
                            {
                                _listBoxTarget.ScrollIntoView(_listBoxTarget.Items[IndexUnderDragCursor(_listBoxTarget) + 1]);
                                if (_dragAdorner != null)
                                {
                                    _dragAdorner.SetOffsets(ptInListControl.X - _mouseDownPosition.X, ptInListControl.Y - (listBoxItemUnderCursorHeight / 2));
                                }
                                Thread.Sleep(100);

                            }
                        }
                        else
                            if (top < 50 && top > 25)
                            {
                                // The top zones mirror this by scrolling the previous row into
                                // view; the row adorner is not repositioned after an upward step.
                                if (IndexUnderDragCursor(_listBoxTarget) > 0 && IndexUnderDragCursor(_listBoxTarget) <= _listBoxTarget.Items.Count)
                                {
                                    _listBoxTarget.ScrollIntoView(_listBoxTarget.Items[IndexUnderDragCursor(_listBoxTarget) - 1]);
                                    Thread.Sleep(200);

                                }
                            }
                            else
                            if ((top < 25 && top > 0) && (IndexUnderDragCursor(_listBoxTarget) > 0) && (IndexUnderDragCursor(_listBoxTarget) <= _listBoxTarget.Items.Count))
                            {
                                _listBoxTarget.ScrollIntoView(_listBoxTarget.Items[IndexUnderDragCursor(_listBoxTarget) - 1]);
                                Thread.Sleep(100);
                            }
                }));
            }
        }
        // This function helps recieve index of item in listbox
        public int IndexUnderDragCursor(ListBox listBox)
        {
            // Returns the first index whose container contains the pointer, or -1; rows without a
            // container, including every row while generation is unfinished, never match. Each
            // call is a full pass over the items, and ListBoxScroll makes several calls per pass.
            int index = -1;
            for (int i = 0; i < listBox.Items.Count; ++i)
            {
                ListBoxItem item = GetListBoxItem(i, listBox);
                if (this.IsMouseOver(item))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        // This function gets item from listbox by index
        private ListBoxItem GetListBoxItem(int index, ListBox listBox)
        {
            // Containers are read only once generation has finished; before that every lookup
            // gives null.
            if (listBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        /// <summary>
        /// Same rule, but maps a data item to its container in the source list only.
        /// </summary>
        private ListBoxItem GetListBoxItem(TItemType dataItem)
        {
            if (_listBoxSource.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return _listBoxSource.ItemContainerGenerator.ContainerFromItem(dataItem) as ListBoxItem;
        }

         // This function helps recieve bounds of some item
        private Rect GetListBoxItemBounds(ListBoxItem item)
        {
            // A null row gives a zero-size rectangle at the origin.
            if (item == null)
            {
                return new Rect();
            }

            Rect bounds = VisualTreeHelper.GetDescendantBounds(item);
            // Infinite descendant bounds are replaced by a rectangle at a fixed small offset sized
            // from the row's Width and Height properties.
            if (Double.IsInfinity(bounds.Width) || Double.IsInfinity(bounds.Height))
            {
                bounds = new Rect(1.3, 1.3, item.Width, item.Height);
            }
            return bounds;
        }

    }
}
