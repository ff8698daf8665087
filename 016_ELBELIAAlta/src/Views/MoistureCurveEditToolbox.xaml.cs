namespace ELBELIA.Alta.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using ELBELIA.Alta.ViewModels;
    using Color = System.Windows.Media.Color;
    using SelectionMode = System.Windows.Controls.SelectionMode;

    /// <summary>
    /// Interaction logic for MoistureCurveEditToolbox.xaml
    /// </summary>
    public partial class MoistureCurveEditToolbox : UserControl, IView
    {
        #region Fields
        /// <summary>
        /// Keep track of constituent columns to add and remove from list view.
        /// </summary>
        private readonly Dictionary<string, GridViewColumn> _constituentColumns;

        /// <summary>
        /// Selected state background color of tab button.
        /// </summary>
        private SolidColorBrush _selectedBrush = new SolidColorBrush(Color.FromRgb(217, 224, 33));

        /// <summary>
        /// Unselected state background color of tab button.
        /// </summary>
        private SolidColorBrush _unselectedBrush = new SolidColorBrush(Color.FromRgb(230, 231, 232));
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the MoistureCurveEditToolbox class.
        /// </summary>
        public MoistureCurveEditToolbox()
        {
            // InitializeComponent must run first so GridView, the fades and the tab buttons exist
            // before any column work below touches them.
            this.InitializeComponent();

            // Keyed by constituent name, so each name maps to at most one column; a duplicate name
            // in the view model still yields a single column.
            this._constituentColumns = new Dictionary<string, GridViewColumn>();
            // Returns early when DataContext is not yet a MoistureCurveEditViewModel, so columns
            // appear here only if the context is already set when the constructor runs.
            this.InvalidateConstituents();

            // Reads DataContext once; a view model assigned after construction is never subscribed
            // to here, and its constituent changes would not add or remove columns.
            MoistureCurveEditViewModel viewModel = this.DataContext as MoistureCurveEditViewModel;
            if (viewModel != null)
            {
                viewModel.Constituents.CollectionChanged +=
                    this.OnConstituentsChanged;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The OnConstituentsChanged handler will update the columns that appear in
        /// the list view section of the UI.
        /// </summary>
        /// <param name="sender">Constituents list as object</param>
        /// <param name="e">Event args</param>
        private void OnConstituentsChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Any kind of change, including Reset, triggers a full resync against the current list
            // rather than using the items carried in e.
            this.InvalidateConstituents();
        }

        /// <summary>
        /// Synchronizes the constituent columns of the sample list with the
        /// constituents of the view model.
        /// </summary>
        private void InvalidateConstituents()
        {
            // Missing view model or null constituent list leaves the existing columns untouched
            // rather than clearing them.
            var viewModel = this.DataContext as MoistureCurveEditViewModel;
            if (viewModel == null || viewModel.Constituents == null)
            {
                return;
            }

            // Remove all columns not in the new constituent list.
            foreach (var column in this._constituentColumns
                .Where(p => !viewModel.Constituents.Contains(p.Key))
                .ToArray())
            {
                // ToArray above snapshots the matches so removing from the dictionary does not
                // break the enumeration.
                this._constituentColumns.Remove(column.Key);
                this.GridView.Columns.Remove(column.Value);
            }

            // Add all columns not present.
            foreach (var constituent in viewModel.Constituents
                .Where(c => !this._constituentColumns.ContainsKey(c)))
            {
                // The binding path indexes ConstituentData by the constituent name, e.g. "Protein"
                // binds to ConstituentData[Protein], so a name containing ] or other path syntax
                // would change the path.
                var column = new GridViewColumn
                             {
                                 DisplayMemberBinding = new System.Windows.Data.Binding($"ConstituentData[{constituent}]")
                             };

                var header = new GridViewColumnHeader();
                // The header text takes the header's own foreground when created and trims with an
                // ellipsis when the column is narrow.
                var content = new TextBlock
                                    {
                                        Text = constituent,
                                        Foreground = header.Foreground,
                                        Padding = new Thickness(2,0,2,0),
                                        Margin = new Thickness(1),
                                        TextTrimming = TextTrimming.CharacterEllipsis,
                                    };

                header.Content = content;
                column.Header = header;

                // Dictionary and GridView are updated together so the removal pass above can find
                // every column it added.
                this._constituentColumns.Add(constituent, column);
                this.GridView.Columns.Add(column);
            }

            // Runs after every resync so newly added columns get their visibility applied right
            // away.
            GridViewColumnVisibilityManager.UpdateGridView(this.GridView);
        }

        /// <summary>
        /// On the event that the scroll viewer inside the list view section
        /// is changed, hide and toggle the gradients on it's upper and lower
        /// portions.
        /// </summary>
        /// <param name="sender">Sender as object</param>
        /// <param name="e">Scrolling changed</param>
        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.ToggleGradients(sender as ScrollViewer);
        }

        /// <summary>
        /// Hide the gradients on the upper or lower portions of the scroll
        /// viewer if the standard is met.
        /// </summary>
        /// <param name="sViewer">Scroll viewer UI component</param>
        private void ToggleGradients(ScrollViewer sViewer)
        {
            if (sViewer != null)
            {
                // Hides the bottom fade only when scrolled to the very end, i.e. offset equals
                // ScrollableHeight.
                this.BottomFade.Visibility = Math.Abs(sViewer.VerticalOffset - sViewer.ScrollableHeight) < double.Epsilon
                    ? Visibility.Hidden
                    : Visibility.Visible;
                // Lifts the bottom fade above a visible horizontal scrollbar; the gap is the
                // control height minus the viewport height, e.g. 300 - 283 gives a bottom margin
                // of 17.
                this.BottomFade.Margin = sViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible
                    ? new Thickness(0,0,0, (sViewer.ActualHeight - sViewer.ViewportHeight))
                    : new Thickness(0);
                // Any offset below one pixel counts as being at the top.
                this.TopFade.Visibility = sViewer.VerticalOffset < 1 ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Toggle the gradients of the list view's scroll viewer if the
        /// standard is met.
        /// </summary>
        /// <param name="sender">Scroll viewer UI component</param>
        /// <param name="e">On load</param>
        private void ScrollViewerLoaded(object sender, RoutedEventArgs e)
        {
            this.ToggleGradients(sender as ScrollViewer);
        }

        /// <summary>
        /// Only update the list view if its width changed by more than 2 pixels.
        /// </summary>
        /// <param name="sender">List view UI component.</param>
        /// <param name="e">On size changed event</param>
        private void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Width changes of 2 pixels or less are ignored to avoid recomputing columns on
                // small layout jitter.
                if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) > 2)
                {
                    GridViewColumnVisibilityManager.UpdateGridView(
                        this.GridView,
                        (sender as FrameworkElement)?.ActualWidth);
                }
            }
        }

        /// <summary>
        /// Update the list view columns once the list view has loaded.
        /// </summary>
        /// <param name="sender">List view</param>
        /// <param name="e">Event args</param>
        private void ListViewLoaded(object sender, RoutedEventArgs e)
        {
            GridViewColumnVisibilityManager.UpdateGridView(this.GridView);
        }

        /// <summary>
        /// Filters typed calibration temperature text: digits always pass, one leading minus and
        /// one decimal separator are allowed.
        /// </summary>
        private void PreviewCalibrationTempText(object sender, TextCompositionEventArgs e)
        {
            // Reject empty input.
            if (string.IsNullOrWhiteSpace(e.Text))
            {
                e.Handled = true;
                return;
            }

            // Cast throws if the event source is not a TextBox.
            TextBox tb = (TextBox)e.Source;
            // Handled set to true blocks the character; anything other than all-digit text starts
            // out blocked.
            e.Handled = !e.Text.All(char.IsNumber);

            if (e.Handled && e.Text == "-")
            {
                // A minus is accepted only at caret position 0 and only if the text holds no minus
                // yet.
                if (string.IsNullOrWhiteSpace(tb.Text) || !tb.Text.Contains('-'))
                {
                    if (tb.CaretIndex == 0)
                    {
                        e.Handled = false;
                    }
                }
            }

            // The decimal separator follows the current culture, so "," is accepted instead of "."
            // under cultures that use it; only the first one is let through, at any caret
            // position.
            if (e.Handled && e.Text == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                if ((string.IsNullOrWhiteSpace(tb.Text) ||
                     !tb.Text.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)))
                {
                    e.Handled = false;
                }
            }
        }

        /// <summary>
        /// On the M2 Tab clicked by the user, show the M2 settings and
        /// highlight the M2 tab.
        /// </summary>
        /// <param name="sender">Tab button</param>
        /// <param name="e">UI on clicked routed event</param>
        private void OnM2TabClicked(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MoistureCurveEditViewModel;
            if (vm != null)
            {
                // Tab highlighting changes only when a view model is present, so button colours
                // stay in step with the settings actually shown.
                vm.ShowM2Settings();
                this.M2TabButton.Background = this._selectedBrush;
                this.EMTabButton.Background = this._unselectedBrush;
            }
        }

        /// <summary>
        /// When the EM tab has been clicked hide the M2 settings and
        /// highlight the EM tab.
        /// </summary>
        /// <param name="sender">The EM tab button</param>
        /// <param name="e">On EM tab clicked routed event</param>
        private void OnEMTabClicked(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as MoistureCurveEditViewModel;
            if (vm != null)
            {
                vm.HideM2Settings();
                this.M2TabButton.Background = this._unselectedBrush;
                this.EMTabButton.Background = this._selectedBrush;
            }
        }
        #endregion
    }
}
