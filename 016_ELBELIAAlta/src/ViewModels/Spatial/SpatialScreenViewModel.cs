using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels.Spatial
{
	public class SpatialScreenViewModel : LightboxHostViewModel, System.ComponentModel.IDataErrorInfo, IQuadScreen, ISpatialScreenViewModel, DorneBex.Mvvm.ViewModel.IViewModel
	{
		private readonly INavigator _navigator;
		private readonly INoteTakingNavigator _noteTakingNavigator;
		private readonly IApplicationServiceProvider _services;
		private readonly ISpatialScreenServices _spatialScreenServices;
		private readonly IMapStorageAccess _storageAccess;
		private readonly Dictionary<SpatialAttribute, ISpatialProvider> _providerCache = new Dictionary<SpatialAttribute, ISpatialProvider>();
		private IList<SpatialAttributeViewModel> _attributes;
		private IPlotCollector _plotCollector;
		private string _errorMsg;
		private GridSpatial _gridSpatial;
		private MapInfo _mapInfo;
		private MapSize _mapSize;
		private int _maxRange;
		private int _maxRow;
		private int _minRange;
		private int _minRow;
		private ICommand _onLoadCmd;

		private int _range;
		private int _rangeChangeMagnitude;
		private bool _rangeHasError;
		private int _row;
		private int _rowChangeMagnitude;
		private bool _rowHasError;
		private ICommand _selectIdCmd;

		private SpatialAttributeViewModel _selectedAttribute;
		private PlotPosition _selectedPlot;
		private ICommand _showLegendCmd;
		private ICommand _showSettingsCommand;
		private ISpatialProvider _spatialProvider;
		private SpatialViewLocation? _spatialViewLocation;
		private MapContext _subMapContext;
		private ICommand _zoomChangedCmd;
		private ICommand _zoomInCommand;
		private double _zoomMax = 15;
		private double _zoomMin;
		private ICommand _zoomOutCommand;
		private double _zoomValue;
		private SpatialAttributeSelectorViewModel.SpatialAttributeSelectorMessage _attributeSelectorMsg;
		private bool _isPlotSelectable;
		private bool _randomNavigationEnabled;
		public SpatialScreenViewModel(IMapStorageAccess storageAccess, INavigator navigator, INoteTakingNavigator noteTakingNavigator,
			ISpatialScreenServices spatialScreenServices, ILightboxFactory viewFactory, IViewModelLocator locator,
			IApplicationServiceProvider services) : base("spatial", viewFactory, locator)
		{
			if (storageAccess == null)
			{
				throw new ArgumentNullException(nameof(storageAccess));
			}
			if (navigator == null)
			{
				throw new ArgumentNullException(nameof(navigator));
			}
			if (noteTakingNavigator == null)
			{
				throw new ArgumentNullException(nameof(noteTakingNavigator));
			}
			if (spatialScreenServices == null)
			{
				throw new ArgumentNullException(nameof(spatialScreenServices));
			}
			if (services == null)
			{
				throw new ArgumentNullException(nameof(services));
			}

			_storageAccess = storageAccess;
			_navigator = navigator;
			_noteTakingNavigator = noteTakingNavigator;
			_spatialScreenServices = spatialScreenServices;
			_services = services;

			Initialize(_storageAccess.MapContext.SubmapContext);
		}

		public IList<SpatialAttributeViewModel> Attributes
		{
			get { return _attributes; }
			set
			{
				// Handlers are moved from the old list to the new one, so stale attribute view
				// models do not keep selecting on this screen.
				if (_attributes != null)
				{
					foreach (SpatialAttributeViewModel attrib in _attributes)
					{
						attrib.RequestSelect -= OnRequestSelected;
					}
				}

				_attributes = value;

				if (_attributes != null)
				{
					foreach (SpatialAttributeViewModel attrib in _attributes)
					{
						attrib.RequestSelect += OnRequestSelected;
					}
				}

				RaisePropertyChanged(() => Attributes);
			}
		}
		
		public MapSize MapSize
		{
			get { return _mapSize; }
			set
			{
				_mapSize = value;
				RaisePropertyChanged("MapSize");
			}
		}

		public int MaxRange
		{
			get { return _maxRange; }
			set
			{
				_maxRange = value;
				RaisePropertyChanged("MaxRange");
			}
		}

		public int MaxRow
		{
			get { return _maxRow; }
			set
			{
				_maxRow = value;
				RaisePropertyChanged("MaxRow");
			}
		}

		public int MinRange
		{
			get { return _minRange; }
			set
			{
				_minRange = value;
				RaisePropertyChanged("MinRange");
			}
		}

		public int MinRow
		{
			get { return _minRow; }
			set
			{
				_minRow = value;
				RaisePropertyChanged("MinRow");
			}
		}

		public int Range
		{
			get { return _range; }
			set
			{
				int oldValue = _range;
				_range = value;

				// Out-of-bounds input is rejected: the flag is raised and the previous value is
				// kept, so nothing is raised and SelectedPlot is not touched.
				if (_range > MaxRange || _range < MinRange)
				{
					RangeHasError = true;
					_range = oldValue;
				}

				// Range and SelectedPlot update each other. This check, and the equality check in
				// SelectedPlot, stop the recursion once both agree.
				if (_range != oldValue)
				{
					RaisePropertyChanged("Range");
					SelectedPlot = new PlotPosition(_range, _selectedPlot.Row);
				}
			}
		}

		[System.ComponentModel.Localizable(false)]
		public int RangeChangeMagnitude
		{
			get { return _rangeChangeMagnitude; }
			set
			{
				_rangeChangeMagnitude = value;
				RaisePropertyChanged("RangeChangeMagnitude");
			}
		}

		[System.ComponentModel.Localizable(false)]
		public bool RangeHasError
		{
			get { return _rangeHasError; }
			set
			{
				_rangeHasError = value;
				RaisePropertyChanged("RangeHasError");
			}
		}

		[System.ComponentModel.Localizable(false)]
		public int Row
		{
			get { return _row; }
			set
			{
				int oldValue = _row;

				_row = value;

				if (_row > MaxRow || _row < MinRow)
				{
					RowHasError = true;
					_row = oldValue;
				}

				if (_row != oldValue)
				{
					RaisePropertyChanged("Row");
					SelectedPlot = new PlotPosition(_selectedPlot.Range, _row);
				}
			}
		}

		[System.ComponentModel.Localizable(false)]
		public int RowChangeMagnitude
		{
			get { return _rowChangeMagnitude; }
			set
			{
				_rowChangeMagnitude = value;
				RaisePropertyChanged("RowChangeMagnitude");
			}
		}

		[System.ComponentModel.Localizable(false)]
		public bool RowHasError
		{
			get { return _rowHasError; }
			set
			{
				_rowHasError = value;
				RaisePropertyChanged("RowHasError");
			}
		}

		public ICommand SelectVisibleTraitOrIdCmd
		{
			get { return _selectIdCmd ?? (_selectIdCmd = new RelayCommand(ShowSpatialAttributeSelector)); }
		}

		public SpatialAttributeViewModel SelectedAttribute
		{
			get { return _selectedAttribute; }
			set
			{
				// Reselecting the current attribute only saves it again, with no redraw. A current
				// attribute that lost its IsSelected flag still goes through the full path so the
				// flag is set again.
				if (value == _selectedAttribute && (value == null || value.IsSelected))
				{
					SaveSelectedAttribute();
					return;
				}

				if (_selectedAttribute != null)
				{
					// Exactly one attribute carries IsSelected; the previous one is cleared before
					// the new one is marked.
					_selectedAttribute.IsSelected = false;
				}

				_selectedAttribute = value;

				if (_selectedAttribute != null)
				{
					_selectedAttribute.IsSelected = true;
				}

				SaveSelectedAttribute();

				InvalidateAll();

				RaisePropertyChanged(() => SelectedAttribute);
			}
		}

		[System.ComponentModel.Localizable(false)]
		public PlotPosition SelectedPlot
		{
			get { return _selectedPlot; }
			set
			{
				PlotPosition old = _selectedPlot;
				_selectedPlot = value;

				if (_selectedPlot != old)
				{
					RaisePropertyChanged("SelectedPlot");

					// The error flags are cleared before the values are copied, so a valid plot
					// wipes earlier bad input. An out-of-bounds plot only sets the flag again, and
					// SelectedPlot still holds it.
					if (_selectedPlot != null)
					{
						RangeHasError = false;
						Range = _selectedPlot.Range;
						RowHasError = false;
						Row = _selectedPlot.Row;
					}
					NotifySelectedPlotChanged(old, _selectedPlot);

					RaisePropertyChanged(() => UserSelectedPlot);
				}
			}
		}

		public PlotPosition UserSelectedPlot
		{
			get { return SelectedPlot; }
			set
			{
				PlotPosition old = SelectedPlot;
				SelectedPlot = value;

				// A tap moves the navigator only when plots are selectable and the tapped plot
				// differs from the navigator's current plot; otherwise the change stays local to
				// this screen.
				if (IsPlotSelectable && _navigator.CurrentObserverPlot != _selectedPlot)
				{
					// While random navigation is on and the device is cycling, the selection is
					// kept but the navigator is not moved. The warning is shown only when the tap
					// actually changed the plot, so repeated taps on the same plot stay quiet.
					if(ReservedSettings.IsRandomNavigationEnabled(_storageAccess) && _plotCollector != null && _plotCollector.IsCycling) 
					{
						if (old != value)
						{
							ToastNotification.SendWarning(Alta.Properties.Resource.CannotRelocateWarning, Alta.Properties.Resource.DeviceIsCycling);
						}
						return;
					}

					_navigator.MoveToAnyLocation(_selectedPlot, true);

					// With vertical order and several observers, the move can land on a later
					// observer; stepping back until observer 1 starts the plot at its first
					// observer.
					if(_navigator.NavigationOrder == NavigationOrder.Vertical && _navigator.NumberOfObservers > 1) 
					{
						while(_navigator.CurrentObserver > 1) 
						{
							_navigator.MoveToPreviousLocation();
						}
					}
				}
			}
		}

		public ICommand ShowLegendCommand
		{
			get { return _showLegendCmd ?? (_showLegendCmd = new RelayCommand(ShowLegend, CanShowLegend)); }
		}

		public ICommand ShowSettingsCommand
		{
			get { return _showSettingsCommand ?? (_showSettingsCommand = new RelayCommand(ShowSpatialSettings, CanShowSpatialSettings)); }
		}
		public ISpatialProvider SpatialProvider
		{
			get { return _spatialProvider; }
			private set
			{
				// Repeating the same provider is a no-op, which keeps the MapInvalidated
				// subscription single.
				if (_spatialProvider == value)
				{
					return;
				}

				if (_spatialProvider != null)
				{
					_spatialProvider.MapInvalidated -= OnMapInvalidated;
				}
				
				_spatialProvider = value;

				if (_spatialProvider != null)
				{
					_spatialProvider.MapInvalidated += OnMapInvalidated;
				}
				
				RaisePropertyChanged("SpatialProvider");
				RaisePropertyChanged(() => SpatialProviderCaption);
			}
		}

		private void OnMapInvalidated(object sender, SpatialMapInvalidatedEventArgs e)
		{
			RaisePropertyChanged(() => SpatialProviderCaption);
		}
		
		public ICommand ViewLoadedCommand
		{
			get { return _onLoadCmd ?? (_onLoadCmd = new RelayCommand(OnLoad)); }
		}

		public ICommand ZoomInCommand
		{
			get { return _zoomInCommand ?? (_zoomInCommand = new RelayCommand(ZoomIn, CanZoomIn)); }
		}

		public double ZoomMax
		{
			get { return _zoomMax; }
		}

		public double ZoomMin
		{
			get { return _zoomMin; }
		}

		public ICommand ZoomOutCommand
		{
			get { return _zoomOutCommand ?? (_zoomOutCommand = new RelayCommand(ZoomOut, CanZoomOut)); }
		}

		public ICommand ZoomRangeChangedCmd
		{
			get { return _zoomChangedCmd ?? (_zoomChangedCmd = new RelayCommand<ZoomRangeChangedEventArgs>(OnZoomRangeChanged)); }
		}

		[System.ComponentModel.Localizable(false)]
		public double ZoomValue
		{
			get { return _zoomValue; }
			set
			{
				double oldZoom = _zoomValue;
				_zoomValue = value;

				// Clamped to the current zoom bounds. Only an effective change is saved and
				// raised, so out-of-range requests at a bound write nothing.
				if (_zoomValue > _zoomMax)
				{
					_zoomValue = _zoomMax;
				}
				else if (_zoomValue < _zoomMin)
				{
					_zoomValue = _zoomMin;
				}

				if (Math.Abs(_zoomValue - oldZoom) > double.Epsilon)
				{
					SaveCurrentZoomValue(_zoomValue);
					RaisePropertyChanged("ZoomValue");
				}
			}
		}

		public string Error => _errorMsg;

		/// <summary>
		/// Validation always reports no error.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				_errorMsg = string.Empty;
				return _errorMsg;
			}
		}

		public SpatialViewLocation? SpatialViewLocation
		{
			get { return _spatialViewLocation; }
			set
			{
				_spatialViewLocation = value;

				// Setting the location loads that area's saved attribute and zoom. The handler is
				// removed before it is added so repeated assignment subscribes once.
				if (_spatialViewLocation != null)
				{
					LoadSavedTraitOrId(_spatialViewLocation);
					LoadSavedZoomValue();
					_navigator.PlotChanged -= OnNavigatorPlotChanged;
					_navigator.PlotChanged += OnNavigatorPlotChanged;
				}
			}
		}

		public bool IsPlotSelectable
		{
			get { return _isPlotSelectable; }
			set { Set(ref _isPlotSelectable, value); }
		}

		public string SpatialProviderCaption
		{
			get
			{
				ICaptionedSpatialProvider captionedProvider = SpatialProvider as ICaptionedSpatialProvider;
				if (captionedProvider == null) return null;
				return captionedProvider.GetCaption();
			}
		}

		public event EventHandler<SelectedPlotChangedEventArgs> SelectedPlotChanged;

		public override void Cleanup()
		{
			base.Cleanup();

			_noteTakingNavigator.CurrentEditorChanged -= OnCurrentNotesEditorChanged;
			
			if (_plotCollector != null)
			{
				_plotCollector.PlotStarted -= ActivePlotCollectorOnPlotStarted;
				_plotCollector.PlotCompleted -= ActivePlotCollectorOnPlotCompleted;
			}

			// Cached providers are cleaned up, but the cache itself is not emptied.
			foreach(ISpatialProvider provider in _providerCache.Values)
			{
				provider.Cleanup();
			}

			if (_gridSpatial != null)
			{
				_gridSpatial.Cleanup();
				_gridSpatial = null;
			}

			SpatialProvider = null;
			if (_navigator != null)
			{
				_navigator.PlotChanged -= OnNavigatorPlotChanged;
			}
			_spatialScreenServices.CleanUp();
		}

		/// <summary>
		/// Raised once the program's view model locator has let this screen go; its views listen for it.
		/// </summary>
		public event EventHandler Disposed;

		public void Dispose()
		{
			Cleanup();
			Disposed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Selects the plot the user typed or tapped. A position outside the map's bounds is refused:
		/// the range or row error is raised and neither the selection nor the navigator moves.
		/// </summary>
		public Task SelectPlot(PlotPosition position)
		{
			RangeHasError = position.Range > MaxRange || position.Range < MinRange;
			RowHasError = position.Row > MaxRow || position.Row < MinRow;
			if (!RangeHasError && !RowHasError)
			{
				UserSelectedPlot = position;
			}
			return Task.CompletedTask;
		}

		public bool CanZoomOut()
		{
			return ZoomValue > _zoomMin;
		}

		private void Initialize(MapContext subMapContext)
		{
			InitializeMapInfo(subMapContext);

			LoadSavedZoomValue();
			
			_noteTakingNavigator.CurrentEditorChanged += OnCurrentNotesEditorChanged;

			// The navigator's plot overrides the submap start chosen in InitializeMapInfo.
			if (_navigator != null && _navigator.CurrentObserverPlot != null && _navigator.NumberOfObservers > 0)
			{
				SelectedPlot = _navigator.CurrentObserverPlot;
			}

			InitializeSpatialServices();

			// Prefers the range/row identifier; with no attributes this is null and the provider
			// is cleared.
			SelectedAttribute = Attributes.FirstOrDefault(
				item => item.SpatialAttributeType == SpatialAttributeType.Id && item.Name == "RangeRow") ?? Attributes.FirstOrDefault();

			InvalidateAll();
		}

		private void InitializeSpatialServices()
		{
			_spatialScreenServices.Initialize(this);
			_spatialScreenServices.InvalidateSpatialAttributes += WhenSpatialAttributesInvalidated;

			LoadSpatialAttributes();
		}

		private void InitializeMapInfo(MapContext subMapContext)
		{
			try
			{
				_mapInfo = _storageAccess.CachedStorage.AsMapStorage().GetMapInfo();
			}
			catch (Exception ex)
			{
				ErrorLogger.Error(ex.Message, ex);
			}

			// Without a map the bounds and the selection stay at their defaults, and
			// initialization continues.
			if (_mapInfo == null)
			{
				ErrorLogger.Warn("Storage manager does not have a loaded map.  Spatial screen initialization failed");
				return;
			}

			RangeHasError = false;
			RowHasError = false;

			_subMapContext = subMapContext;
			// A null argument falls back to the storage's submap. With no submap, the whole map is
			// the bound, starting at 1,1.
			if (_subMapContext == null && _storageAccess != null)
			{
				_subMapContext = _storageAccess.MapContext.SubmapContext;
			}

			if (_subMapContext != null)
			{
				MaxRange = _subMapContext.EndRange;
				MaxRow = _subMapContext.EndRow;
				MinRange = _subMapContext.StartRange;
				MinRow = _subMapContext.StartRow;

				PlotPosition plotPosition = new PlotPosition(_subMapContext.StartRange, _subMapContext.StartRow);
				SelectedPlot = plotPosition;
			}
			else
			{
				MaxRange = _mapInfo.MapSize.RangesDeep;
				MaxRow = _mapInfo.MapSize.RowsWide;
				MinRange = 1;
				MinRow = 1;

				SelectedPlot = new PlotPosition(1, 1);
			}

			MapSize = _mapInfo.MapSize;

			RangeChangeMagnitude = _mapInfo.RangeIncrement;
			RowChangeMagnitude = _mapInfo.RowIncrement;
		}

		private void WhenSpatialAttributesInvalidated(object sender, EventArgs e)
		{
			LoadSpatialAttributes();
		}

		public void ZoomOut()
		{
			// Below 0.5 zoom-out steps by a fixed 0.1, because scaling by 0.75 would barely move
			// small values. Above it: for example 2.0 becomes 1.5.
			if (ZoomValue < 0.5)
			{
				ZoomValue -= 0.1;
				return;
			}
			ZoomValue *= 0.75;
		}

		protected bool CanZoomIn()
		{
			return ZoomValue < _zoomMax;
		}

		protected void ZoomIn()
		{
			// Below 1 zoom-in adds 0.1; from 1 up it scales by 1.25, so 4.0 becomes 5.0 and is
			// then clamped to ZoomMax.
			if (ZoomValue < 1)
			{
				ZoomValue += 0.1;
				return;
			}

			ZoomValue *= 1.25;
		}

		private bool CanShowLegend()
		{
			return SpatialProvider == null ? false : (SpatialProvider.Legend == null ? false : true);
		}

		private bool CanShowSpatialSettings()
		{
			return SpatialProvider == null ? false : (SpatialProvider.Settings == null ? false : true);
		}

		private void Invalidate()
		{
			ErrorLogger.Debug("Invalidating Spatial Screen");
			if (_storageAccess == null)
			{
				ErrorLogger.Error("Cannot invalidate spatial view, storage manager is null or map is not loaded");
				return;
			}

			SpatialAttribute attrib = SelectedAttribute == null ? null : SelectedAttribute.SpatialAttribute;
			if (attrib == null)
			{
				SpatialProvider = null;
				return;
			}

			ISpatialProvider provider;

			// Only providers from the services are cached. The grid fallback is shared, so its
			// CurrentAttribute is reset on every invalidation that reaches it.
			if (!_providerCache.ContainsKey(SelectedAttribute.SpatialAttribute))
			{
				// The services answer asynchronously; they run on the pool so this wait cannot block on the UI thread.
				provider = Task.Run(() => _spatialScreenServices.GetSpatialProvider(attrib)).GetAwaiter().GetResult();

				if (provider == null)
				{
					if (_gridSpatial == null)
					{
						_gridSpatial = new GridSpatial(_storageAccess, new GridPlotText(_storageAccess), _navigator);
					}
					provider = _gridSpatial;
					_gridSpatial.CurrentAttribute = attrib.Attribute;
				}
				else
				{
					_providerCache.Add(attrib, provider);
				}
			}
			else
			{
				provider = _providerCache[attrib];
			}

			SpatialProvider = provider;
		}

		public void InvalidateAll()
		{
			// Redraw is queued on the UI thread; callers such as the lightbox hide handler and the
			// setter may run before layout settles.
			Application.Current.BeginInvokeOnUI(Invalidate);
		}

		private void LoadSavedTraitOrId(SpatialViewLocation? spatialViewLocation)
		{
			IMapStorage storage = _storageAccess.CachedStorage.AsMapStorage();
			string attribute =
				storage.GetSetting("SpatialQuad_" + spatialViewLocation, obj => { return obj; });
			if (attribute != null && Attributes != null)
			{
				if (SelectAttribute(attribute)) return;
			}

			// When the stored value is missing or no longer matches, the application-wide default
			// for that area is tried, then the range/row identifier.
			if (spatialViewLocation != null)
			{
				switch (spatialViewLocation.Value)
				{
					case Alta.ViewModels.SpatialViewLocation.FirstQuadrant:
						if (SelectAttribute(Properties.Settings.Default.Quad1SpatialAttribute))
							return;
						break;
					case Alta.ViewModels.SpatialViewLocation.SecondQuadrant:
						if (SelectAttribute(Properties.Settings.Default.Quad2SpatialAttribute))
							return;
						break;
					case Alta.ViewModels.SpatialViewLocation.ThirdQuadrant:
						if (SelectAttribute(Properties.Settings.Default.Quad3SpatialAttribute))
							return;
						break;
					case Alta.ViewModels.SpatialViewLocation.FourthQuadrant:
						if (SelectAttribute(Properties.Settings.Default.Quad4SpatialAttribute))
							return;
						break;
					case Alta.ViewModels.SpatialViewLocation.Main:
						if (SelectAttribute(Properties.Settings.Default.MainSpatialAttribute))
							return;
						break;
				}
			}

			SelectAttribute("Id__" + ReservedIdentifiers.RangeRowIdentifier.Name);
		}

		private void LoadSavedZoomValue()
		{
			if (!SpatialViewLocation.HasValue)
			{
				// Fallback zoom when there is no location or no saved level.
				ZoomValue = 5.0;
				return;
			}

			// The key carries the location's enum name. The value is stored with the invariant
			// culture so it reads back the same under any locale.
			double? zoomLevel = _storageAccess.CachedStorage.AsMapStorage().GetSetting("SpatialQuad_" + SpatialViewLocation + "_ZoomLevel__",
				obj => { return obj == null ? new double?() : Convert.ToDouble(obj, CultureInfo.InvariantCulture); });

			if(zoomLevel != null) 
			{
				ZoomValue = zoomLevel.Value;
				return;
			}

			ZoomValue = 5.0;
		}

		private void LoadSpatialAttributes()
		{
			// As in Invalidate, the asynchronous services run on the pool while this screen waits.
			List<SpatialAttributeViewModel> attributes = Task.Run(() => _spatialScreenServices.GetSpatialAttributes()).GetAwaiter().GetResult()
				.Select(attribute =>
				{
					return new SpatialAttributeViewModel(attribute);
				}).ToList();

			Attributes = attributes;
		}

		private void NotifySelectedPlotChanged(PlotPosition previous, PlotPosition selectedPlot)
		{
			SelectedPlotChanged?.Invoke(this, new SelectedPlotChangedEventArgs(previous, selectedPlot));
		}

		private void OnCurrentNotesEditorChanged(object sender, CurrentEditorChangedEventArgs e)
		{
			// Main, Relocation and Observations screens, and a screen with no location, do not
			// follow the notes editor.
			if (!_spatialViewLocation.HasValue || _spatialViewLocation.Value == Alta.ViewModels.SpatialViewLocation.Main ||
					_spatialViewLocation.Value == Alta.ViewModels.SpatialViewLocation.Relocation ||
					_spatialViewLocation.Value == Alta.ViewModels.SpatialViewLocation.Observations)
			{
				return;
			}

			// Editor-driven changes must not relocate the navigator, so selection is switched off
			// around the assignment and then restored to its previous value.
			if (e.Current != null)
			{
				bool origValue = IsPlotSelectable;
				IsPlotSelectable = false;
				SelectedPlot = e.Current.ViewModel.Plot;
				IsPlotSelectable = origValue;
			}
		}

		protected override void OnPreviewLightboxHide(PreviewLightboxHideArgs e)
		{
			base.OnPreviewLightboxHide(e);

			if (e.CurrentLightbox == null)
			{
				return;
			}

			if (e.CurrentLightbox.LightboxType == typeof(SpatialAttributeSelectorLightbox))
			{
				if (e.Response != null && e.Response.Data != null)
				{
					object item;
					e.Response.Data.TryGetValue("Selected", out item);
					if (item != null)
					{
						SpatialAttributeViewModel attribute = item as SpatialAttributeViewModel;
						if (attribute != null)
						{
							SelectedAttribute = attribute;
						}
						else
						{
							ErrorLogger.WarnFormatted("Failed to get selected spatial attribute from {0}", item);
						}
					}
				}
			}
			else if (e.CurrentLightbox.LightboxType == typeof(SpatialSettingsLightbox))
			{
				if (e.Response != null)
				{
					InvalidateAll();
				}
			}
		}

		private void OnLoad()
		{

			IPluginHost pluginHost = _services.GetService<IPluginHost>();
			_plotCollector = pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface;
			// Random navigation sets selectability. Sequential order always allows taps, but
			// collector events are tracked only for non-sequential order, where a plot in progress
			// blocks relocation.
			_randomNavigationEnabled = IsPlotSelectable = ReservedSettings.IsRandomNavigationEnabled(_storageAccess);
			
			if (_navigator.NavigationOrder == NavigationOrder.Sequential)
			{
				IsPlotSelectable = true;
			}

			if (IsPlotSelectable && _plotCollector != null && _navigator.NavigationOrder != NavigationOrder.Sequential)
			{
				_plotCollector.PlotStarted += ActivePlotCollectorOnPlotStarted;
				_plotCollector.PlotCompleted += ActivePlotCollectorOnPlotCompleted;
			}
		}

		private void ActivePlotCollectorOnPlotCompleted(object sender, CollectionEventArgs collectionEventArgs)
		{
			IsPlotSelectable = true;
		}

		private void ActivePlotCollectorOnPlotStarted(object sender, CollectionEventArgs collectionEventArgs)
		{
			IsPlotSelectable = false;
		}

		private void OnNavigatorPlotChanged(object sender, PlotChangedEventArgs e)
		{
			if (e != null && e.CurrentObserverPlot != null)
			{
				// The Observations screen keeps its own selection and ignores navigator moves.
				if (this.SpatialViewLocation != Alta.ViewModels.SpatialViewLocation.Observations)
				{
					SelectedPlot = e.CurrentObserverPlot;
					
					// Only a real location change redraws the map, so that the current-plot
					// highlight can follow.
					if (e.IsLocationChange && SpatialProvider != null)
					{
						SpatialProvider.NotifyMapInvalidated();
					}
				}
			}
		}

		private void OnRequestSelected(object sender, EventArgs e)
		{
			SpatialAttributeViewModel attrib = sender as SpatialAttributeViewModel;
			if (attrib != null)
			{
				SelectedAttribute = attrib;
			}
		}

		[System.ComponentModel.Localizable(false)]
		private void OnZoomRangeChanged(ZoomRangeChangedEventArgs obj)
		{
			// New bounds come from the view. Out-of-range values are pulled back through the
			// setter, which raises and saves. Otherwise the value is re-raised and the commands
			// are requeried, because CanZoomIn and CanZoomOut depend on the new bounds.
			_zoomMin = obj.NewMin;
			_zoomMax = obj.NewMax;
			if (ZoomValue < _zoomMin)
			{
				ZoomValue = _zoomMin;
				return;
			}
			else if (ZoomValue > _zoomMax)
			{
				ZoomValue = _zoomMax;
				return;
			}

			RaisePropertyChanged(() => ZoomValue);
			CommandManager.InvalidateRequerySuggested();
		}

		private void SaveCurrentZoomValue(double zoomValue)
		{
			if (SpatialViewLocation != null)
			{
				_storageAccess.Storage.SaveSetting("SpatialQuad_" + SpatialViewLocation + "_ZoomLevel__",
					zoomValue.ToString(CultureInfo.InvariantCulture));
			}
		}

		private void SaveSelectedAttribute()
		{
			if (SpatialViewLocation != null)
			{
				string prefix;
				// A null SelectedAttribute with a location set throws here. So does a type outside
				// these four.
				switch (SelectedAttribute.SpatialAttributeType)
				{
					case SpatialAttributeType.Id:
						prefix = "Id__";
						break;
					case SpatialAttributeType.Trait:
						prefix = "Trait__";
						break;
					case SpatialAttributeType.Statistic:
						prefix = "Statistic__";
						break;
					case SpatialAttributeType.Combined:
						prefix = String.Empty;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				string value = prefix + SelectedAttribute.Name;
				if (!string.IsNullOrEmpty(value))
				{
					_storageAccess.Storage.SaveSetting("SpatialQuad_" + SpatialViewLocation, value);

					// Only the quadrants and Main keep an application-wide default. Other
					// locations are saved to map storage only.
					bool saveDefault = true;
					switch (SpatialViewLocation.Value)
					{
						case Alta.ViewModels.SpatialViewLocation.FirstQuadrant:
							Properties.Settings.Default.Quad1SpatialAttribute = value;
							break;
						case Alta.ViewModels.SpatialViewLocation.SecondQuadrant:
							Properties.Settings.Default.Quad2SpatialAttribute = value;
							break;
						case Alta.ViewModels.SpatialViewLocation.ThirdQuadrant:
							Properties.Settings.Default.Quad3SpatialAttribute = value;
							break;
						case Alta.ViewModels.SpatialViewLocation.FourthQuadrant:
							Properties.Settings.Default.Quad4SpatialAttribute = value;
							break;
						case Alta.ViewModels.SpatialViewLocation.Main:
							Properties.Settings.Default.MainSpatialAttribute = value;
							break;
						default:
							saveDefault = false;
							break;
					}

					if (saveDefault)
					{
						Properties.Settings.Default.Save();
					}
				}
			}
		}

		private bool SelectAttribute(string attribute)
		{
			SpatialAttributeType attributeType;
			string attributeName;
			if (String.IsNullOrWhiteSpace(attribute) || Attributes == null)
			{
				return false;
			}
			// Contains rather than StartsWith: a combined name holding one of these markers is
			// parsed as typed, and the first characters are dropped whatever they are.
			if (attribute.Contains("Id__"))
			{
				attributeType = SpatialAttributeType.Id;
				attributeName = attribute.Remove(0, "Id__".Length);
			}
			else if (attribute.Contains("Trait__"))
			{
				attributeType = SpatialAttributeType.Trait;
				attributeName = attribute.Remove(0, "Trait__".Length);
			}
			else if (attribute.Contains("Statistic__"))
			{
				attributeType = SpatialAttributeType.Statistic;
				attributeName = attribute.Remove(0, "Statistic__".Length);
			}
			else
			{
				attributeType = SpatialAttributeType.Combined;
				attributeName = attribute;
			}
				

			SpatialAttributeViewModel attr;
			// Combined attributes are matched by name alone, so the first attribute with that name
			// of any type wins.
			if (attributeType != SpatialAttributeType.Combined)
			{
				attr =
					Attributes.Where(
						obj => obj.SpatialAttributeType == attributeType && obj.Name == attributeName)
						.FirstOrDefault();
			}
			else 
			{
				attr = Attributes.Where(
						attrib => attrib.Name == attributeName)
						.FirstOrDefault();
			}

			if (attr != null)
			{
				SelectedAttribute = attr;
				return true;
			}
			return false;
		}

		private void ShowLegend()
		{
			// The legend and the selector are not shown on the Main location.
			if (SpatialViewLocation == null || SpatialViewLocation.Value != Alta.ViewModels.SpatialViewLocation.Main)
			{
				ShowLightbox(new LightboxMessage<SpatialLegend>(SpatialProvider.Legend as ILightboxViewModel));
			}
		}

		private void ShowSpatialAttributeSelector()
		{
			// The command toggles: a second press closes an open selector instead of opening
			// another.
			if (CurrentLightbox != null && CurrentLightbox.LightboxType == typeof (SpatialAttributeSelectorLightbox))
			{
				if (CurrentLightbox.ViewModel != null)
				{
					CurrentLightbox.ViewModel.CloseCommand.Execute(null);
				}
				else
				{
					CurrentLightbox.Originator.RequestHide(LightboxResult.Cancelled);
				}
			}
			else
			{
				if (!SpatialViewLocation.HasValue || SpatialViewLocation.Value != Alta.ViewModels.SpatialViewLocation.Main)
				{
					// The selector message is built once and reused, and its selection is
					// refreshed each time it is shown.
					if (_attributeSelectorMsg == null)
					{
						_attributeSelectorMsg = SpatialAttributeSelectorViewModel.GetLightboxMessage(SelectedAttribute, Attributes);
					}
					else
					{
						_attributeSelectorMsg.SetIsHidden(false);
						_attributeSelectorMsg.SelectedAttribute = this.SelectedAttribute;
					}

					DateTime before = DateTime.Now;
					ShowLightbox(_attributeSelectorMsg);
					TimeSpan delta = DateTime.Now - before;
					ErrorLogger.DebugFormatted("Time to load spatial attribute selector {0} ms", delta.TotalMilliseconds);
				}
			}
		}
		
		private void ShowSpatialSettings()
		{
			ShowLightbox(new LightboxMessage<SpatialSettingsLightbox>(SpatialProvider.Settings as ILightboxViewModel));
		}

		// The screen form the combine observations and relocation steps call.
		public SpatialMessage? Message { get; private set; }
		public DorneBex.Mvvm.IScreenChangeMessage CreateScreenMessage() => new SpatialMessage(this);
		public Task OnAppearing(SpatialMessage message) { Message = message; return Task.CompletedTask; }
		public Task OnAppeared(SpatialMessage message) { Message = message; return Task.CompletedTask; }
		public Task OnDisappearing(SpatialMessage message, System.ComponentModel.CancelEventArgs cancelEventArgs) => Task.CompletedTask;
		public Task OnDisappeared(SpatialMessage message) { _navigator.PlotChanged -= OnNavigatorPlotChanged; return Task.CompletedTask; }
		public Task ChangeSpatialViewLocation(SpatialViewLocation location) { SpatialViewLocation = location; return Task.CompletedTask; }
	}
}
