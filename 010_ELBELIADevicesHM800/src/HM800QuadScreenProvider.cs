/*
 * Supplies the quad screen views for an HM800 device. QuadViews builds the list on its first read
 * and caches it until Cleanup clears it. The runtime type of the device decides which views
 * appear: a real-time weight view for the listed single-gage, generic and mini types, and a cycle
 * data view for plot collectors that are in mass-flow mode or are sub-sample devices. When a
 * default setup is loaded for a mass-flow plot collector, quad 1 is pointed at the cycle data
 * view.
 */
namespace ELBELIA.Devices.HM800
{
    using System;
    using System.Collections.Generic;
    using Alta;
    using Alta.Views;
    using GalaSoft.MvvmLight;
    using Plugins.Quad;
    using Plugins.Services;
    using Alta.Properties;

    internal class HM800QuadScreenProvider : IQuadViewProvider, ICleanup, IDisposable
    {
        private readonly IHM800Device _hm800;
        private IReadOnlyList<IQuadView> _quadViews;

        public HM800QuadScreenProvider(IHM800Device hm800)
        {
            _hm800 = hm800;
        }

        public IReadOnlyList<IQuadView> QuadViews
        {
            // After Cleanup sets the field to null, the next read builds new view instances rather
            // than reusing the old ones.
            get { return _quadViews ?? (_quadViews = CreateQuadViews()); }
        }

        private IReadOnlyList<IQuadView> CreateQuadViews()
        {
            var quadViews = new List<IQuadView>();
            
            // A device that matches none of these types gets no weight view, so the returned list
            // can be empty.
            if (_hm800 is SingleH2 || _hm800 is SingleHiCap  ||_hm800 is SingleBdsHiCap ||_hm800 is Generic || _hm800 is GenericSubSampler  ||_hm800 is MiniH2)
            {
                var view = new QuadView<RealTimeDataView>(ButtonIcons.StrainGageFilled, "RealTimeWeightData", Resource.RealTimeWeightQuadName, true)
                           {
                               ViewModelType = typeof (RealTimeWeightDataViewModel)
                           };

                quadViews.Add(view);
            }
            

            // The cast is reached only after the is-check on the left of && passes. A sub-sample
            // device qualifies in any collection mode, but only if it is also a plot collector.
            if (_hm800 is IPlotCollector && (((IPlotCollector)_hm800).CollectionMode == CollectionMode.MassFlow || _hm800 is ISubSampleDevice))
            {
                quadViews.Add(new CycleDataQuadViewModel());
            }

            return quadViews;
        }

        public void OnPreviewLoadQuadSetup(QuadSetup quadSetup, bool isDefault, IApplicationServiceProvider serviceProvider)
        {
            // Non-default setups keep their own Quad1Mode, and non-mass-flow devices leave quad 1
            // untouched.
            if (isDefault && _hm800 is IPlotCollector && ((IPlotCollector) _hm800).CollectionMode == CollectionMode.MassFlow)
            {
                quadSetup.Quad1Mode = CycleDataQuadViewModel.QuadViewName;
            }
        }

        public void OnLoadQuadScreen(IQuadViewHost<IQuadView> host)
        {}

        public void OnPreviewRequestQuadViews(IApplicationServiceProvider serviceProvider)
        {}

        public void Dispose()
        {
            Cleanup();
        }

        public void Cleanup()
        {
            // Views that do not implement ICleanup are skipped. The list is dropped either way, so
            // a second Cleanup or Dispose finds null and does nothing.
            if (_quadViews != null)
            {
                foreach (var quadView in _quadViews)
                {
                    (quadView as ICleanup)?.Cleanup();
                }
            }

            _quadViews = null;
        }
    }
}
