/*
 * Code-behind of the patient list. It forwards column-header clicks, search text, show-all and
 * sort-by changes, scrolling and selection changes to a PatientListControlViewModel read from
 * DataContext. It also keeps its own keyboard cursor: Up and Down move arrowIndex and restyle row
 * containers with a white/orange highlight without changing the ListView selection, and Return
 * hands the highlighted row to the view model. Each forwarded selection change is counted and
 * remembered, so a rollback event from the view model can undo the last one and restore the
 * previous active patient. A Reset of Patients clears that history and the cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using PatientManagerControlsLibrary.ViewModel;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Collections.ObjectModel;
using BusinessSystemExternalControlsLibrary;
using System.Collections.Specialized;
using CommonControlsLibrary.Controls;
using log4net;

namespace PatientManagerControlsLibrary.Controls
{
    public partial class PatientListControl : UserControl
    {
        public PatientListControl()
        {
            InitializeComponent();
            // View-model subscriptions wait for Loaded, where DataContext is read.
            Loaded += PatientListControl_Loaded;
            // Passing true for handledEventsToo makes Thumb_DragDelta see column-resize drags even
            // after the header thumb has marked them handled.
            listView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
        }

        private void PatientListControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as PatientListControlViewModel;

            if (_viewModel != null)
            {
                _viewModel.BSLanguageChangedEvent += BSLanguageChangedEventHandler;
                _viewModel.RollbackPatientSelectionEvent += OnRollbackPatientSelectionEvent;
                // A Reset replaces the rows, so cursor and selection history that refer to old
                // rows must be dropped; Add and Remove leave them alone.
                _viewModel.Patients.CollectionChanged += Patients_CollectionChanged;
            }
        }

        private void Patients_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // clear selection change history
                noOfSelectionChangedEvents = 0;

                // reset index variables
                isFirstTime = true;

                // The highlighted containers belonged to the old rows, so they are forgotten
                // rather than restyled.
                oldItem = newItem = null;
                arrowIndex = 0;
            }
        }

        /// <summary>
        /// The flag is set before the handler is called with null arguments. The handler checks the
        /// flag first and on that path reads only the stored _oldSelectionChangedEventArgs, never
        /// its own arguments.
        /// </summary>
        private void OnRollbackPatientSelectionEvent()
        {
            _isRollback = true;
            listView_SelectionChanged(null, null);
        }

        /// <summary>
        /// Narrowest width, in device-independent pixels, that Thumb_DragDelta lets a column keep.
        /// </summary>
        private const int MIN_WIDTH = 60;
        private PatientListControlViewModel _viewModel;

        /// <summary>
        /// One-item collection reused for Return; it is cleared before each use.
        /// </summary>
        private ObservableCollection<object> selectedPatients = new ObservableCollection<object>();
        /// <summary>
        /// True when arrowIndex sits one past the highlighted row, or at 0 with nothing highlighted
        /// after a Reset; the next Down or Return then steps it back by one first.
        /// </summary>
        private bool isFirstTime;
        /// <summary>
        /// Row under the keyboard highlight, kept apart from SelectedIndex; each forwarded
        /// selection change resets it to the selected index.
        /// </summary>
        private int arrowIndex;
        /// <summary>
        /// SelectedIndex captured at the start of each key press and selection change.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// The white/orange pair marks the keyboard-highlighted row and the transparent pair clears
        /// it; a missing or differently typed resource gives null here.
        /// </summary>
        private SolidColorBrush defaultBackground = Application.Current.Resources["_White"] as SolidColorBrush;
        private SolidColorBrush defaultBorderBrush = Application.Current.Resources["_Orange"] as SolidColorBrush;
        private SolidColorBrush transparentBackground = new SolidColorBrush(Colors.Transparent);
        private SolidColorBrush transparentBorderBrush = new SolidColorBrush(Colors.Transparent);
        /// <summary>
        /// Lets CommandBinding_Executed call LoadAllPatients only on its first run for this
        /// control.
        /// </summary>
        private bool _isExecuted;
        /// <summary>
        /// Set by OnRollbackPatientSelectionEvent and cleared by the next run of
        /// listView_SelectionChanged, which then undoes the last change instead of forwarding a new
        /// one.
        /// </summary>
        private bool _isRollback;

        private void BSLanguageChangedEventHandler()
        {
            if (_viewModel != null)
            {
                // Each time the view model raises BSLanguageChangedEvent, a new
                // AdvancedSearchControl replaces the popup's child, bound to
                // AdvancedSearchControlViewModel.
                AdvancedSearchControl popup = new AdvancedSearchControl();
                popup.DataContext = _viewModel.AdvancedSearchControlViewModel;
                popupAdvanceSearch.Child = popup;
            }
        }

        #region PatientList on Click Column Header within ListView for Sorting process

        private void listView_Click(object sender, RoutedEventArgs e)
        {
            // Click bubbles up from anywhere in the list; only clicks that start on a
            // GridViewColumnHeader go on, with the routed args passed through unchanged.
            if (e.OriginalSource is GridViewColumnHeader)
            {
                _viewModel = DataContext as PatientListControlViewModel;
                if (_viewModel != null)
                {
                    _viewModel.OnColumnHeaderClick(e);
                }
            }
        }

        #endregion PatientList on Click Column Header within ListView for Sorting process

        #region PatientList on Key Down Event

        private void listView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                _viewModel = DataContext as PatientListControlViewModel;
                if (_viewModel == null)
                {
                    return;
                }
                // Get the ListView
                ListView view = e.Source as ListView;
                if (view == null)
                {
                    return;
                }

                selectedIndex = view.SelectedIndex;

                switch (e.Key)
                {
                    case Key.Return:
                        if (view != null)
                        {
                            // With isFirstTime set, the highlighted row is one below arrowIndex,
                            // so the index is stepped back before the item is read.
                            if (isFirstTime)
                            {
                                arrowIndex--;
                                isFirstTime = false;
                            }

                            // Only the keyboard-highlighted row is sent, not the ListView's
                            // selection.
                            selectedPatients.Clear();
                            selectedPatients.Add(view.Items[arrowIndex]);
                            _viewModel.OnKeyDownAction(selectedPatients);
                        }
                        break;

                    case Key.Down:
                        if (isFirstTime)
                        {
                            arrowIndex--;
                            isFirstTime = false;
                        }

                        // On the last row nothing moves and the key is consumed; for example, with
                        // 5 items and arrowIndex 4, 5 == 4 + 1.
                        if (view.Items.Count == arrowIndex + 1)
                        {
                            e.Handled = true;
                            return;
                        }

                        // arrowIndex is -1 only after a Reset stepped it back, when no row is
                        // highlighted yet to clear.
                        if (arrowIndex >= 0)
                        {
                            // everytime after reinitiall
                            SetItemStyle(view, out oldItem, arrowIndex, transparentBackground, transparentBorderBrush);
                        }

                        arrowIndex += 1;
                        SetItemStyle(view, out newItem, arrowIndex, defaultBackground, defaultBorderBrush);
                        view.ScrollIntoView(view.Items[arrowIndex]);
                        // Marking the key handled keeps the ListView's own Down handling from
                        // moving the selection.
                        e.Handled = true;

                        break;

                    case Key.Up:
                        // With both the cursor and the selection on row 0, Up has nowhere to go
                        // and is consumed.
                        if (arrowIndex == 0 && selectedIndex == 0)
                        {
                            isFirstTime = false;

                            e.Handled = true;
                            return;
                        }

                        // When the cursor has not moved yet but a row is selected, Up starts from
                        // the selection: with selectedIndex 3, row 3 is cleared and row 2
                        // highlighted.
                        if (arrowIndex == 0 && selectedIndex != 0)
                        {
                            arrowIndex = selectedIndex;
                        }

                        if (arrowIndex >= 0)
                        {
                            SetItemStyle(view, out oldItem, arrowIndex, transparentBackground, transparentBorderBrush);
                        }

                        arrowIndex -= 1;
                        SetItemStyle(view, out newItem, arrowIndex, defaultBackground, defaultBorderBrush);
                        view.ScrollIntoView(view.Items[arrowIndex]);

                        // On reaching row 0 the cursor is parked at 1 with isFirstTime set. The
                        // next Down steps back to 0, clears row 0 and highlights row 1.
                        if (arrowIndex == 0)
                        {
                            isFirstTime = true;
                            arrowIndex++;
                        }

                        e.Handled = true;

                        break;

                    case Key.Right:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a key press is logged and swallowed so it does not leave the
                // handler.
                log.ErrorLog.ErrorFormat("PatientManagerControlsLibrary.Controls.PatientListControl.listView_PreviewKeyDown() " + ex);
            }
        }

        /// <summary>
        /// Containers last cleared and last highlighted by SetItemStyle; SelectionChanged resets
        /// both to transparent so the keyboard highlight disappears once the real selection moves.
        /// </summary>
        ListViewItem oldItem;
        ListViewItem newItem;

        /// <summary>
        /// ContainerFromIndex gives null for a row without a generated container, such as one
        /// scrolled out of a virtualized list. In that case item comes back null and nothing is
        /// restyled.
        /// </summary>
        private void SetItemStyle(ListView container, out ListViewItem item, int index, SolidColorBrush backgroundProperty, SolidColorBrush borderBrushProperty)
        {
            item = container.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
            if (item != null)
            {
                Style itemStyle = GetItemStyle(item, backgroundProperty, borderBrushProperty);
                item.Style = null;
                item.Style = itemStyle;
            }
        }

        private Style GetItemStyle(ListViewItem item, SolidColorBrush backgroundProperty, SolidColorBrush borderBrushProperty)
        {
            // A fresh Style is built for the container's current TargetType and reuses its
            // Resources; it has no BasedOn, so the old style's setters are not carried over. This
            // needs item.Style to be non-null. Every row styled here gets height 24, a 1-pixel top
            // and bottom margin and border, the given brushes, and the mouse-over trigger.
            Style newStyle = new Style(item.Style.TargetType)
            {
                Resources = item.Style.Resources,
                Setters =
                    {
                        new Setter(Control.BackgroundProperty, backgroundProperty),
                        new Setter(Control.BorderBrushProperty, borderBrushProperty),
                        new Setter(FrameworkElement.HeightProperty, (double)24),
                        new Setter(FrameworkElement.MarginProperty, new Thickness(0,1,0,1)),
                        new Setter(Control.BorderThicknessProperty, new Thickness(0,1,0,1))
                    },
                Triggers = 
                    {
                        GetTriggerIsMouseOver()
                    }
            };
            return newStyle;
        }

        private Trigger GetTriggerIsMouseOver()
        {
            // Hover shows the same white background and orange border as the keyboard highlight.
            Trigger trigger = new Trigger()
            {
                Property = IsMouseOverProperty,
                Value = true,
                Setters =
                { 
                    new Setter(Control.BackgroundProperty, Application.Current.Resources["_White"] as SolidColorBrush),     
                    new Setter(Control.BorderBrushProperty, Application.Current.Resources["_Orange"] as SolidColorBrush)     
                }
            };
            return trigger;
        }
        #endregion PatientList on Key Down Event

        #region Mouse Right button Down

        private void listView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview event keeps right-button presses from reaching the rows, so a
            // right-click does not change the selection.
            e.Handled = true;
        }

        #endregion Mouse Right button Down

        #region List view's SelectionChanged Event

        /// <summary>
        /// Arguments of the last forwarded change; a rollback reads its RemovedItems to know what
        /// to reselect.
        /// </summary>
        private SelectionChangedEventArgs _oldSelectionChangedEventArgs;
        /// <summary>
        /// Forwarded changes since the last Reset; a value of 1 means there was no earlier
        /// selection, so a rollback clears the selection instead of restoring one.
        /// </summary>
        private int noOfSelectionChangedEvents;
        /// <summary>
        /// View model's ActivePatient as it was before the last forwarded change.
        /// </summary>
        private Patient oldActivePatient;

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (log.ErrorLog.IsDebugEnabled)
            {
                log.ErrorLog.DebugFormat("PatientListControl.listView_SelectionChanged: _isRollback {0}, noOfSelectionChangedEvents {1}", _isRollback, noOfSelectionChangedEvents);
            }

            // Rollback path: it undoes the last forwarded change and returns without forwarding
            // anything.
            if (_isRollback)
            {
                _isRollback = false;

                if (noOfSelectionChangedEvents == 1)
                {
                    // ignore this event, deselect current patient
                    listView.SelectionChanged -= listView_SelectionChanged;
                    listView.SelectedItem = null;
                    listView.SelectionChanged += listView_SelectionChanged;

                    // decease count
                    noOfSelectionChangedEvents--;

                    // set undo
                    if (oldActivePatient == null)
                    {
                        // A Patient with ID 0 stands in for "no active patient" when there was
                        // none before.
                        _viewModel.ActivePatient = new Patient() { ID = 0 };
                    }
                    else
                    {
                        _viewModel.ActivePatient = oldActivePatient;
                    }
                    return;
                }
                else if (_oldSelectionChangedEventArgs.AddedItems.Count >= 0)
                {
                    // If the undone change replaced patient A with B, RemovedItems holds A, so A
                    // is reselected and becomes ActivePatient. If nothing was removed, the
                    // selection is cleared and ActivePatient becomes the ID 0 placeholder.
                    if (_oldSelectionChangedEventArgs.RemovedItems.Count == 0 || _oldSelectionChangedEventArgs.RemovedItems.Count == 1)
                    {
                        // ignore this event, select the previousley removed patient
                        // deselect current selection

                        listView.SelectionChanged -= listView_SelectionChanged;
                        listView.SelectedItem =
                            _oldSelectionChangedEventArgs.RemovedItems.Count == 0 ? null : _oldSelectionChangedEventArgs.RemovedItems[0];
                        listView.SelectionChanged += listView_SelectionChanged;

                        // set selected patient
                        if (listView.SelectedItem != null)
                        {
                            _viewModel.ActivePatient = (Patient)listView.SelectedItem;
                        }
                        else
                        {
                            _viewModel.ActivePatient = new Patient() { ID = 0 };
                        }
                    }
                    else if (_oldSelectionChangedEventArgs.RemovedItems.Count > 1)
                    {
                        // When several rows had been removed, the selection is just cleared and
                        // ActivePatient is left as it is.
                        listView.SelectionChanged -= listView_SelectionChanged;
                        listView.SelectedItems.Clear();
                        listView.SelectionChanged += listView_SelectionChanged;
                    }
                }

                return;
            }

            

            // State is recorded before any filtering below, so even changes that are not forwarded
            // count for a later rollback.
            _viewModel = DataContext as PatientListControlViewModel;
            noOfSelectionChangedEvents++;
            oldActivePatient = _viewModel.ActivePatient;
            _oldSelectionChangedEventArgs = e;

            ListView lv = listView;
            if (lv == null)
            {
                return;
            }
            selectedIndex = lv.SelectedIndex;
            // The selection takes over the keyboard cursor, so the next Down starts from the
            // selected row.
            arrowIndex = selectedIndex;
            isFirstTime = false;

            // Both keyboard highlights are cleared once the selection changes.
            if (oldItem != null)
            {
                Style itemStyle = GetItemStyle(oldItem, transparentBackground, transparentBorderBrush);
                oldItem.Style = null;
                oldItem.Style = itemStyle;
            }
            if (newItem != null)
            {
                Style itemStyle = GetItemStyle(newItem, transparentBackground, transparentBorderBrush);
                newItem.Style = null;
                newItem.Style = itemStyle;
            }
            if (lv.SelectedItem != null)
            {
                lv.ScrollIntoView(lv.SelectedItem);
            }

            if (e.AddedItems.Count == 0 && e.RemovedItems.Count > 0 && !lv.Items.Contains(e.RemovedItems[0]))
            {
                // rows that left the list are no choice of the user
                return;
            }

            // The view model receives a copy, so later selection changes do not alter what it was
            // given.
            ObservableCollection<object> selectedItems = new ObservableCollection<object>();
            foreach (object item in lv.SelectedItems)
            {
                selectedItems.Add(item);
            }
            _viewModel.MouseLeftButtonDownAction(selectedItems);
        }

        #endregion List view's SelectionChanged Event

        #region List view's ScrollChanged Event

        private void listView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _viewModel = DataContext as PatientListControlViewModel;
            if (_viewModel != null)
            {
                // ScrollChanged also fires when extent or viewport size changes, so the offset is
                // passed on then as well.
                _viewModel.ScrollBarValueChangedAction(e.VerticalOffset);
            }
        }

        #endregion List view's ScrollChanged Event

        #region Search, Show All and Sort By Events

        private void PART_SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _viewModel = DataContext as PatientListControlViewModel;
            if (_viewModel != null)
            {
                // The text is read now and the view-model call is queued on the dispatcher. Each
                // keystroke queues its own call with its own text and runs after the current
                // text-change handling finishes.
                string searchText = PART_SearchTextBox.Text;
                Dispatcher.BeginInvoke(new Action(() => _viewModel.SearchTextChangedAction(searchText)));
            }
        }

        private void chkShowAllPatients_Click(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as PatientListControlViewModel;
            if (_viewModel == null)
            {
                return;
            }

            // IsChecked is compared with true, so a null state goes to the unchecked action.
            if (chkShowAllPatients.IsChecked == true)
            {
                _viewModel.ShowAllCheckBoxCheckedAction(chkShowAllPatients);
            }
            else
            {
                _viewModel.ShowAllCheckBoxUncheckedAction(chkShowAllPatients);
            }
        }

        private void cbSortBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel = DataContext as PatientListControlViewModel;
            if (_viewModel != null)
            {
                // The selection-change arguments of the combo box go to SortByDropDownOpenedAction
                // as they are.
                _viewModel.SortByDropDownOpenedAction(e);
            }
        }

        #endregion Search, Show All and Sort By Events

        #region Right Click Events

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The new thread only hands the whole body back to the UI dispatcher with a blocking
            // Invoke at DataBind priority, so all of the work below runs on the UI thread.
            Thread MyThread = new Thread(() =>
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(() =>
                    {
                        _viewModel = DataContext as PatientListControlViewModel;
                        if (_viewModel == null)
                        {
                            return;
                        }
                        if (!_isExecuted)
                        {
                            // All patients are loaded only on the first run for this control.
                            _viewModel.LoadAllPatients();
                            _isExecuted = true;
                        }

                        //check points for active patient
                        _viewModel.SetNoActivePatient();

                        // The view model's _selectedPatients is refilled with every patient in
                        // Patients, creating it first if null.
                        if (_viewModel._selectedPatients == null)
                        {
                            _viewModel._selectedPatients = new ObservableCollection<object>();
                        }

                        _viewModel._selectedPatients.Clear();
                        foreach (Patient patient in _viewModel.Patients)
                        {
                            _viewModel._selectedPatients.Add(patient);
                        }

                        // sender is the element that holds this command binding; rows are selected
                        // only when that element is a ListView, and the resulting selection change
                        // goes through listView_SelectionChanged as usual.
                        ListView listViewForPatient = sender as ListView;
                        if (listViewForPatient != null)
                        {
                            listViewForPatient.SelectAll();
                        }
                    }));
                });
            MyThread.Start();
        }

        #endregion Right Click Events

        /// <summary>
        /// The drag is allowed, then a column that came out narrower than MIN_WIDTH is set back:
        /// dragging a column down to 40 leaves it at 60. Thumbs not templated by a
        /// GridViewColumnHeader are ignored.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb lvHeaderThumb = e.OriginalSource as Thumb;
            GridViewColumnHeader gcHeader = lvHeaderThumb.TemplatedParent as GridViewColumnHeader;

            if (gcHeader != null && gcHeader.Column.ActualWidth < MIN_WIDTH)
            {
                gcHeader.Column.Width = MIN_WIDTH;
            }
        }
    }
}
