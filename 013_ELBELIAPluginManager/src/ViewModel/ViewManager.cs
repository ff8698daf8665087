/*
 * Builds a fresh screen or overlay for a string key and pairs it with a view model. Get takes an
 * optional view model. When none is given, it asks the locator for one, using
 * ViewContext.Application for the installed-plugins and activation screens and
 * ViewContext.CleanOnMain for the rest. The indexer is Get with no view model, so it always
 * resolves one from the locator. A stack of views is held for callers through ViewStack.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.ViewModels;
using ELBELIA.PluginManager.Views;
using Mvvm.Overlay;
using Mvvm.Overlay.ViewModels;
using Mvvm.Overlay.Views;
using System;
using System.Collections.Generic;

using PluginInstalledSreen = ELBELIA.PluginManager.Views.InstalledPluginsScreen;
using PluginInstalledViewModel = ELBELIA.PluginManager.ViewModels.InstalledPluginsViewModel;


namespace ELBELIA.PluginManager.ViewModel
{
    public class ViewManager : ViewFactory, IViewManager
	{
		/// <summary>
		/// Source of view models whenever Get is called without one.
		/// </summary>
		private readonly IViewModelLocator _locator;
		private readonly Stack<IView> _viewStack = new Stack<IView>();

		public ViewManager(IViewModelLocator locator)
		{
			_locator = locator;
		}

		public IView this[string type] => Get(type, null);

		public virtual IView Get(string type, ViewModelBase viewModel)
		{
			IView view = null;
			switch (type)
			{
				case "InstalledPlugins":
					{
						// A view model resolved here is refreshed with a new PluginManifestHelper
						// before the screen gets it; one passed in by the caller is used as is,
						// with no refresh.
						if (viewModel == null)
						{
							viewModel = _locator.GetFromKernel<PluginInstalledViewModel>(ViewContext.Application);
							((PluginInstalledViewModel)viewModel).Refresh(new PluginManifestHelper());
						}
						// A view model passed in must be of the type this key expects, or the cast
						// throws InvalidCastException.
						view = new PluginInstalledSreen { ViewModel = (PluginInstalledViewModel)viewModel };
						break;
					}
				case "ActivationMethod":
					{
						if (viewModel == null)
						{
							viewModel = _locator.GetFromKernel<PluginLicenseViewModel>(ViewContext.Application);
						}
						view = new ActivationMethodScreen
						{
							ViewModel = (PluginLicenseViewModel)viewModel
						};
						break;
					}
				case "FormOverlay":
					{
						if (viewModel == null)
						{
							viewModel = _locator.GetFromKernel<FormOverlayViewModel>(ViewContext.CleanOnMain);
						}
						view = new FormOverlay { ViewModel = (FormOverlayViewModel)viewModel };
						break;
					}
				case "ProgressOverlay":
					{
						if (viewModel == null)
						{
							viewModel = _locator.GetFromKernel<ProgressOverlayViewModel>(ViewContext.CleanOnMain);
						}
						view = new ProgressOverlay { ViewModel = (ProgressOverlayViewModel)viewModel };
						break;
					}
				case "InstallPlugin":
					{
						if (viewModel == null)
						{
							viewModel = _locator.GetFromKernel<InstallPluginViewModel>(ViewContext.CleanOnMain);
						}
						view = new InstallPluginScreen { ViewModel = (InstallPluginViewModel)viewModel };
						break;
					}
				case "AboutPlugin":
					{
						if (viewModel == null)
						{
							viewModel = _locator.GetFromKernel<InstalledPluginViewModel>(ViewContext.CleanOnMain);
						}
						view = new AboutPluginScreen { ViewModel = (InstalledPluginViewModel)viewModel };
						break;
					}
				case "PuginCreator":
					{
						if (viewModel == null)
						{
							viewModel = _locator.GetFromKernel<PluginCreatorViewModel>(ViewContext.CleanOnMain);
						}
						view = new PluginCreatorScreen { ViewModel = (PluginCreatorViewModel)viewModel };
						break;
					}
				default:
					{
						// Keys are matched exactly and case-sensitively, so any other spelling
						// ends here.
						throw new ArgumentOutOfRangeException(nameof(type));
					}
			}
			return view;
		}

		public Stack<IView> ViewStack => _viewStack;
	}////class
}////namespace
