/*
 * A sidebar that keeps list item containers and the data objects stored in their Tag in step with
 * a single SelectedItem property. Containers register themselves the first time WhenItemLoaded
 * runs for an element inside them; from then on, selecting a container writes its Tag into
 * SelectedItem. Changing SelectedItem toggles IsSelected on the containers for the old and new
 * values. When the control loads or its visibility changes, the selected container is scrolled
 * into view.
 */
namespace ELBELIA.Alta.Views;

using ELBELIA.Alta.Core;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for QuadSidebarView.xaml
/// </summary>
public partial class QuadSidebarView : UserControl
{
    /// <summary>
    /// Container to Tag; acts as the set of registered containers, so each container gets the
    /// Selected handler attached once.
    /// </summary>
    private readonly Dictionary<ListBoxItem, object> _itemContainers = [];
    /// <summary>
    /// Reverse lookup from data object to container; a later container whose Tag is equal to an
    /// earlier one replaces it here.
    /// </summary>
    private readonly Dictionary<object, ListBoxItem> _itemsToContainers = [];

    public QuadSidebarView()
    {
        InitializeComponent();
        Loaded += OnLoad;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
        "ItemsSource", typeof(IEnumerable<object>), typeof(QuadSidebarView), new PropertyMetadata(null));

    public IEnumerable<object>? ItemsSource
    {
        get => (IEnumerable<object>?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        "SelectedItem", typeof(object), typeof(QuadSidebarView), new FrameworkPropertyMetadata(null, WhenPropertyChanged));

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
        "ItemTemplate", typeof(DataTemplate), typeof(QuadSidebarView), new PropertyMetadata(null));

    public DataTemplate? ItemTemplate
    {
        get => (DataTemplate?)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    private static void WhenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // SelectedItem is the only property registered with this callback, so the check just
        // routes it to the instance.
        if (e.Property.Equals(SelectedItemProperty))
        {
            ((QuadSidebarView)d).OnSelectedItemChanged(e.OldValue, e.NewValue);
        }
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        ScrollToSelectedItem();
    }

    private void OnLoad(object sender, RoutedEventArgs e)
    {
        ScrollToSelectedItem();
    }

    /// <summary>
    /// Values with no registered container are skipped; WhenItemLoaded applies the selection when
    /// such a container registers later.
    /// </summary>
    private void OnSelectedItemChanged(object? oldValue, object? newValue)
    {
        if (oldValue is not null && _itemsToContainers.ContainsKey(oldValue))
        {
            _itemsToContainers[oldValue].IsSelected = false;
        }

        if (newValue is not null && _itemsToContainers.ContainsKey(newValue))
        {
            _itemsToContainers[newValue].IsSelected = true;
        }
    }

    private void ScrollToSelectedItem()
    {
        if (SelectedItem is not null && _itemsToContainers.ContainsKey(SelectedItem))
        {
            _itemsToContainers[SelectedItem].BringIntoView();
        }
    }

    private void WhenItemLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element)
        {
            return;
        }

        ListBoxItem? item = element.FindParent<ListBoxItem>();

        if (item is null)
        {
            return;
        }

        // Loaded can fire again for the same element, for example after it is reloaded, so repeat
        // registrations return here.
        if (_itemContainers.ContainsKey(item))
        {
            return;
        }

        item.Selected += WhenItemSelected;
        // Tag must be non-null here: it becomes a dictionary key and Equals is called on it.
        _itemContainers.Add(item, item.Tag);
        _itemsToContainers[item.Tag] = item;

        if (item.Tag.Equals(SelectedItem))
        {
            item.IsSelected = true;
        }
    }

    private void WhenItemSelected(object sender, RoutedEventArgs e)
    {
        // Writing SelectedItem runs OnSelectedItemChanged, which clears IsSelected on the
        // previously selected container.
        SetValue(SelectedItemProperty, ((ListBoxItem)sender).Tag);
    }
}
