/*
 * Shows harvest plot rows as two side-by-side list views: identifier columns on the left grid and
 * trait columns on the right grid. When a view model is bound, the view subscribes to
 * ListViewPayload messages and, once per binding, broadcasts a "LoadListViewColumns" notification.
 * Each payload that arrives rebuilds both column sets. Every column gets its own template
 * selector, which builds and caches a TextBlock bound to a PlotDataProxy indexer. Scroll handlers
 * copy each list's vertical offset to the other so the two halves stay row-aligned, and a
 * selection in the left list scrolls it into view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ELBELIA.Alta.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Messaging;
using DorneBex.Core;
using JS.Common.Units;
using System.Windows.Controls.Primitives;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Mvvm.Notification;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ELBELIA.Alta.Views;

/// <summary>
/// Interaction logic for HarvestListView.xaml
/// </summary>
[AutoView(typeof(ListViewViewModel))]
public partial class HarvestListView : UserControl,
    DorneBex.Mvvm.IView<ListViewViewModel>, DorneBex.Mvvm.IView,
    DorneBex.Wpf.IWinView<ListViewViewModel>, DorneBex.Wpf.IWinView
{
    #region Fields

    /// <summary>
    /// True once the column request has been sent for the current binding, so a rebind to the same
    /// view does not ask again. OnViewModelUnbound clears it so the next binding requests columns
    /// afresh.
    /// </summary>
    private bool _columnsLoaded;
    #endregion Fields

    #region Constructors

    public HarvestListView()
    {
      InitializeComponent();

      // The user cannot drag trait columns into a new order. The right grid keeps the order built
      // by LoadTraitColumns.
      _rightGridView.AllowsColumnReorder = false;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Gets a plot identifier value and plot sequence number for display
    /// </summary>
    /// <param name="proxy"></param>
    /// <returns></returns>
    public static string GetProxyInfo(PlotDataProxy proxy)
    {
      // A proxy with a key gives range, row and sequence number; for example, range 3, row 7 and
      // sequence 12 give "3, 7 seq: 12" with invariant formatting. A proxy without a key uses the
      // resource format string with only the sequence number. A null proxy yields null.
      return proxy == null
          ? null
          : proxy.PlotKey != null
              ? string.Format(System.Globalization.CultureInfo.InvariantCulture,
                  "{0}, {1} seq: {2}", proxy.PlotKey.PlotRange, proxy.PlotKey.PlotRow, proxy.SequenceNumber)
              : string.Format(System.Globalization.CultureInfo.InvariantCulture,
                  Properties.Resource.UnknownPlotKeySeq_Parameter_HarvestListView_GetProxyInfo, proxy.SequenceNumber);
      }


      #region GetDescendants

      /// <summary>
      /// This method will return the first visual descendant of an element
      /// </summary>
      /// <param name="element">Element which we want to find descendants of</param>
      /// <param name="type">Type to search for</param>
      /// <returns>A descendant of the provided element</returns>
    public Visual GetDescendantByType(Visual element, Type type)
    {
      if (element == null)
      {
        return null;
      }

      // The match is on the exact runtime type, so subclasses of the requested type are not
      // returned.
      if (element.GetType() == type)
      {
        return element;
      }

      Visual foundElement = null;

      if (element is FrameworkElement frameworkElement)
      {
        // Applying the template expands a control whose template has not been built yet, so its
        // template parts exist as visual children before the search counts them.
        frameworkElement.ApplyTemplate();
      }

      // The search is depth-first in child order and stops at the first match. When nothing
      // matches, foundElement stays null and the method returns null.
      int childCount = VisualTreeHelper.GetChildrenCount(element);
      for (int i = 0; i < childCount; i++)
      {
        Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
        foundElement = GetDescendantByType(visual, type);

        if (foundElement != null)
        {
          break;
        }
      }
      return foundElement;
    }

      #endregion GetDescendants

      #region LoadListView

      /// <summary>
      /// On the UI thread the action runs inline. On any other thread it is queued at Background
      /// priority, and Dispatcher.Invoke blocks the caller until the action has run.
      /// </summary>
      private void RunSafe(Action action)
      {
        if (CheckAccess())
        {
          action();
        }
        else
        {
          // Invoke is synchronous, so when RunSafe returns, the columns have already been rebuilt.
          Dispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.Background);
        }
      }

      #region LoadIdentifierColumns

      [System.ComponentModel.Localizable(false)]
      private void LoadIdentifierColumns(IList<Map.Identifier> identifiers)
      {
        if (identifiers == null)
        {
          return;
        }

        // GridView columns belong to the UI thread, so the whole rebuild is marshalled there.
        RunSafe(() =>
        {
          // Existing columns are dropped first, so each payload replaces the identifier set rather
          // than appending to it.
          _leftGridView.Columns.Clear();
          foreach (var item in identifiers)
          {
            IdentifierColumn col = new IdentifierColumn(item) { Header = item.DisplayName };
            // Each column gets its own selector instance, because every selector caches one
            // template bound to one identifier. The implicit TextBlock style from resources styles
            // each cell; FindResource throws if no such resource exists.
            col.CellTemplateSelector = new IdentifierTemplateCreator(item,
                (Style)FindResource(typeof(TextBlock)));
            _leftGridView.Columns.Add(col);
          }
        });
      }

      #endregion IdentifierColumns

      #region LoadTraitColumns

      [System.ComponentModel.Localizable(false)]
      private void LoadTraitColumns(Dictionary<Map.Trait, Storage.Map.RepetitiveId> traits, Devices.DeviceProperties.Units displayUnits)
    {
      if (traits == null)
      {
        return;
      }

      RunSafe(() =>
      {
        // The trait columns are replaced as a whole, in the dictionary's enumeration order.
        _rightGridView.Columns.Clear();

        // One builder is reused for every header and cleared after each column. For example, a
        // display name "Yield" with no repetition and a short unit "t/ha" gives the header "Yield
        // (t/ha)".
        var text = new System.Text.StringBuilder();
        foreach (var (trait, repId) in traits)
        {
          // The display units chosen in the payload select which unit label the header shows.
          // Metric picks MetricUnit, and any other value picks EnglishUnit.
          Unit unit = displayUnits == Devices.DeviceProperties.Units.Metric ? trait.MetricUnit : trait.EnglishUnit;
          text.Append(trait.DisplayName);
          // A repetition id is appended after a colon only when it is not IsNone, so non-repeated
          // traits keep a plain name.
          if (!repId.IsNone)
            text.Append($":{repId}");
          // The unit suffix is omitted when its short text is empty or whitespace, which avoids
          // empty parentheses.
          if (!string.IsNullOrWhiteSpace(unit.ShortDisplay))
            text.Append($" ({unit.ShortDisplay})");

          // This initializer header replaces the Trait.Name header that the TraitColumn
          // constructor sets.
          TraitColumn col = new TraitColumn(trait) { Header = text.ToString() };
          col.CellTemplateSelector = new TraitTemplateCreator(trait, repId,
              (Style)FindResource(typeof(TextBlock)));


          _rightGridView.Columns.Add(col);
          // The builder is cleared after each column, so the next header does not carry over this
          // trait's text.
          text.Clear();
        }
      });
      }

      #endregion TraitColumns

      #endregion LoadListView

    #endregion Methods

      /// <summary>
      /// Builds the cell template for one identifier column and hands the same template to every
      /// row after the first.
      /// </summary>
      public class IdentifierTemplateCreator : DataTemplateSelector
      {
        #region Fields

        private readonly Map.Identifier _identifier;
        private readonly Style _style;
        /// <summary>
        /// Null until the first PlotDataProxy row is seen. After that, SelectTemplate returns this
        /// template for every item without checking its type.
        /// </summary>
        private DataTemplate _template;

        #endregion Fields

        #region Constructors

        public IdentifierTemplateCreator(Map.Identifier identifier, Style style)
        {
          _identifier = identifier;
          _style = style;
        }
      #endregion Constructors

      #region Methods

      [System.ComponentModel.Localizable(false)]
      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
        if (_template is not null)
        {
          return _template;
        }
        else if (item is PlotDataProxy)
        {
          // The template is a horizontal StackPanel holding one TextBlock, built in code because
          // the column set is only known at runtime.
          DataTemplate dt = new DataTemplate { DataType = typeof(PlotDataProxy) };
          FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel))
          {
            Name = "myComboFactory"
          };
          factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

          FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
          // The path "[name]" binds through the PlotDataProxy indexer, using the key produced by
          // GetIndexerName for this identifier.
          text.SetBinding(TextBlock.TextProperty, new Binding($"[{PlotDataProxy.GetIndexerName(_identifier)}]"));
          text.SetValue(StyleProperty, _style);

          factory.AppendChild(text);

          dt.VisualTree = factory;
          _template = dt;
          return dt;
        }

        // An item that is not a PlotDataProxy gets no template, and nothing is cached, so a later
        // proxy row can still build one.
        return null;
      }

        #endregion Methods
      }

      /// <summary>
      /// Works like IdentifierTemplateCreator, but binds a trait/repetition pair and formats date
      /// values.
      /// </summary>
      public class TraitTemplateCreator : DataTemplateSelector
      {
        #region Fields

        private readonly Storage.Map.RepetitiveId _repId;
        private readonly Style _style;
        private readonly Map.Trait _trait;
        private DataTemplate _template;

        #endregion Fields

        #region Constructors

        public TraitTemplateCreator(Map.Trait trait, Storage.Map.RepetitiveId repId, Style style)
        {
          _trait = trait;
          _repId = repId;
          _style = style;
        }
      #endregion Constructors

      #region Methods

      [System.ComponentModel.Localizable(false)]
      public override DataTemplate SelectTemplate(object item, DependencyObject container)
      {
        if (_template is not null)
        {
          return _template;
        }
        else if (item is PlotDataProxy)
        {
          DataTemplate dt = new DataTemplate { DataType = typeof(PlotDataProxy) };
            
          FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel))
          {
            Name = "myTraitFactory"
          };
          factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

          FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
          
          // The indexer key combines the trait and its repetition id, so each repetition of the
          // same trait reads its own value.
          var binding = new Binding($"[{PlotDataProxy.GetIndexerName(_trait, _repId)}]");
          // For date traits, the current culture's short date pattern is read once, when the
          // template is built, and then reused for every row.
          if (_trait.DataType == Map.DataType.Date)
          {
              binding.StringFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
          }
          
          text.SetBinding(TextBlock.TextProperty, binding);
          text.SetValue(StyleProperty, _style);

          factory.AppendChild(text);

          dt.VisualTree = factory;
          // Caching the template means all rows share one template instance, which avoids
          // rebuilding the factory tree for each cell.
          _template = dt;
          return dt;
        }

        return null;
      }

      #endregion Methods
    }

      /// <summary>
      /// The view model passed to BindViewModel. When it is null, the ViewModel property falls back
      /// to a cast of DataContext.
      /// </summary>
      private ELBELIA.Alta.ViewModels.ListViewViewModel _boundViewModel = null!;

      #region IView binding infrastructure

      /// <summary>
      /// Gets bound view model
      /// </summary>
      public ELBELIA.Alta.ViewModels.ListViewViewModel ViewModel => (_boundViewModel ?? SafeCastDataContext())!;

      /// <summary>
      /// Gets bound view model as base type
      /// </summary>
      DorneBex.Mvvm.ViewModel.IViewModel DorneBex.Mvvm.IView.ViewModel =>
          (DorneBex.Mvvm.ViewModel.IViewModel)ViewModel;

      /// <summary>
      /// Binds specified view model
      /// </summary>
      /// <remarks>
      /// This is the 'friendlier' version of the base IView interface implementation.
      /// The autoview framework should be able to use this method over the base variant.
      /// </remarks>
      public void BindViewModel(ELBELIA.Alta.ViewModels.ListViewViewModel viewModel)
      {
        // The previous view model, whether explicitly bound or only set as DataContext, is
        // detached before the new one is attached. This stops its events and messages from
        // reaching this view.
        if (ViewModel != null)
        {
          ViewModel.Disposed -= WhenViewModelDisposed;
          ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
          OnViewModelUnbound(ViewModel);
        }

        // DataContext is a dependency property and must be set on the UI thread. Off-thread calls
        // are marshalled with a synchronous Invoke.
        if (Dispatcher.CheckAccess())
        {
          _boundViewModel = viewModel;
          DataContext = viewModel;
          if (viewModel != null)
          {
            viewModel.Disposed += WhenViewModelDisposed;
            viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            OnViewModelBound(viewModel);
          }
      }
      else
      {
        // Does the same work as the branch above, but on the UI thread. The caller waits until the
        // binding has finished.
        Dispatcher.Invoke(() =>
        {
          _boundViewModel = viewModel;
          DataContext = viewModel;
          if (viewModel != null)
          {
            viewModel.Disposed += WhenViewModelDisposed;
            viewModel.PropertyChanged += WhenViewModelPropertyChanged;
            OnViewModelBound(viewModel);
          }
        });
      }
    }

      /// <summary>
      /// Safely casts the DataContext as the required view model type
      /// </summary>
      private ELBELIA.Alta.ViewModels.ListViewViewModel SafeCastDataContext()
      {
        // DataContext can only be read on the UI thread, so off-thread reads are marshalled with a
        // synchronous Invoke.
        if (Dispatcher.CheckAccess())
        {
          return DataContext as ELBELIA.Alta.ViewModels.ListViewViewModel;
        }

        return Dispatcher.Invoke(() => DataContext as ELBELIA.Alta.ViewModels.ListViewViewModel);
      }

      /// <summary>
      /// Explicit IView implementation (implementation based off ViewModel type).
      /// </summary>
      void DorneBex.Mvvm.IView.BindViewModel(DorneBex.Mvvm.ViewModel.IViewModel viewModel)
      {
        // The cast throws InvalidCastException for a non-null view model of another type. A null
        // value passes through and clears the binding.
        BindViewModel((ELBELIA.Alta.ViewModels.ListViewViewModel)viewModel);
      }

      /// <summary>
      /// Listens for bound view model disposed event to respond appropriately.
      /// </summary>
      private void WhenViewModelDisposed(object? sender, EventArgs e)
      {
        // Events from senders of any other type are ignored.
        var vm = sender as ELBELIA.Alta.ViewModels.ListViewViewModel;
        if (vm is null) return;

        // Detaching here keeps a disposed view model from keeping this handler, and the unbound
        // step stops payload messages and resets the column flag.
        vm.Disposed -= WhenViewModelDisposed;
        OnViewModelUnbound(vm);
      }

      /// <summary>
      /// Listens for notifications from bound view models.
      /// Easier than using the PropertyChanged event.
      /// </summary>
      private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        var vm = sender as ELBELIA.Alta.ViewModels.ListViewViewModel;
      }

      /// <summary>
      /// Do any work needed when a view model is bound to the view.
      /// </summary>
      private void OnViewModelBound(ELBELIA.Alta.ViewModels.ListViewViewModel viewModel)
      {

        // Payload messages carry the column definitions, so the view has to be registered before
        // it sends the request below that triggers them.
        WeakReferenceMessenger.Default.RegisterSafe<GenericMessage<Messaging.ListViewPayload>>
          (this, OnPayloadReceived);

        // The notification is sent only once per binding. The flag is set after the send, so a
        // payload that arrives during the send is still handled by the registration above.
        if (!_columnsLoaded)
        {
          WeakReferenceMessenger.Default.Send<NotificationMessage>(new("LoadListViewColumns"));
          _columnsLoaded = true;
        }

        // After a rebind, the selected row is brought back into view. The null checks cover a bind
        // that happens before the XAML parts exist.
        RunSafe(() =>
        {
          if (_leftListView is not null && _leftListView.SelectedItem is not null)
          {
            _leftListView.ScrollIntoView(_leftListView.SelectedItem);
          }
        });
      }

    /// <summary>
    /// Do any work needed when a view model is unbound from the view.
    /// </summary>
    private void OnViewModelUnbound(ELBELIA.Alta.ViewModels.ListViewViewModel viewModel)
    {
      // After unbinding, payloads meant for another binding no longer rebuild this view's columns.
      WeakReferenceMessenger.Default.Unregister<GenericMessage<Messaging.ListViewPayload>>(this);
      // Reset so the next OnViewModelBound asks for columns again.
      _columnsLoaded = false;
    }

    #endregion IView binding infrastructure

    #region IWinView

    /// <summary>
    /// These explicit IWinView members forward each size, layout, state and event member straight
    /// to the UserControl base, adding no behaviour of their own.
    /// </summary>
    double DorneBex.Wpf.IWinView.ActualHeight => base.ActualHeight;

    double DorneBex.Wpf.IWinView.ActualWidth => base.ActualWidth;

    double DorneBex.Wpf.IWinView.Height
    {
      get => base.Height;
      set => base.Height = value;
    }

    HorizontalAlignment DorneBex.Wpf.IWinView.HorizontalAlignment
    {
      get => base.HorizontalAlignment;
      set => base.HorizontalAlignment = value;
    }

    bool DorneBex.Wpf.IWinView.IsFocused => base.IsFocused;

    bool DorneBex.Wpf.IWinView.IsVisible => base.IsVisible;

    Thickness DorneBex.Wpf.IWinView.Margin
    {
      get => base.Margin;
      set => base.Margin = value;
    }

    double DorneBex.Wpf.IWinView.MaxHeight
    {
      get => base.MaxHeight;
      set => base.MaxHeight = value;
    }

    double DorneBex.Wpf.IWinView.MaxWidth
    {
      get => base.MaxWidth;
      set => base.MaxWidth = value;
    }

    double DorneBex.Wpf.IWinView.MinHeight
    {
      get => base.MinHeight;
      set => base.MinHeight = value;
    }

    double DorneBex.Wpf.IWinView.MinWidth
    {
      get => base.MinWidth;
      set => base.MinWidth = value;
    }

    object DorneBex.Wpf.IWinView.Tag
    {
      get => base.Tag;
      set => base.Tag = value;
    }

    VerticalAlignment DorneBex.Wpf.IWinView.VerticalAlignment
    {
      get => base.VerticalAlignment;
      set => base.VerticalAlignment = value;
    }

    Visibility DorneBex.Wpf.IWinView.Visibility
    {
      get => base.Visibility;
      set => base.Visibility = value;
    }

    double DorneBex.Wpf.IWinView.Width
    {
      get => base.Width;
      set => base.Width = value;
    }

    bool DorneBex.Wpf.IWinView.IsLoaded => base.IsLoaded;

    event DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.DataContextChanged
    {
      add => base.DataContextChanged += value;
      remove => base.DataContextChanged -= value;
    }

    event DependencyPropertyChangedEventHandler DorneBex.Wpf.IWinView.IsVisibleChanged
    {
      add => base.IsVisibleChanged += value;
      remove => base.IsVisibleChanged -= value;
    }

    event MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseDown
    {
      add => base.MouseDown += value;
      remove => base.MouseDown -= value;
    }

    event MouseButtonEventHandler DorneBex.Wpf.IWinView.MouseUp
    {
      add => base.MouseUp += value;
      remove => base.MouseUp -= value;
    }

    event RoutedEventHandler DorneBex.Wpf.IWinView.Loaded
    {
      add => base.Loaded += value;
      remove => base.Loaded -= value;
    }

    #endregion IWinView

    #region Events & EventHandlers

    /// <summary>
    /// The left list drives the right one: its vertical offset is copied across, and the horizontal
    /// offset is left alone. Both ScrollViewers are found fresh on each call by walking the visual
    /// tree.
    /// </summary>
    private void OnLeftHarvestScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (GetDescendantByType(_rightListView, typeof(ScrollViewer)) is ScrollViewer tsv &&
          GetDescendantByType(_leftListView, typeof(ScrollViewer)) is ScrollViewer hsv)
      {
        // The tolerance check stops a loop. Setting the right offset raises the right list's
        // ScrollChanged, and that handler finds the offsets already equal and does nothing.
        if ((Math.Abs(tsv.VerticalOffset - hsv.VerticalOffset)) > double.Epsilon)
        {
          tsv.ScrollToVerticalOffset(hsv.VerticalOffset);
        }
      }
    }

    /// <summary>
    /// Null messages or payloads are ignored. A null column list inside the payload only skips that
    /// side.
    /// </summary>
    private void OnPayloadReceived(object recipient, GenericMessage<ListViewPayload> message)
    {
      if (message is not null && message.Content is not null)
      {
        RunSafe(() =>
        {
          // The trait columns are built before the identifier columns. The nested RunSafe calls
          // run inline because this lambda is already on the UI thread.
          LoadTraitColumns(message.Content.TraitColumns, message.Content.DisplayUnits);
          LoadIdentifierColumns(message.Content.IdentifierColumns);
        });
      }
    }

    /// <summary>
    /// Mirrors OnLeftHarvestScrollChanged in the opposite direction, so scrolling either list moves
    /// the other.
    /// </summary>
    private void OnRightHarvestScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (GetDescendantByType(_leftListView, typeof(ScrollViewer)) is ScrollViewer hsv &&
          GetDescendantByType(_rightListView, typeof(ScrollViewer)) is ScrollViewer tsv)
      {
        if (Math.Abs(hsv.VerticalOffset - tsv.VerticalOffset) > double.Epsilon)
        {
          hsv.ScrollToVerticalOffset(tsv.VerticalOffset);
        }
      }
    }

    /// <summary>
    /// Only the left list's selection is used. Once it scrolls, the right list follows through the
    /// scroll synchronisation handlers.
    /// </summary>
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (_leftListView.SelectedItem is not null)
      {
        if (_leftListView.SelectedItem is PlotDataProxy proxy)
        {
          Trace.TraceInformation("Scrolling into view: " + GetProxyInfo(proxy));
        }
        // Scrolling happens for any selected item, and the trace line is written only when the
        // item is a PlotDataProxy.
        _leftListView.ScrollIntoView(_leftListView.SelectedItem);
      }
    }

    #endregion Events & EventHandlers
  }

  /// <summary>
  /// A TraitColumn is a GridViewColumn that contains additional information about the trait
  /// that it will be displaying.
  /// </summary>
  public class TraitColumn : GridViewColumn
  {
    /// <summary>
    /// The header defaults to the trait name. LoadTraitColumns replaces it with a header that
    /// includes the repetition and unit.
    /// </summary>
    public TraitColumn(Map.Trait trait)
    {
      Trait = trait;
      Header = Trait.Name;
    }

    /// <summary>
    /// Gets the trait of the TraitColumn
    /// </summary>
    public Map.Trait Trait { get; }

    /// <summary>
    /// Gets the icon of the trait, as the trait icon provider draws it.
    /// </summary>
    public object Icon => TraitIconProvider.Instance?.CreateIcon(Trait.Name);

    /// <summary>
    /// Gets the brush of the trait's colour.
    /// </summary>
    public Brush TraitColor => new SolidColorBrush(TraitIconProvider.Instance?.GetTraitColor(Trait) ?? Colors.DimGray);
  }

  /// <summary>
  /// An Identifier Column is a GridViewColumn that contains additional information about the identifier that
  /// it will be displaying.
  /// </summary>
  public class IdentifierColumn : GridViewColumn
  {

    /// <summary>
    /// Only stores the identifier. The header is set by whoever creates the column.
    /// </summary>
    public IdentifierColumn(Map.Identifier identifier)
    {
      Id = identifier;
    }

    /// <summary>
    /// The identifier of the Identifier Column.
    /// </summary>
    public Map.Identifier Id { get; }
  }
