/*
 * Only builds this element's visual content; it adds no other behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta.Views.Setup
{
    public partial class MoistureCurveList
    {
        public MoistureCurveList()
        {
            InitializeComponent();
        }

    }
}
