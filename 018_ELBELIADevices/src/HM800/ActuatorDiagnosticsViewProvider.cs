/*
 * Supplies the actuators tab of the diagnostics view. Each read of View builds a new
 * ActuatorControlsView bound to a new ActuatorControlsViewModel over the shared collector,
 * actuators and application services. Every view model created this way is kept so that Cleanup
 * can release all of them together.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.Actuators;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Devices.HM800
{
	public class ActuatorDiagnosticsViewProvider : DiagnosticViewProvider
	{
		private readonly IEnumerable<IActuator> _actuators;
		private readonly IApplicationServiceProvider _applicationServices;
		private readonly IPlotCollector _hm800;
		private readonly IViewFactory _viewFactory;
		/// <summary>
		/// Holds every view model handed out by CreateView. Items are only added here, so each read
		/// of View adds one more until Cleanup runs.
		/// </summary>
		private readonly List<ActuatorControlsViewModel> _viewModels = new List<ActuatorControlsViewModel>();

		public ActuatorDiagnosticsViewProvider(IViewFactory viewFactory, IPlotCollector hm800, IEnumerable<IActuator> actuators, IApplicationServiceProvider applicationServices)
		{
			if (viewFactory == null)
			{
				throw new ArgumentNullException("viewFactory");
			}
			if (hm800 == null)
			{
				throw new ArgumentNullException("hm800");
			}
			if (actuators == null)
			{
				throw new ArgumentNullException("actuators");
			}

			_viewFactory = viewFactory;
			_hm800 = hm800;
			_actuators = actuators;
			_applicationServices = applicationServices;
		}

		public override IView View
		{
			// Not cached: every read creates and records a new view and view model.
			get { return CreateView(); }
		}

		public override ButtonIcons Icon
		{
			get { return ButtonIcons.ActuatorsGridIcon; }
		}

		public override string DisplayName
		{
			get { return Resource.DiagnosticsViewModel_CreateCategoriesGridForSelectedDevice_Actuators; }
		}

		public override int SortOrder
		{
			get { return 9; }
		}

		public override bool IsAdvancedEnabled { get; set; }

		/// <summary>
		/// Calls Cleanup on each view model created so far. The list itself is left as is, so a
		/// second call reaches the same objects again.
		/// </summary>
		public override void Cleanup()
		{
			foreach (var viewModel in _viewModels)
			{
				viewModel.Cleanup();
			}
		}

		private IView CreateView()
		{
			IView view = _viewFactory.GetView<ActuatorControlsView>();
			var viewModel = new ActuatorControlsViewModel(_hm800, _actuators, _applicationServices);
			_viewModels.Add(viewModel);
			view.DataContext = viewModel;

			return view;
		}
	}
}
