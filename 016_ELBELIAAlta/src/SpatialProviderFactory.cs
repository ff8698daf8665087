/*
 * Picks a spatial provider for a spatial attribute and pairs it with a rank in a
 * SpatialProviderResult. The constructor stores the shared dependencies, and each provider it
 * builds gets the subset it needs. The checks in GetSpatialProvider run in a fixed order and the
 * first match wins. Every provider is awaited through Load before it is returned, so callers get
 * one that has already loaded.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta;

public class SpatialProviderFactory {
	public SpatialProviderFactory(
		IMapStorageAccess storageAccess, INavigator navigator, INoteTakingNavigator noteTakingNavigator,
		INavigatorChangeWatcher navigatorChangeWatcher, IIdentifierContext identifierContext,
		ITemplateContext templateContext, IViewModelLocator viewModelLocator, ISettings settings,
		IAsyncDispatcher dispatcher, ILoggerFactory loggerFactory) {
		this._storageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));
		this._navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		this._noteTakingNavigator = noteTakingNavigator ?? throw new ArgumentNullException(nameof(noteTakingNavigator));
		this._navigatorChangeWatcher = navigatorChangeWatcher ?? throw new ArgumentNullException(nameof(navigatorChangeWatcher));
		this._identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
		this._templateContext = templateContext ?? throw new ArgumentNullException(nameof(templateContext));
		this._viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
		this._settings = settings ?? throw new ArgumentNullException(nameof(settings));
		this._dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		this._loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
	}
	
	/// <summary>
	/// Rank starts at Int32.MaxValue and stays there when no provider is built. It is 1 for
	/// reserved navigation, yield, trait-colour and identifier-filter attributes, and 5 for
	/// continuous-trait heat maps.
	/// </summary>
	public async Task<SpatialProviderResult> GetSpatialProvider(SpatialAttribute spatialAttribute) {
		var rank = Int32.MaxValue;

		// A missing attribute or inner Attribute gives a null provider with rank Int32.MaxValue
		// rather than throwing.
		if (spatialAttribute == null || spatialAttribute.Attribute == null) {
			return new SpatialProviderResult(null, rank);
		}

		// Since && binds tighter than ||, this matches the reserved navigation-sequence identifier
		// under any name. It also matches the name "NavigationSequence" when the attribute type is
		// Identifier.
		if (spatialAttribute.Attribute.Equals(ReservedIdentifiers.NavigationSequenceIdentifier) ||
		    spatialAttribute.Name.Equals("NavigationSequence") &&
		    spatialAttribute.SpatialAttributeType == SpatialAttributeType.Identifier) {
			rank = 1;

			// In File navigation order, sequence text comes from a NavigationSequenceTextProvider
			// wrapped in a NavigatorSpatialProvider. In every other order, control falls through
			// to the note-taking sequence provider below.
			if (this._navigator.NavigationOrder == NavigationOrder.File) {
				var textProvider = new NavigationSequenceTextProvider(this._storageAccess, this._navigator);

				var spatialProvider = new NavigatorSpatialProvider(
					this._storageAccess,
					this._navigator,
					this._navigatorChangeWatcher,
					textProvider,
					this._dispatcher,
					this._loggerFactory
				);

				// Awaiting Load here means the returned provider is already populated, and any
				// load exception reaches the caller.
				await spatialProvider.Load();

				return new SpatialProviderResult(spatialProvider, rank);
			}

			var provider = new NoteTakingNavigationSequenceProvider(
				this._storageAccess,
				this._navigator,
				this._noteTakingNavigator,
				this._navigatorChangeWatcher,
				this._identifierContext,
				this._dispatcher,
				this._loggerFactory.CreateLogger<NoteTakingNavigationSequenceProvider>()
			);

			await provider.Load();

			return new SpatialProviderResult(provider, rank);
		}

		// Yield is matched only by its reserved statistic, with no name fallback, and the provider
		// reads the settings.
		if (spatialAttribute.Attribute.Equals(ReservedStatistics.Yield)) {
			rank = 1;

			var provider = new YieldSpatialProvider(
				this._storageAccess,
				this._settings,
				this._dispatcher,
				this._loggerFactory
			);

			await provider.Load();

			return new SpatialProviderResult(provider, rank);
		}
        
        // Matches the reserved current-traits attribute, or the name "Current Traits" with Trait
        // type. The colour settings view model is fetched from the Harvest view context.
        if (spatialAttribute.Attribute.Equals(ReservedTraits.CurrentTraits) ||
            spatialAttribute.Name.Equals("Current Traits") &&
            spatialAttribute.SpatialAttributeType == SpatialAttributeType.Trait) {
            rank = 1;
            var provider = new CustomTraitColorsProvider(
                this._storageAccess,
                this._viewModelLocator.GetViewModel<CustomTraitColorsSettingsViewModel>(MelbevoViewContext.Harvest),
                this._navigator,
                this._noteTakingNavigator,
                this._templateContext,
                this._dispatcher
            );

            await provider.Load();

            return new SpatialProviderResult(provider, rank);
        }

		// Selected by the name "identifierFilter" with Identifier type. This provider also gets
		// the view model locator.
		if (spatialAttribute.Attribute.Equals(ReservedIdentifiers.NavigationSequenceIdentifier) ||
		    spatialAttribute.Name.Equals("identifierFilter") &&
		    spatialAttribute.SpatialAttributeType == SpatialAttributeType.Identifier) {
			rank = 1;

			var provider = new IdentifierFilterSpatialProvider(
				this._storageAccess,
				this._navigator,
				this._noteTakingNavigator,
				this._templateContext,
				this._viewModelLocator,
				this._dispatcher,
				this._loggerFactory
			);

			await provider.Load();

			return new SpatialProviderResult(provider, rank);
		}

		// This runs only after every reserved match above has failed, and the attribute is cast to
		// Trait.
		if (spatialAttribute.SpatialAttributeType == SpatialAttributeType.Trait) {
			var trait = (Trait)spatialAttribute.Attribute;

			switch (trait.DataType) {
				// Continuous traits
				case DataType.IntegerContinuous:
				// Only integer-continuous and real-continuous traits get a heat map, at rank 5.
				// For example, a RealContinuous trait returns a HeatMapSpatialProvider with rank
				// 5.
				case DataType.RealContinuous: {
					rank = 5;

					var provider = new HeatMapSpatialProvider(
						this._storageAccess,
						trait,
						this._dispatcher,
						this._loggerFactory
					);

					await provider.Load();

					return new SpatialProviderResult(provider, rank);
				}
			}
		}

		// Traits of any other data type, and attributes of any other type, end here with a null
		// provider and rank Int32.MaxValue.
		return new SpatialProviderResult(null, rank);
	}	
	
	#region Private

	private readonly IMapStorageAccess _storageAccess;
	private readonly INavigator _navigator;
	private readonly INoteTakingNavigator _noteTakingNavigator;
	private readonly INavigatorChangeWatcher _navigatorChangeWatcher;
	private readonly IIdentifierContext _identifierContext;
	private readonly ITemplateContext _templateContext;
	private readonly IViewModelLocator _viewModelLocator;
	private readonly ISettings _settings;
	private readonly IAsyncDispatcher _dispatcher;
	private readonly ILoggerFactory _loggerFactory;

	#endregion
}
