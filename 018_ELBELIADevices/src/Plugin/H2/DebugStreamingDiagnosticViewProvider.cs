/*
 * Supplies a Debug diagnostics page for the kernel streaming command it is given. Every read of
 * View builds a new DebugStreamingDiagnosticViewModel over that command and binds it to a fresh
 * view from the view factory. Each view model is kept so that Cleanup can release every one
 * created.
 */
namespace ELBELIA.Devices.Plugin.H2
{
    using ViewModels;
    using Views;
    using Alta.Properties;
    using VCG.Commands;
    using Alta.Views;
    using Plugins.Services;
    using System.Collections.Generic;

    public class DebugStreamingDiagnosticViewProvider
        : DiagnosticViewProvider
    {
        private readonly Tpdo4KernelCommand _module;
        private readonly IViewFactory _viewFactory;
        private readonly List<DebugStreamingDiagnosticViewModel> _viewModels 
                     = new List<DebugStreamingDiagnosticViewModel>();

        public DebugStreamingDiagnosticViewProvider(IViewFactory viewFactory, Tpdo4KernelCommand module)
        {
            _module = module;
            _viewFactory = viewFactory;
        }

        public override IView View
        {
            get { return CreateView(); }
        }

        public override ButtonIcons Icon
        {
            get { return ButtonIcons.HandNoBackground; }
        }

        public override string DisplayName
        {
            get { return Resource.Debug; }
        }

        public override int SortOrder { get { return 10; } }
        public override bool IsAdvancedEnabled { get; set; }

        public override void Cleanup()
        {
            foreach(var vm in _viewModels)
            {
                vm.Cleanup();
            }
        }

        private IView CreateView()
        {
            var vm = new DebugStreamingDiagnosticViewModel(_module);
            // Stored only so Cleanup can reach it; nothing removes entries, so the list grows by
            // one for each View access.
            _viewModels.Add(vm);

            var view = _viewFactory.GetView<DebugStreamingDiagnosticView>();
            view.DataContext = vm;

            return view;
        }
    }
}
