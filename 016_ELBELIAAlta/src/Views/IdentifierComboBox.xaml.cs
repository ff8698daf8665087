using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views
{
    public partial class IdentifierComboBox : ComboBox
    {
        public IdentifierComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the literal name "HeaderText" with no matching CLR wrapper, so it is
        /// only reachable through GetValue, SetValue or XAML.
        /// </summary>
        public static DependencyProperty HeaderTextProperty = DependencyProperty.Register(
            "HeaderText",
            typeof(string),
            typeof(IdentifierComboBox)
        );

        /// <summary>
        /// No metadata is given, so IdentifierName and SelectedText both default to null.
        /// </summary>
        public static DependencyProperty IdentifierNameProperty = DependencyProperty.Register(
            nameof(IdentifierName),
            typeof(string),
            typeof(IdentifierComboBox)
        );

        public static DependencyProperty SelectedTextProperty = DependencyProperty.Register(
            nameof(SelectedText),
            typeof(string),
            typeof(IdentifierComboBox)
        );

        /// <summary>
        /// The name that will be used to mark this component.
        /// </summary>
        public string IdentifierName
        {
            get => (string)GetValue(IdentifierNameProperty);
            set => SetValue(IdentifierNameProperty, value);
        }

        /// <summary>
        /// The text displayed by this component when an item is not selected.
        /// </summary>
        public string SelectedText
        {
            get => (string)GetValue(SelectedTextProperty);
            set => SetValue(SelectedTextProperty, value);
        }
    }
}
