/*
 * Shows one collection as a list box, a data grid or a data-entry form, and DisplayType picks
 * which template part is read. OnApplyTemplate looks up each named part and hooks both inner
 * selection controls to one handler, which re-raises SelectionChanged from this control. The
 * column, selection and form members then read or write those cached parts directly, so they work
 * only after the template has been applied. The form is read back as a string array and reset
 * through ClearForm.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ELBELIA.Alta.Views.Controls
{
    [Localizable(false)]
    [TemplatePart(Name = "ListBoxWrapper", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "DataGridWrapper", Type = typeof(ScrollViewer))]

    //DataTypes
    [TemplatePart(Name = "InnerDataGrid", Type = typeof(DataGrid))]
    [TemplatePart(Name = "InnerListbox", Type = typeof(ListBox))]
    [TemplatePart(Name = "Form", Type = typeof(ScrollViewer))]


    [TemplatePart(Name = "DateColumn", Type = typeof(DataGridTextColumn))]
    [TemplatePart(Name = "MapColumn", Type = typeof(DataGridTextColumn))]

    //Listbox  
    [TemplatePart(Name = "Item", Type = typeof(TextBlock))]

    //Form
    [TemplatePart(Name = "NameBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "DescriptionBox", Type = typeof(TextBox))]


    [TemplatePart(Name = "LengthBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PrecisionBox", Type = typeof(TextBox))]

    [TemplatePart(Name = "RepetativeBox", Type = typeof(TextBox))]

    [TemplatePart(Name = "checkBox1", Type = typeof(CheckBox))]
    [TemplatePart(Name = "checkBox2", Type = typeof(CheckBox))]
    [TemplatePart(Name = "checkBox3", Type = typeof(CheckBox))]
    [TemplatePart(Name = "checkBox4", Type = typeof(CheckBox))]

    public class ListControl : Control
    {
        /// <summary>
        /// Registered without metadata, so each property starts at its type's default and has no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty DataSortDirectionProperty = DependencyProperty.Register(nameof(DataSortDirection), typeof(ListControlSortDirection), typeof(ListControl));
        public static readonly DependencyProperty DisplayTypeProperty = DependencyProperty.Register(nameof(DisplayType), typeof(DisplayType), typeof(ListControl));
        /// <summary>
        /// The XAML loader and bindings write registered properties through SetValue directly, so
        /// logic in the CLR setters below runs only when a property is assigned from code.
        /// </summary>
        public static readonly DependencyProperty FirstColumnProperty = DependencyProperty.Register(nameof(FirstColumn), typeof(string), typeof(ListControl));
        public static readonly DependencyProperty FormDataProperty = DependencyProperty.Register(nameof(FormData), typeof(string[]), typeof(ListControl));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ListControl));

        public static readonly DependencyProperty SecondColumnProperty = DependencyProperty.Register(nameof(SecondColumn), typeof(string), typeof(ListControl));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(ListControl));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(ListControl));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IEnumerable), typeof(ListControl));

        //BaseTemplateParts
        private CheckBox _checkbox1;
        /// <summary>
        /// Each part field stays null until OnApplyTemplate runs, and also if the template lacks
        /// that name or holds another type there, because the lookups use as-casts.
        /// </summary>
        private CheckBox _checkbox2;
        private CheckBox _checkbox3;
        private CheckBox _checkbox4;
        private DataGrid _datagrid;
        private ScrollViewer _dataGridWrapper;
        private DataGridTextColumn _dateColumn;
        private TextBox _descriptionBox;
        private ScrollViewer _form;
        private TextBlock _item;
        private TextBox _lengthBox;
        private ListBox _listbox;
        private ScrollViewer _listBoxWrapper;
        private DataGridTextColumn _mapColumn;
        private TextBox _nameBox;
        private TextBox _precisionBox;
        private TextBox _repetativeBox;

        static ListControl()
        {
            // Points the default style lookup at this type, so the theme style keyed by
            // ListControl supplies the template that holds the named parts.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ListControl), new FrameworkPropertyMetadata(typeof(ListControl)));
        }

        public ListControl()
        {
            DefaultStyleKey = typeof(ListControl);
        }

        public ListControlSortDirection DataSortDirection
        {
            get
            {
                // The getter does not read the columns or any stored value.
                return ListControlSortDirection.MapNameA_Z;
            }

            // Each value changes the SortDirection of one column only and leaves the other column
            // as it was; any value other than the three named ones falls through to the date
            // column, descending.
            set
            {
                if (ListControlSortDirection.MapNameA_Z == value)
                    _mapColumn.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                else if (ListControlSortDirection.MapNameZ_A == value)
                    _mapColumn.SortDirection = System.ComponentModel.ListSortDirection.Descending;
                else if (ListControlSortDirection.HarvestDate_Old_New == value)
                    _dateColumn.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                else
                    _dateColumn.SortDirection = System.ComponentModel.ListSortDirection.Descending;
            }
        }

        public DisplayType DisplayType
        {
            get { return (DisplayType)GetValue(DisplayTypeProperty); }
            set { SetValue(DisplayTypeProperty, value); }
        }

        public string FirstColumn
        {
            get { return (string)GetValue(FirstColumnProperty); }
            // Builds a binding whose path is the given string and attaches it to the part for the
            // current DisplayType; a null value throws on its Length check.
            set
            {
                if (DisplayType == DisplayType.ListBox)
                {
                    // The list box path needs at least one character, while the data grid path
                    // needs two: "A" binds the item text but leaves the map column unchanged.
                    if (value.Length > 0)
                        _item.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(value));
                }
                else if (DisplayType == DisplayType.DataGrid)
                {
                    if (value.Length > 1)
                        _mapColumn.Binding = new System.Windows.Data.Binding(value);
                }
            }
        }

        public string[] FormData
        {
            get
            {
                // Each read builds a new array from the current text and check state of the form
                // parts.
                return buildFormArray();
            }
        }

        public IEnumerable ItemsSource
        {
            // Write-only: the collection is only stored in ItemsSourceProperty and can be read
            // back only through GetValue.
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string SecondColumn
        {
            get { return (string)GetValue(SecondColumnProperty); }
            set
            {
                // Only the data grid has a second column, so in list box or form mode the value is
                // ignored.
                if (DisplayType == DisplayType.DataGrid)
                {
                    if (value.Length > 1)
                        _dateColumn.Binding = new System.Windows.Data.Binding(value);
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                // Any DisplayType other than ListBox or Form, not only DataGrid, is routed to the
                // data grid.
                if (_displayType == "ListBox")
                    return _listbox.SelectedIndex;
                else if (_displayType == "Form")
                    return -1;
                else
                    return _datagrid.SelectedIndex;
            }
            set
            {
                if (_displayType == "ListBox")
                    _listbox.SelectedIndex = value;
                else if (_displayType == "Form")
                    return;
                else
                    _datagrid.SelectedIndex = value;
            }
        }

        public object SelectedItem
        {
            get
            {
                if (_displayType == "ListBox")
                    return _listbox.SelectedItem;
                else if (_displayType == "Form")
                    return null;
                else
                    return _datagrid.SelectedItem;
            }
            set
            {
                // The as-cast passes null for any value that is not a ListBoxItem, which clears
                // the list box selection.
                if (_displayType == "ListBox")
                    _listbox.SelectedItem = value as ListBoxItem;
                else if (_displayType == "Form")
                    return;
                else
                    _datagrid.SelectedItem = value;
            }
        }

        public IEnumerable SelectedItems
        {
            get
            {
                // Compares the enum directly, where the two members above compare its string form;
                // the branches match.
                if (DisplayType == DisplayType.ListBox)
                    return _listbox.SelectedItems;
                else if (DisplayType == DisplayType.Form)
                    return null;
                else
                    return _datagrid.SelectedItems;
            }

            set
            {
            }
        }

        /// <summary>
        /// Follows DisplayType, so the selection members below read and write the part that is shown.
        /// </summary>
        private string _displayType => DisplayType.ToString();

        /// <summary>
        /// Empties every form field and unchecks the four boxes; afterwards FormData returns empty
        /// strings in the text slots and "False" in slots 2 to 5.
        /// </summary>
        public void ClearForm()
        {
            _nameBox.Clear();
            _descriptionBox.Clear();
            _checkbox1.IsChecked = false;
            _checkbox2.IsChecked = false;
            _checkbox3.IsChecked = false;
            _checkbox4.IsChecked = false;
            _lengthBox.Clear();
            _precisionBox.Clear();
            _repetativeBox.Clear();
        }

        /// <summary>
        /// Inside this class this nested delegate hides the one in System.Windows.Controls, so
        /// handlers receive plain EventArgs and must cast to SelectionChangedEventArgs to reach the
        /// added or removed items.
        /// </summary>
        public delegate void SelectionChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised with this control as sender whenever either inner list box or data grid changes
        /// its selection.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Caches every named part and attaches the selection handler to both inner controls; the
        /// members above depend on this having run first.
        /// </summary>
        [Localizable(false)]
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _datagrid = GetTemplateChild("InnerDataGrid") as DataGrid;
            if (_datagrid != null)
            {
                _datagrid.Sorting += new DataGridSortingEventHandler(datagridSorting);
                _datagrid.SelectionChanged += _listbox_SelectionChanged;
            }

            _item = GetTemplateChild("Item") as TextBlock;
            _listbox = GetTemplateChild("InnerListbox") as ListBox;
            if (_listbox != null)
            {
                _listbox.SelectionChanged += _listbox_SelectionChanged;
                _datagrid = GetTemplateChild("InnerDataGrid") as DataGrid;
            }
            // The form part is looked up only when the data grid exists, so a template without
            // InnerDataGrid leaves _form null.
            if (_datagrid != null)
            {
                _form = GetTemplateChild("Form") as ScrollViewer;
            }
            _nameBox = GetTemplateChild("NameBox") as TextBox;
            _descriptionBox = GetTemplateChild("DescriptionBox") as TextBox;

            _lengthBox = GetTemplateChild("LengthBox") as TextBox;
            _precisionBox = GetTemplateChild("PrecisionBox") as TextBox;
            _repetativeBox = GetTemplateChild("RepetativeBox") as TextBox;

            _checkbox1 = GetTemplateChild("checkBox1") as CheckBox;
            _checkbox2 = GetTemplateChild("checkBox2") as CheckBox;
            _checkbox3 = GetTemplateChild("checkBox3") as CheckBox;
            _checkbox4 = GetTemplateChild("checkBox4") as CheckBox;

            _mapColumn = GetTemplateChild("MapColumn") as DataGridTextColumn;
            _dateColumn = GetTemplateChild("DateColumn") as DataGridTextColumn;

            _listBoxWrapper = GetTemplateChild("ListBoxWrapper") as ScrollViewer;
            _dataGridWrapper = GetTemplateChild("DataGridWrapper") as ScrollViewer;
        }

        private void _listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no subscribers the inner control's change is dropped.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        private string[] buildFormArray()
        {
            // Slots 0 and 1 hold name and description, 2 to 5 the four check boxes, and 6 to 8 the
            // length, precision and repetative boxes.
            string[] formArray = new string[10];

            formArray[0] = _nameBox.Text;
            formArray[1] = _descriptionBox.Text;
            // Value throws InvalidOperationException if a box is left in the indeterminate state;
            // otherwise bool.ToString gives "True" or "False".
            formArray[2] = _checkbox1.IsChecked.Value.ToString();
            formArray[3] = _checkbox2.IsChecked.Value.ToString();
            formArray[4] = _checkbox3.IsChecked.Value.ToString();
            formArray[5] = _checkbox4.IsChecked.Value.ToString();
            formArray[6] = _lengthBox.Text;
            formArray[7] = _precisionBox.Text;
            formArray[8] = _repetativeBox.Text;
            formArray[9] = _lengthBox.Text;
            return formArray;
        }

        private void datagridSorting(Object sender, DataGridSortingEventArgs e)
        {
        }
    }
}
