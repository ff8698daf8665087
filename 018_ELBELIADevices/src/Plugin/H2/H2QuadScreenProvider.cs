/*
 * Supplies the quad views shown for an H2 grain gage and adjusts the default quad layout for
 * subsample collection. The view list is built lazily on first access of QuadViews and cached
 * until Cleanup, which cleans up each view and drops the cache so the next access rebuilds it. The
 * service provider used for the developer mode check comes from the preview callbacks, so one of
 * them must run before QuadViews is first read.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2.ViewModels;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins.Quad;
using ELBELIA.Plugins.Services;
using GalaSoft.MvvmLight;

namespace ELBELIA.Devices.Plugin.H2
{
    using ELBELIA.Alta.Properties;

    public class H2QuadScreenProvider : IQuadViewProvider, ICleanup, IDisposable
    {
        /// <summary>
        /// Cache for QuadViews; null means not yet built.
        /// </summary>
        private IReadOnlyList<IQuadView> _quadViews;
        private IApplicationServiceProvider _serviceProvider;

        public const string RealTimeDataQuadName = "RealTimeWeightData";

        public H2QuadScreenProvider(H2GrainGage h2)
        {
            H2 = h2;
        }

        public H2GrainGage H2 { get; }

        public void Dispose()
        {
            Cleanup();
        }

        public void Cleanup()
        {
            if (_quadViews != null)
            {
                foreach (var item in _quadViews)
                {
                    (item as ICleanup)?.Cleanup();
                }
            }
            _quadViews = null;
        }

        public IReadOnlyList<IQuadView> QuadViews => _quadViews ?? (_quadViews = CreateQuadViews());

        public void OnPreviewLoadQuadSetup(QuadSetup quadSetup, bool isDefault, IApplicationServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            // Only a default setup in subsample mode is changed, placing cycle data in quad 1 and
            // real-time weight in quad 2.
            if (isDefault && H2.CollectionMode == CollectionMode.Subsample)
            {
                quadSetup.Quad1Mode = CycleDataQuadViewModel.QuadViewName;
                quadSetup.Quad2Mode = RealTimeDataQuadName;
            }
        }

        public void OnLoadQuadScreen(IQuadViewHost<IQuadView> host)
        {
        }

        public void OnPreviewRequestQuadViews(IApplicationServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        private IReadOnlyList<IQuadView> CreateQuadViews()
        {
            var toReturn = new List<IQuadView>();

            var rtvm = new QuadView<RealTimeDataView>(ButtonIcons.Weight, RealTimeDataQuadName, Resource.RealTimeWeightQuadName, true, NavigationOrder.Second)
            {
                ViewModelType = typeof(ViewModels.RealTimeWeightDataViewModel)
            };
            toReturn.Add(rtvm);

            // The cycle data view appears in subsample mode or when more than one subsample is
            // allowed.
            if (H2.CollectionMode == CollectionMode.Subsample || H2.MaxSubSampleCount > 1)
            {
                var cvm = new CycleDataQuadViewModel();
                toReturn.Add(cvm);
            }

            // The ECU emulator view is added only when the application settings enable developer
            // mode.
            if (ReservedApplicationSettings.GetDeveloperModeEnabled(_serviceProvider.GetService<IApplicationSettingsProvider>()))
            {
                var ecu = new EcuEmulatorQuadView();
                toReturn.Add(ecu);
            }

            return toReturn;
        }
    }

    internal class EcuEmulatorQuadView: QuadView<EcuEmulatorView>
    {
        public EcuEmulatorQuadView(): base(ButtonIcons.Settings, "ecu", Resource.EcuEmulatorQuadView_EcuEmulatorQuadView_ECU_Emulator, true, NavigationOrder.Second)
        {
            ViewModelType = typeof(EcuEmulatorViewModel);
        }
    }
}
