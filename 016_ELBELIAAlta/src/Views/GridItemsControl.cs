/*
 * A Grid that builds its own children from ItemsSource. Each item gets a ContentPresenter placed
 * in the next column (Horizontal, the default) or the next row (Vertical), and one definition is
 * added per item. The layout is rebuilt only when ItemsSource is replaced, reading Orientation at
 * that moment; changes inside the collection are not observed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace ELBELIA.Alta.Views
{
    public class GridItemsControl:Grid
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GridItemsControl),
                                        new FrameworkPropertyMetadata(null, OnItemsSourceChangedCallback ));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register( "Orientation", typeof (Orientation), typeof (GridItemsControl),
                                         new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty,value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set
            {
                // Assigning null through this setter removes the local value instead of storing
                // null.
                if (value == null)
                {
                    ClearValue(ItemsSourceProperty);
                    return;
                }
                SetValue(ItemsSourceProperty, value);
            }
        }

        private static void OnItemsSourceChangedCallback( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ((GridItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
        }

        protected virtual void OnItemsSourceChanged( IEnumerable oldValue, IEnumerable newValue )
        {
            // Everything, including any children added by other means, is removed before
            // rebuilding; a null or empty source leaves an empty grid with no definitions.
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            Children.Clear();
            if (newValue == null) return;

            var count = 0;
            foreach (var item in newValue)
            {
                var p = new ContentPresenter { Content = item };
                Children.Add(p);

                if (Orientation == Orientation.Horizontal)
                {
                    SetColumn(p, count);
                }

                else
                {
                    SetRow(p, count);
                }
                p.Content = item;
                count++;
            }

            // Definitions are added after the count is known; default definitions are star-sized,
            // so 3 horizontal items get three equal columns indexed 0, 1 and 2.
            for (int i = 0; i < count; i++)
            {
                if (Orientation == Orientation.Horizontal )
                {
                    ColumnDefinitions.Add(new ColumnDefinition());                    
                }
                else
                {
                    RowDefinitions.Add(new RowDefinition());
                }
            }
        }
    }
}
