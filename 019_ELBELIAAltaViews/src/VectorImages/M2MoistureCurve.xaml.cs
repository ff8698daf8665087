/*
 * A user control with one bindable string property, TypeText, that XAML can set or bind; its
 * constructor loads the control's markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELBELIA.Alta.Views.VectorImages
{
    public partial class M2MoistureCurve : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered without metadata, so TypeText reads null until it is set, and a change runs
        /// no callback.
        /// </summary>
        public static readonly DependencyProperty TypeTextProperty = DependencyProperty.Register(
            nameof(TypeText), typeof(string), typeof(M2MoistureCurve));

        public string TypeText
        {
            get { return (string)GetValue(TypeTextProperty); }
            set { SetValue(TypeTextProperty, value); }
        }

        public M2MoistureCurve()
        {
            InitializeComponent();
        }
    }
}
