/*
 * Supplies the quad screen with one real-time data view for the double device, shown with the
 * dashboard icon in third navigation order and backed by RealTimeDoubleDataViewModel. Its quad
 * setup, screen load, view request and cleanup hooks do nothing.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Quad;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Class DoubleQuadViews.
    /// </summary>
    public class DoubleQuadViews : IQuadViewProvider
    {
        /// <summary>
        /// A new list and view object are created on each read, so callers never share an instance.
        /// </summary>
        public IReadOnlyList<IQuadView> QuadViews
        {
            get
            {
                return new List<IQuadView>
                           {
                               new QuadView<RealTimeDataView>(ButtonIcons.Dashboard, "realTime", ELBELIA.Alta.Properties.Resource.DoubleQuadViews_QuadViews_Real_Time_Data, true, NavigationOrder.Third)
                               {
                                   ViewModelType = typeof (RealTimeDoubleDataViewModel)
                               },
                           };
            }
        }

        public void OnPreviewLoadQuadSetup(QuadSetup quadSetup, bool isDefault, IApplicationServiceProvider serviceProvider)
        {
        }

        public void OnLoadQuadScreen(IQuadViewHost<IQuadView> host)
        {
        }

        public void OnPreviewRequestQuadViews(IApplicationServiceProvider serviceProvider)
        { }

        public void Cleanup()
        {

        }
    }
}
