/*
 * Code-behind for a cycle data item that exposes two bindable strings, ReferenceValue and Value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Devices.Plugin.H2.Views
{
    public partial class CycleDataItem : UserControl
    {
        public CycleDataItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both properties default to an empty string rather than null, so a binding that is never
        /// set still shows blank text.
        /// </summary>
        public static readonly DependencyProperty ReferenceValueProperty =
            DependencyProperty.Register("ReferenceValue", typeof(string), typeof(CycleDataItem), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(CycleDataItem), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue, so any extra logic belongs in
        /// property metadata.
        /// </summary>
        public string ReferenceValue
        {
            get { return (string) GetValue(ReferenceValueProperty); }
            set { SetValue(ReferenceValueProperty, value); }
        }

        public string Value
        {
            get { return (string) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
