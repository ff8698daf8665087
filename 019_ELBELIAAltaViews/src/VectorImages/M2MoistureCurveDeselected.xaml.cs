/*
 * A user control with the same bindable TypeText string, registered separately with this type as
 * its owner; its constructor loads the control's markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class M2MoistureCurveDeselected : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// No default metadata is given, so the value starts as null and the getter's cast returns
        /// null.
        /// </summary>
        public static readonly DependencyProperty TypeTextProperty = DependencyProperty.Register(
            nameof(TypeText), typeof(string), typeof(M2MoistureCurveDeselected));

        public string TypeText
        {
            get { return (string)GetValue(TypeTextProperty); }
            set { SetValue(TypeTextProperty, value); }
        }

        public M2MoistureCurveDeselected()
        {
            InitializeComponent();
        }
    }
}
