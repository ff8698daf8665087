namespace ELBELIA.Alta.Views {
    
    
    /// <summary>
    /// CombineObservationLightbox
    /// </summary>
    [DorneBex.Core.AutoViewAttribute(typeof(ELBELIA.Alta.ViewModels.CombineObservationsViewModel))]
    public partial class CombineObservationLightbox : System.Windows.Controls.UserControl, DorneBex.Mvvm.IView<ELBELIA.Alta.ViewModels.CombineObservationsViewModel>, DorneBex.Mvvm.IView, DorneBex.Wpf.IWinView<ELBELIA.Alta.ViewModels.CombineObservationsViewModel>, DorneBex.Wpf.IWinView {
        
        private System.Windows.FrameworkElement _first;
        
        private bool _firstFocused;
        
        private System.Windows.Controls.Orientation _orientation;
        
        private bool _showingQuickNotes;
        
        
        /// <summary>
        /// CombineObservationLightbox Constructor
        /// </summary>
        public CombineObservationLightbox() {
            this.InitializeComponent();
            // Register for the notification service.
            DorneBex.Mvvm.Notification.WeakReferenceMessengerExtensions.RegisterSafe<DorneBex.Mvvm.Notification.NotificationMessage<ELBELIA.Alta.Messaging.TraitInputValidation>>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, this, new CommunityToolkit.Mvvm.Messaging.MessageHandler<object, DorneBex.Mvvm.Notification.NotificationMessage<ELBELIA.Alta.Messaging.TraitInputValidation>>(this.HandleTraitNotification));
            this.Unloaded += this.OnUnload;
        }
        
        private static System.Collections.Generic.List<T> FindVisualChildren<T>(System.Windows.DependencyObject obj) where T : System.Windows.DependencyObject {
            System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
            for (int i = 0; (i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj)); i++) {
                System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                T childAsT;
                if ((child != null)) {
                    childAsT = child as T;
                    if ((childAsT != null)) {
                        list.Add(childAsT);
                    }
                    else {
                        System.Collections.Generic.List<T> returnedList = CombineObservationLightbox.FindVisualChildren<T>(child);
                        if ((returnedList != null)) {
                            list.AddRange(returnedList);
                        }
                    }
                }
            }
            return list;
        }
        
        protected void OnObservationMouseDown(object sender, System.Windows.RoutedEventArgs args) {
            System.Windows.FrameworkElement element = sender as System.Windows.FrameworkElement;
            if ((element != null)) {
                ELBELIA.Alta.ViewModels.CombineObservationViewModel observationVM = (element.DataContext as ELBELIA.Alta.ViewModels.CombineObservationViewModel);
                if ((((observationVM != null) 
                            && (observationVM.HasFocus == false)) 
                            && (observationVM.Focus() == true))) {
                    args.Handled = true;
                }
                args.Handled = true;
            }
        }
        
        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            System.Windows.Controls.Orientation orientation = (((this.ActualWidth + 10) 
                        > this.ActualHeight) 
                        ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical);
            if ((orientation != this._orientation)) {
                this.ChangeOrientation(orientation);
            }
        }
        
        private void AddChild(System.Windows.Controls.Panel panel, System.Windows.FrameworkElement control) {
            System.Windows.Controls.Panel parentPanel = (control.Parent as System.Windows.Controls.Panel);
            if ((parentPanel != null)) {
                parentPanel.Children.Remove(control);
            }
            if ((panel.Children.Contains(control) == false)) {
                panel.Children.Add(control);
            }
        }
        
        private void ChangeOrientation(System.Windows.Controls.Orientation orientation) {
            this.Loaded -= this.WhenViewLoads;
            this._orientation = orientation;
            this.MainGrid.Children.Clear();
            this.MainGrid.ColumnDefinitions.Clear();
            this.MainGrid.RowDefinitions.Clear();
            switch (orientation) {
                case System.Windows.Controls.Orientation.Horizontal:
                    this.SetupHorizontalOrientation();
                    return;
                case System.Windows.Controls.Orientation.Vertical:
                    this.SetupVerticalOrientation();
                    return;
                default:
                    throw new System.ArgumentOutOfRangeException("orientation", orientation, null);
            }
        }
        
        private void HandleTraitNotification(object recipient, DorneBex.Mvvm.Notification.NotificationMessage<ELBELIA.Alta.Messaging.TraitInputValidation> message) {
            if ((message.Notification == "ResetTraitFocus")) {
                this.Dispatcher.Invoke(() => {
                    this.OnLoad(this, null);
                });
                return;
            }
            if ((message.Notification != "TraitInputValidation")) {
                return;
            }
            if (message.Content.Handled) {
                return;
            }
            message.Content.Handled = true;
            ELBELIA.Alta.Messaging.TraitInputValidation requestObject = message.Content;
            if (requestObject.MoveFocus) {
                System.Windows.UIElement element = (System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement);
                if (((element != null) 
                            && (element is System.Windows.Controls.TextBox))) {
                    if (element.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next))) {
                        element = (System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement);
                        if (((element is System.Windows.Controls.TextBox) == false)) {
                            message.Content.ReachedEnd = true;
                        }
                    }
                    else {
                        System.Collections.Generic.List<System.Windows.Controls.TextBox> textBoxes = CombineObservationLightbox.FindVisualChildren<System.Windows.Controls.TextBox>(this.CombineObservations);
                        bool found = false;
                        foreach (System.Windows.Controls.TextBox textBox in textBoxes) {
                            if (found) {
                                textBox.Focus();
                                break;
                            }
                            if ((textBox.Text == requestObject.TraitValue)) {
                                found = true;
                            }
                            if ((textBox == element)) {
                                found = true;
                            }
                        }
                    }
                }
                else {
                    message.Content.ReachedEnd = true;
                }
            }
        }
        
        private void OnEditorGotFocus(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.TextBox ctl = (sender as System.Windows.Controls.TextBox);
            if ((ctl != null)) {
                ctl.SelectAll();
            }
        }
        
        private async void OnItemLoaded(object sender, System.Windows.RoutedEventArgs e) {
            if (this._firstFocused) {
                return;
            }
            System.Windows.FrameworkElement element = (sender as System.Windows.FrameworkElement);
            if ((element != null)) {
                element.Focus();
                if ((element.IsVisible == false)) {
                    return;
                }
                this._firstFocused = true;
                this._first = element;
                if (((System.Windows.Input.Keyboard.FocusedElement == null) 
                            || (object.Equals(System.Windows.Input.Keyboard.FocusedElement, this._first) == false))) {
                    await System.Threading.Tasks.Task.Delay(80);
                    if (((System.Windows.Input.Keyboard.FocusedElement == null) 
                                || (object.Equals(System.Windows.Input.Keyboard.FocusedElement, this._first) == false))) {
                        if ((element.Focus() == false)) {
                            System.Windows.Input.Keyboard.Focus(this._first);
                        }
                    }
                }
            }
        }
        
        [System.ComponentModel.LocalizableAttribute(false)]
        private void OnLoad(object sender, System.Windows.RoutedEventArgs e) {
            this.CombineObservationScrollViewer.ScrollToTop();
            if (((this._first != null) 
                        && (this._first.IsVisible == true))) {
                this._first.Focus();
            }
        }
        
        private void OnSelectedPlotChanged(object sender, ELBELIA.Alta.ViewModels.Spatial.PlotSelectedEventArgs e) {
            this.CombineObservationScrollViewer?.ScrollToTop();
        }
        
        private void OnUnload(object sender, System.Windows.RoutedEventArgs e) {
            this._firstFocused = false;
            this._first = null;
        }
        
        private void SetupHorizontalOrientation() {
            System.Windows.Controls.ColumnDefinition leftNotesColumn = new System.Windows.Controls.ColumnDefinition();
            System.Windows.Controls.ColumnDefinition centerNotesColumn = new System.Windows.Controls.ColumnDefinition();
            System.Windows.Controls.ColumnDefinition rightNotesColumn = new System.Windows.Controls.ColumnDefinition();
            leftNotesColumn.Width = new System.Windows.GridLength(1.25, System.Windows.GridUnitType.Star);
            centerNotesColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
            rightNotesColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            rightNotesColumn.MinWidth = 290;
            this.MainGrid.ColumnDefinitions.Add(leftNotesColumn);
            this.MainGrid.ColumnDefinitions.Add(centerNotesColumn);
            this.MainGrid.ColumnDefinitions.Add(rightNotesColumn);
            this.AddChild(this.MainGrid, this.SpatialControls);
            this.AddChild(this.MainGrid, this.VerticalSeparators);
            this.AddChild(this.MainGrid, this.NotesControls);
            this.AddChild(this.NotesControls, this.PositionSelectorControls);
            this.AddChild(this.NotesControls, this.HorizontalSeparator1);
            this.AddChild(this.NotesControls, this.CombineObservationControls);
            this.AddChild(this.NotesControls, this.HorizontalSeparators);
            this.HorizontalSeparators.Effect = null;
            this.AddChild(this.NotesControls, this.QuickNotePanel);
        }
        
        private void SetupVerticalOrientation() {
            System.Windows.Controls.RowDefinition topGridRow = new System.Windows.Controls.RowDefinition();
            System.Windows.Controls.RowDefinition middleRow = new System.Windows.Controls.RowDefinition();
            System.Windows.Controls.RowDefinition bottomRow = new System.Windows.Controls.RowDefinition();
            topGridRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
            middleRow.Height = new System.Windows.GridLength(0.6, System.Windows.GridUnitType.Star);
            middleRow.MinHeight = 180;
            bottomRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            this.MainGrid.RowDefinitions.Add(topGridRow);
            this.MainGrid.RowDefinitions.Add(middleRow);
            this.MainGrid.RowDefinitions.Add(bottomRow);
            // Try to dynamically size the notes
            if (((this.CombineObservations.ActualHeight > 0) 
                        && !((this.CombineObservations.ActualHeight - 10) > this.SpatialControls.ActualHeight))) {
                // When the controls get smaller we want the notes still visible
                this.MainGrid.RowDefinitions[1].Height = new System.Windows.GridLength((this.CombineObservations.ActualHeight + 18));
            }
            this.AddChild(this.MainGrid, this.SpatialControls);
            System.Windows.Controls.Grid.SetRow(this.SpatialControls, 2);
            this.NotesControls.Children.Clear();
            // Central grid
            System.Windows.Controls.Grid centralGrid = new System.Windows.Controls.Grid();
            System.Windows.Controls.Grid.SetRow(centralGrid, 1);
            ELBELIA.Alta.ViewModels.CombineObservationsViewModel viewModel = (this.DataContext as ELBELIA.Alta.ViewModels.CombineObservationsViewModel);
            System.Windows.Controls.ColumnDefinition leftCenterColumn = new System.Windows.Controls.ColumnDefinition();
            centralGrid.ColumnDefinitions.Add(leftCenterColumn);
            if (((viewModel == null) 
                        || (viewModel.AutomaticEntryEnabled == false))) {
                System.Windows.Controls.ColumnDefinition separatorCenterColumn = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition rightCenterColumn = new System.Windows.Controls.ColumnDefinition();
                separatorCenterColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                rightCenterColumn.Width = new System.Windows.GridLength(0.8, System.Windows.GridUnitType.Star);
                centralGrid.ColumnDefinitions.Add(separatorCenterColumn);
                centralGrid.ColumnDefinitions.Add(rightCenterColumn);
                this._showingQuickNotes = true;
            }
            else {
                this._showingQuickNotes = false;
            }
            // Explicitly set the user's saved column size preference
            if (((viewModel != null) 
                        && (centralGrid.ColumnDefinitions.Count == 3))) {
                centralGrid.ColumnDefinitions[0].SetBinding(System.Windows.Controls.ColumnDefinition.WidthProperty, "CombineObservationGridLength");
            }
            this.HorizontalSeparators.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            this.HorizontalSeparators.Effect = new System.Windows.Media.Effects.DropShadowEffect {Direction = -90, ShadowDepth = 1};
            System.Windows.Controls.Grid.SetColumnSpan(this.HorizontalSeparators, 3);
            this.AddChild(this.MainGrid, this.PositionSelectorControls);
            this.AddChild(this.MainGrid, this.HorizontalSeparator1);
            this.AddChild(centralGrid, this.HorizontalSeparators);
            this.PositionSelectorControls.Margin = new System.Windows.Thickness(5);
            this.AddChild(centralGrid, this.CombineObservationControls);
            if (((viewModel == null) 
                        || (viewModel.AutomaticEntryEnabled == false))) {
                this.AddChild(centralGrid, this.VerticalSeparators);
                this.AddChild(centralGrid, this.QuickNotePanel);
                System.Windows.Controls.Grid.SetColumn(this.VerticalSeparators, 1);
                System.Windows.Controls.Grid.SetColumn(this.QuickNotePanel, 2);
            }
            this.MainGrid.Children.Add(centralGrid);
            this.Loaded += this.WhenViewLoads;
        }
        
        private void WhenViewLoads(object sender, System.Windows.RoutedEventArgs e) {
            this.MainGrid.RowDefinitions[1].Height = new System.Windows.GridLength((this.CombineObservations.ActualHeight + 10));
            ELBELIA.Alta.ViewModels.CombineObservationsViewModel viewModel = (this.DataContext as ELBELIA.Alta.ViewModels.CombineObservationsViewModel);
            if (((viewModel == null) 
                        || (viewModel.AutomaticEntryEnabled == false))) {
                if ((this._showingQuickNotes == false)) {
                    // user has switched to manual, we need to change the orientation
                    this.ChangeOrientation(System.Windows.Controls.Orientation.Vertical);
                }
            }
            else {
                if (this._showingQuickNotes) {
                    // user has switched to automatic, we need to change the orientation
                    this.ChangeOrientation(System.Windows.Controls.Orientation.Vertical);
                }
            }
        }

        public ELBELIA.Alta.ViewModels.CombineObservationsViewModel ViewModel {
            get {
                return this._boundViewModel ?? this.SafeCastDataContext();
            }
        }
        DorneBex.Mvvm.ViewModel.IViewModel DorneBex.Mvvm.IView.ViewModel {
            get {
                return this.ViewModel;
            }
        }
        
        private ELBELIA.Alta.ViewModels.CombineObservationsViewModel _boundViewModel;

        public void BindViewModel(ELBELIA.Alta.ViewModels.CombineObservationsViewModel viewModel) {
            if (this.ViewModel != null) {
                this.ViewModel.Disposed -= this.WhenViewModelDisposed;
                this.ViewModel.PropertyChanged -= this.WhenViewModelPropertyChanged;
            }
            if (this.Dispatcher.CheckAccess()) {
                this._boundViewModel = viewModel;
                // Set the DataContext as well for standard data binding.
                this.DataContext = viewModel;
                if (viewModel != null) {
                    viewModel.Disposed += this.WhenViewModelDisposed;
                    viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
                }
            }
            else {
                this.Dispatcher.Invoke(() => {
                    this._boundViewModel = viewModel;
                    // Set the DataContext as well for standard data binding.
                    this.DataContext = viewModel;
                    if (viewModel != null) {
                        viewModel.Disposed += this.WhenViewModelDisposed;
                        viewModel.PropertyChanged += this.WhenViewModelPropertyChanged;
                    }
                });
            }
        }
        
        private ELBELIA.Alta.ViewModels.CombineObservationsViewModel SafeCastDataContext() {
            if (this.Dispatcher.CheckAccess()) {
                return (this.DataContext as ELBELIA.Alta.ViewModels.CombineObservationsViewModel);
            }
            else {
                return (this.Dispatcher.Invoke(() => (this.DataContext as ELBELIA.Alta.ViewModels.CombineObservationsViewModel)));
            }
        }
        
        void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel viewModel) {
            this.BindViewModel(((ELBELIA.Alta.ViewModels.CombineObservationsViewModel)(viewModel)));
        }
        
        private void WhenViewModelDisposed(object sender, System.EventArgs e) {
            ELBELIA.Alta.ViewModels.CombineObservationsViewModel viewModel = (sender as ELBELIA.Alta.ViewModels.CombineObservationsViewModel);
            if ((viewModel == null)) {
                return;
            }
            viewModel.Disposed -= this.WhenViewModelDisposed;
        }
        
        private void WhenViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            ELBELIA.Alta.ViewModels.CombineObservationsViewModel viewModel = (sender as ELBELIA.Alta.ViewModels.CombineObservationsViewModel);
        }
        double DorneBex.Wpf.IWinView.ActualHeight {
            get {
                return this.ActualHeight;
            }
        }

        double DorneBex.Wpf.IWinView.ActualWidth {
            get {
                return this.ActualWidth;
            }
        }

        double DorneBex.Wpf.IWinView.Height {
            get {
                return this.Height;
            }
            set {
                this.Height = value;
            }
        }

        System.Windows.HorizontalAlignment DorneBex.Wpf.IWinView.HorizontalAlignment {
            get {
                return this.HorizontalAlignment;
            }
            set {
                this.HorizontalAlignment = value;
            }
        }

        bool DorneBex.Wpf.IWinView.IsFocused {
            get {
                return this.IsFocused;
            }
        }

        bool DorneBex.Wpf.IWinView.IsVisible {
            get {
                return this.IsVisible;
            }
        }

        System.Windows.Thickness DorneBex.Wpf.IWinView.Margin {
            get {
                return this.Margin;
            }
            set {
                this.Margin = value;
            }
        }

        double DorneBex.Wpf.IWinView.MaxHeight {
            get {
                return this.MaxHeight;
            }
            set {
                this.MaxHeight = value;
            }
        }

        double DorneBex.Wpf.IWinView.MaxWidth {
            get {
                return this.MaxWidth;
            }
            set {
                this.MaxWidth = value;
            }
        }

        double DorneBex.Wpf.IWinView.MinHeight {
            get {
                return this.MinHeight;
            }
            set {
                this.MinHeight = value;
            }
        }

        double DorneBex.Wpf.IWinView.MinWidth {
            get {
                return this.MinWidth;
            }
            set {
                this.MinWidth = value;
            }
        }

        object DorneBex.Wpf.IWinView.Tag {
            get {
                return this.Tag;
            }
            set {
                this.Tag = value;
            }
        }

        System.Windows.VerticalAlignment DorneBex.Wpf.IWinView.VerticalAlignment {
            get {
                return this.VerticalAlignment;
            }
            set {
                this.VerticalAlignment = value;
            }
        }

        System.Windows.Visibility DorneBex.Wpf.IWinView.Visibility {
            get {
                return this.Visibility;
            }
            set {
                this.Visibility = value;
            }
        }

        double DorneBex.Wpf.IWinView.Width {
            get {
                return this.Width;
            }
            set {
                this.Width = value;
            }
        }

        bool DorneBex.Wpf.IWinView.IsLoaded {
            get {
                return this.IsLoaded;
            }
        }

        event System.Windows.DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.DataContextChanged {
            add {
                base.DataContextChanged += value;
            }
            remove {
                this.DataContextChanged -= value;
            }
        }

        event System.Windows.DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.IsVisibleChanged {
            add {
                this.IsVisibleChanged += value;
            }
            remove {
                this.IsVisibleChanged -= value;
            }
        }

        event System.Windows.Input.MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseDown {
            add {
                this.MouseDown += value;
            }
            remove {
                this.MouseDown -= value;
            }
        }

        event System.Windows.Input.MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseUp {
            add {
                this.MouseUp += value;
            }
            remove {
                this.MouseUp -= value;
            }
        }

        event System.Windows.RoutedEventHandler DorneBex.Wpf.IWinView.Loaded {
            add {
                this.Loaded += value;
            }
            remove {
                this.Loaded -= value;
            }
        }
    }
}
