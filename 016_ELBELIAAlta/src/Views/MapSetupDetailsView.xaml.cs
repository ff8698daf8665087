/*
 * Hides a scroll viewer when it becomes narrower than 200 and shows it again once this control
 * grows back to the width it had at that moment. OnScrollViewerLoad has to run, normally from the
 * scroll viewer's load event, before any resize has an effect.
 */
using System.Windows;
using System.Windows.Controls;


namespace ELBELIA.Alta.Views
{

    public partial class MapSetupDetailsView : UserControl
    {
        #region Members
        /// <summary>
        /// Control width recorded at the moment the scroll viewer was hidden; zero until then, so
        /// before the first hide every resize leaves the viewer visible.
        /// </summary>
        private double _cutOff;
        private ScrollViewer _scrollViewer;
        #endregion



        #region Constructors
        public MapSetupDetailsView()
        {
            InitializeComponent();
        }

        public void OnScrollViewerLoad(object sender, System.EventArgs e)
        {
            _scrollViewer = sender as ScrollViewer;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (_scrollViewer != null)
            {
                // Example: the viewer is 180 wide while the control is 300, so 300 is recorded and
                // the viewer hides; at 290 it stays hidden, and at 310 it shows again.
                if (_scrollViewer.ActualWidth < 200 && _scrollViewer.Visibility == Visibility.Visible)
                {
                    _cutOff = ActualWidth;
                    _scrollViewer.Visibility = Visibility.Hidden;
                }
                else if (ActualWidth >= _cutOff)
                    _scrollViewer.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
