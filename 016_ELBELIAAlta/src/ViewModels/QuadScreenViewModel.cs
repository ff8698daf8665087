/*
 * Drives a four-pane screen: it gathers the quad views offered by enabled plugin providers, lets
 * each of four quadrants show one of them, and exposes pane sizes and sidebar visibility as
 * bindable properties. Assigning a SelectedQuadN property goes through SetQuadContent and
 * SetQuadView. These build or reuse the view, move a single-instance view out of any other
 * quadrant, limit Map to two panes and publish the view as QuadNContent. Layouts are
 * XML-serialized QuadSetup objects kept in one of two settings chosen by the host's navigation
 * order. Outside a unit test runner, change observables are wired first, the stored layout is
 * restored, and later changes are saved after two quiet seconds.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using GalaSoft.MvvmLight.Messaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using JS.Common.Serialization;
using GridLengthHelper = ELBELIA.Alta.GridLengthHelper;
using ELBELIA.Alta;
using System.Windows.Threading;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Besides the bindable pane properties, it is the host that providers receive in
    /// OnLoadQuadScreen. Cleanup, or Dispose, releases its messenger registration, cached views and
    /// provider resources.
    /// </summary>
    public class QuadScreenViewModel : ReactiveObject, IQuadViewHost<QuadViewViewModel>, ICleanup, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// Holds the created view for each single-instance quad view so it is reused instead of
        /// rebuilt; views of other quad views are never stored here.
        /// </summary>
        private readonly Dictionary<QuadViewViewModel, IView> _controlDictionary = new Dictionary<QuadViewViewModel, IView>();
        /// <summary>
        /// Stays null when the host reports no enabled providers; every reader checks for null or
        /// uses ?. before touching it.
        /// </summary>
        private readonly ObservableCollection<QuadViewViewModel> _availableQuadViews;
        private readonly IViewModelLocator _locator;
        private readonly ILogger _logger;
        private readonly IPluginHost _pluginHost;
        private readonly IApplicationServiceProvider _serviceProvider;
        private readonly IViewFactory _viewFactory;
        /// <summary>
        /// Records which quad view each quadrant 0 to 3 currently shows. SetQuadView writes it, and
        /// RemoveExisting and the Map limit read it to find other quadrants holding the same view.
        /// </summary>
        private readonly QuadViewViewModel[] _modeToQuadrant = new QuadViewViewModel[4];

        private IView _quad1Content;
        private GridLength _quad1Height;
        private IView _quad2Content;
        private GridLength _quad2Height;
        private IView _quad3Content;
        private GridLength _quad3Height;
        private IView _quad4Content;
        private GridLength _quad4Height;
        private GridLength _quadLeftWidth;
        private GridLength _quadRightWidth;
        private QuadViewViewModel _selectedQuad1;
        private QuadViewViewModel _selectedQuad2;
        private QuadViewViewModel _selectedQuad3;
        private QuadViewViewModel _selectedQuad4;
        private bool _showSidebars;
        private GridLength _quadTopHeight;
        private GridLength _quadBottomHeight;
        private GridLength _quad1Width;
        private GridLength _quad2Width;
        private GridLength _quad3Width;
        private GridLength _quad4Width;

        public QuadScreenViewModel(IPluginHost pluginHost, IViewFactory viewFactory,
            IViewModelLocator locator,
            IApplicationServiceProvider serviceProvider,
            ILogger logger)
        {
            // All five dependencies are required; a null one throws ArgumentNullException before
            // the messenger registration happens.
            if (pluginHost == null)
                throw new ArgumentNullException("pluginHost");
            if (viewFactory == null)
                throw new ArgumentNullException("viewFactory");
            if (locator == null)
                throw new ArgumentNullException("locator");
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
            if (logger == null)
                throw new ArgumentNullException("logger");

            // Lets the ToggleQuadSidebarVisibility message flip ShowSidebars; Cleanup removes this
            // registration.
            Messenger.Default.Register<NotificationMessage>(this, HandleNotifications);

            _pluginHost = pluginHost;
            _viewFactory = viewFactory;
            _locator = locator;
            _serviceProvider = serviceProvider;
            _logger = logger;

            // When this is null no list is built, so AvailableQuadViews stays null and both public
            // SetQuadContent overloads return false.
            var availableQuadViewProviders = _pluginHost.QuadViewProviderServices.EnabledServiceInterfaces;
            if (availableQuadViewProviders != null)
            {
                var availableQuadViews = new List<QuadViewViewModel>();
                foreach (var quadViewProvider in availableQuadViewProviders)
                {
                    // Each provider gets the service provider before its QuadViews are read. Only
                    // views whose SupportsConfiguration accepts the current host and services are
                    // wrapped and offered.
                    quadViewProvider.OnPreviewRequestQuadViews(_serviceProvider);
                    foreach (var quadView in quadViewProvider.QuadViews)
                    {
                        if (quadView.SupportsConfiguration(_pluginHost, _serviceProvider))
                            availableQuadViews.Add(new QuadViewViewModel(quadView));
                    }
                }

                // Orders the list for display. Two ISortOrder views compare by Order. Otherwise, a
                // sortable first view with Order 0 or less goes first, and a sortable second view
                // with Order 0 or less goes before the first. A sortable second view with
                // int.MaxValue goes after it. All other pairs fall back to an ordinal name
                // comparison. For example, an unsortable view against a sortable one of Order 0
                // yields 1, putting the sortable one first.
                availableQuadViews.Sort((quad1, quad2) =>
                {
                    var view1 = quad1.QuadView as ISortOrder;
                    var view2 = quad2.QuadView as ISortOrder;
                    if (view1 != null && view2 != null)
                        return view1.Order.CompareTo(view2.Order);
                    if (view1 != null && view1.Order <= 0)
                        return -1;
                    if (view2 != null)
                    {
                        if (view2.Order <= 0)
                            return 1;
                        if (view2.Order == int.MaxValue)
                            return -1;
                    }

                    return string.Compare(quad1.Name, quad2.Name, StringComparison.Ordinal);
                });

                _availableQuadViews = new ObservableCollection<QuadViewViewModel>(availableQuadViews);
            }

            // Under a unit test runner no settings are read or written. The observables are set up
            // before restoring, so the property assignments made by the restore also reach the
            // throttled save.
            if (!Splat.ModeDetector.InUnitTestRunner())
            {
                SetupQuadStateObservables();
                RestoreQuadState();
            }
        }

        /// <summary>
        /// Set only by SetQuadView; the bound pane shows this view, and it is null for an empty
        /// quadrant.
        /// </summary>
        public IView Quad1Content
        {
            get { return _quad1Content; }
            set { this.RaiseAndSetIfChanged(ref _quad1Content, value); }
        }

        public IView Quad2Content
        {
            get { return _quad2Content; }
            set { this.RaiseAndSetIfChanged(ref _quad2Content, value); }
        }

        public IView Quad3Content
        {
            get { return _quad3Content; }
            set { this.RaiseAndSetIfChanged(ref _quad3Content, value); }
        }

        public IView Quad4Content
        {
            get { return _quad4Content; }
            set { this.RaiseAndSetIfChanged(ref _quad4Content, value); }
        }

        public GridLength Quad1Height
        {
            get { return _quad1Height; }
            set { this.RaiseAndSetIfChanged(ref _quad1Height, value); }
        }

        public GridLength QuadTopHeight
        {
            get { return _quadTopHeight; }
            set { this.RaiseAndSetIfChanged(ref _quadTopHeight, value); }
        }

        public GridLength QuadBottomHeight
        {
            get { return _quadBottomHeight; }
            set { this.RaiseAndSetIfChanged(ref _quadBottomHeight, value); }
        }

        public GridLength Quad1Width
        {
            get { return _quad1Width; }
            set { this.RaiseAndSetIfChanged(ref _quad1Width, value); }
        }

        /// <summary>
        /// Quad1Width is watched for saving, but Quad2Width to Quad4Width are not; their values are
        /// written only when another watched property triggers a save.
        /// </summary>
        public GridLength Quad2Width
        {
            get { return _quad2Width; }
            set { this.RaiseAndSetIfChanged(ref _quad2Width, value); }
        }

        public GridLength Quad3Width
        {
            get { return _quad3Width; }
            set { this.RaiseAndSetIfChanged(ref _quad3Width, value); }
        }

        public GridLength Quad4Width
        {
            get { return _quad4Width; }
            set { this.RaiseAndSetIfChanged(ref _quad4Width, value); }
        }

        /// <summary>
        /// Assigning the same value returns early. The content is placed before the field is stored
        /// and the change is raised, so when a single-instance view moves here, the quadrant it
        /// leaves is cleared and notified first.
        /// </summary>
        public QuadViewViewModel SelectedQuad1
        {
            get { return _selectedQuad1; }
            set
            {
                if (_selectedQuad1 == value)
                    return;

                SetQuadContent(value, 0);

                this.RaiseAndSetIfChanged(ref _selectedQuad1, value);
            }
        }

        public GridLength Quad2Height
        {
            get { return _quad2Height; }
            set { this.RaiseAndSetIfChanged(ref _quad2Height, value); }
        }

        /// <summary>
        /// Same flow as SelectedQuad1, for quadrant index 1.
        /// </summary>
        public QuadViewViewModel SelectedQuad2
        {
            get { return _selectedQuad2; }
            set
            {
                if (_selectedQuad2 == value)
                    return;

                SetQuadContent(value, 1);
                this.RaiseAndSetIfChanged(ref _selectedQuad2, value);
            }
        }

        public GridLength Quad3Height
        {
            get { return _quad3Height; }
            set { this.RaiseAndSetIfChanged(ref _quad3Height, value); }
        }

        public QuadViewViewModel SelectedQuad3
        {
            get { return _selectedQuad3; }
            set
            {
                if (_selectedQuad3 == value)
                    return;

                SetQuadContent(value, 2);
                this.RaiseAndSetIfChanged(ref _selectedQuad3, value);
            }
        }

        public GridLength Quad4Height
        {
            get { return _quad4Height; }
            set { this.RaiseAndSetIfChanged(ref _quad4Height, value); }
        }

        public QuadViewViewModel SelectedQuad4
        {
            get { return _selectedQuad4; }
            set
            {
                if (_selectedQuad4 == value)
                    return;

                SetQuadContent(value, 3);
                this.RaiseAndSetIfChanged(ref _selectedQuad4, value);
            }
        }

        public GridLength QuadLeftWidth
        {
            get { return _quadLeftWidth; }
            set { this.RaiseAndSetIfChanged(ref _quadLeftWidth, value); }
        }

        public GridLength QuadRightWidth
        {
            get { return _quadRightWidth; }
            set { this.RaiseAndSetIfChanged(ref _quadRightWidth, value); }
        }

        /// <summary>
        /// Raised once a loaded layout has set every pane size, so the view can re-check its
        /// orientation.
        /// </summary>
        public event EventHandler QuadSizingUpdated;

        /// <summary>
        /// Flipped by the ToggleQuadSidebarVisibility message and persisted as SidebarVisible.
        /// </summary>
        public bool ShowSidebars
        {
            get { return _showSidebars; }
            set { this.RaiseAndSetIfChanged(ref _showSidebars, value); }
        }

        #region IQuadViewHost Members

        /// <summary>
        /// Null when no providers were enabled at construction.
        /// </summary>
        public IEnumerable<IQuadView> AvailableQuadViews
        {
            get { return _availableQuadViews; }
        }

        public void Cleanup()
        {
            // The messenger registration and view cache are cleared at once. Cleanup of the quad
            // view models and the providers, and clearing of the list, are handed to
            // BeginInvokeOnUI.
            Messenger.Default.Unregister(this);
            _controlDictionary.Clear();

            Application.Current.BeginInvokeOnUI(() =>
            {
                foreach (var quad in _availableQuadViews ?? Enumerable.Empty<QuadViewViewModel>())
                    quad.Cleanup();
                // The providers are read again from the host here rather than remembered from
                // construction.
                var providers = _pluginHost.QuadViewProviderServices.EnabledServiceInterfaces;
                if (providers != null)
                {
                    foreach (var quadView in providers)
                        quadView.Cleanup();
                }

                _availableQuadViews?.Clear();
            });
        }

        /// <summary>
        /// The view factory and locator release view models by disposing them.
        /// </summary>
        public void Dispose() => Cleanup();


        /// <summary>
        /// Returns null for null, the cached view when one exists, and otherwise a new view from
        /// the quad view model. Only a non-null view of a single-instance model is cached, so other
        /// models get a fresh view on every call.
        /// </summary>
        private IView GetOrCreateView(QuadViewViewModel value)
        {
            if (value == null)
                return null;

            IView view;
            if (_controlDictionary.TryGetValue(value, out view) && view != null)
                return view;

            var control = value.CreateView(_viewFactory, _locator, _serviceProvider, _logger);
            if (control != null && value.IsSingleInstance)
                _controlDictionary.Add(value, control);

            return control;
        }

        /// <summary>
        /// Gives the fallback layout for the current navigation order; any other order throws. Only
        /// the modes, side widths, four heights and sidebar flag are set, so the top, bottom and
        /// per-quad width strings stay null.
        /// </summary>
        private QuadSetup GetDefaultQuadSetup()
        {
            switch (_pluginHost.NavigationOrder)
            {
                case NavigationOrder.Scanning:
                    return new QuadSetup
                    {
                        Quad1Mode = "Map",
                        Quad2Mode = "List",
                        Quad3Mode = "Map",
                        Quad4Mode = "Notes",
                        QuadLeftWidth = "*",
                        QuadRightWidth = "*",
                        Quad1Height = "*",
                        Quad2Height = "*",
                        Quad3Height = "*",
                        Quad4Height = "*",
                        SidebarVisible = true
                    };
                case NavigationOrder.Playback:
                    return new QuadSetup
                    {
                        Quad1Mode = "Graph",
                        Quad2Mode = "List",
                        Quad3Mode = "GraphInfo",
                        Quad4Mode = "Map",
                        QuadLeftWidth = "*",
                        QuadRightWidth = "*",
                        Quad1Height = "*",
                        Quad2Height = "*",
                        Quad3Height = "*",
                        Quad4Height = "*",
                        SidebarVisible = false
                    };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleNotifications(NotificationMessage obj)
        {
            // Other notifications are ignored. Outside unit tests, each flip also reaches the
            // throttled save.
            if (obj.Notification == "ToggleQuadSidebarVisibility")
                ShowSidebars = !ShowSidebars;
        }

        /// <summary>
        /// Providers can inspect or change the setup first through OnPreviewLoadQuadSetup, with
        /// isDefault saying whether it is the built-in one. Then the quadrants, sizes and sidebar
        /// flag are assigned and QuadSizingUpdated is raised. Last, every provider gets
        /// OnLoadQuadScreen with this host.
        /// </summary>
        private void LoadQuadSetup(QuadSetup quadSetup, bool isDefault)
        {
            if (_pluginHost.QuadViewProviderServices.EnabledServiceInterfaces != null)
            {
                foreach (var quadViewProvider in _pluginHost.QuadViewProviderServices.EnabledServiceInterfaces)
                    quadViewProvider.OnPreviewLoadQuadSetup(quadSetup, isDefault, _serviceProvider);
            }

            var defaultSetup = GetDefaultQuadSetup();

            // A mode that matches no available view falls back to the default layout's mode for
            // that quadrant. For example, an unknown stored Quad4Mode becomes Map in Playback, and
            // if that is missing too the quadrant is set to null. Quadrants are assigned 1 to 4 in
            // order, so a single-instance view named twice ends in the later quadrant.
            SelectedQuad1 = GetQuadProvider(quadSetup.Quad1Mode) ?? GetQuadProvider(defaultSetup.Quad1Mode);
            SelectedQuad2 = GetQuadProvider(quadSetup.Quad2Mode) ?? GetQuadProvider(defaultSetup.Quad2Mode);
            SelectedQuad3 = GetQuadProvider(quadSetup.Quad3Mode) ?? GetQuadProvider(defaultSetup.Quad3Mode);
            SelectedQuad4 = GetQuadProvider(quadSetup.Quad4Mode) ?? GetQuadProvider(defaultSetup.Quad4Mode);

            // Sizes do not fall back to the defaults; each stored string goes straight to
            // GridLengthHelper.
            QuadLeftWidth = GridLengthHelper.GetGridLength(quadSetup.QuadLeftWidth);
            QuadRightWidth = GridLengthHelper.GetGridLength(quadSetup.QuadRightWidth);

            Quad1Height = GridLengthHelper.GetGridLength(quadSetup.Quad1Height);
            Quad2Height = GridLengthHelper.GetGridLength(quadSetup.Quad2Height);
            Quad3Height = GridLengthHelper.GetGridLength(quadSetup.Quad3Height);
            Quad4Height = GridLengthHelper.GetGridLength(quadSetup.Quad4Height);

            QuadTopHeight = GridLengthHelper.GetGridLength(quadSetup.QuadTopHeight);
            QuadBottomHeight = GridLengthHelper.GetGridLength(quadSetup.QuadBottomHeight);
            Quad1Width = GridLengthHelper.GetGridLength(quadSetup.Quad1Width);
            Quad2Width = GridLengthHelper.GetGridLength(quadSetup.Quad2Width);
            Quad3Width = GridLengthHelper.GetGridLength(quadSetup.Quad3Width);
            Quad4Width = GridLengthHelper.GetGridLength(quadSetup.Quad4Width);

            ShowSidebars = quadSetup.SidebarVisible;
            // Raised only after every size is set, and before providers are told the screen has
            // loaded.
            QuadSizingUpdated?.Invoke(this, EventArgs.Empty);

            if (_pluginHost.QuadViewProviderServices.EnabledServiceInterfaces != null)
            {
                foreach (var quadViewProvider in _pluginHost.QuadViewProviderServices.EnabledServiceInterfaces)
                    quadViewProvider.OnLoadQuadScreen(this);
            }
        }

        private QuadViewViewModel GetQuadProvider(string providerName)
        {
            // Exact, case-sensitive match on Name; a null name or a null list gives null.
            return _availableQuadViews?.FirstOrDefault(provider => provider.Name.Equals(providerName));
        }

        private void RestoreQuadState()
        {
            string setupXml;
            // Scanning reads QuadSetupNoteTaking and Playback reads QuadSetup, the same mapping
            // SaveQuadState writes to; any other order throws.
            switch (_pluginHost.NavigationOrder)
            {
                case NavigationOrder.Scanning:
                    setupXml = Settings.Default.QuadSetupNoteTaking;
                    break;
                case NavigationOrder.Playback:
                    setupXml = Settings.Default.QuadSetup;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            bool isDefault = false;

            // A missing or empty setting loads the built-in layout marked as default.
            if (string.IsNullOrEmpty(setupXml))
            {
                // Load the default
                LoadQuadSetup(GetDefaultQuadSetup(), true);
                return;
            }

            QuadSetup quadSetup;
            // The stored text is turned into UTF-8 bytes for the deserializer. Any failure while
            // reading it switches to the built-in layout marked as default, and the exception does
            // not propagate.
            try
            {
                var serializer = new XmlSerializer<QuadSetup>();

                using (var ms = new MemoryStream(new UTF8Encoding().GetBytes(setupXml)))
                    quadSetup = serializer.Deserialize(ms);
            }
            catch
            {
                isDefault = true;
                quadSetup = GetDefaultQuadSetup();
            }

            LoadQuadSetup(quadSetup, isDefault);
        }

        private void SaveQuadState()
        {
            // Captures the current state as a QuadSetup. It holds the four selected view names,
            // null for an empty quadrant, and every size as a GridLengthConverter string; for
            // example, a one-star length is written as "*".
            var gridConverter = new GridLengthConverter();

            var quadLayout = new QuadSetup
            {
                Quad1Mode = SelectedQuad1 != null ? SelectedQuad1.Name : null,
                Quad2Mode = SelectedQuad2 != null ? SelectedQuad2.Name : null,
                Quad3Mode = SelectedQuad3 != null ? SelectedQuad3.Name : null,
                Quad4Mode = SelectedQuad4 != null ? SelectedQuad4.Name : null,
                QuadLeftWidth = gridConverter.ConvertToString(QuadLeftWidth),
                QuadRightWidth = gridConverter.ConvertToString(QuadRightWidth),
                QuadBottomHeight = gridConverter.ConvertToString(QuadBottomHeight),
                QuadTopHeight = gridConverter.ConvertToString(QuadTopHeight),
                Quad1Height = gridConverter.ConvertToString(Quad1Height),
                Quad2Height = gridConverter.ConvertToString(Quad2Height),
                Quad3Height = gridConverter.ConvertToString(Quad3Height),
                Quad4Height = gridConverter.ConvertToString(Quad4Height),
                Quad1Width = gridConverter.ConvertToString(Quad1Width),
                Quad2Width = gridConverter.ConvertToString(Quad2Width),
                Quad3Width = gridConverter.ConvertToString(Quad3Width),
                Quad4Width = gridConverter.ConvertToString(Quad4Width),
                SidebarVisible = ShowSidebars
            };

            // Serializes into an in-memory UTF-8 stream and decodes the bytes back into a string.
            // The string is stored in the setting for the current navigation order, and the
            // settings are saved; any other order throws.
            var serializer = new XmlSerializer<QuadSetup>();
            var utf = new UTF8Encoding();
            using (var ms = new MemoryStream())
            using (var writer = new XmlTextWriter(ms, Encoding.UTF8))
            {
                serializer.Serialize(writer, quadLayout);
                byte[] data = ms.ToArray();
                var quadString = utf.GetString(data);
                switch (_pluginHost.NavigationOrder)
                {
                    case NavigationOrder.Scanning:
                        Settings.Default.QuadSetupNoteTaking = quadString;
                        break;
                    case NavigationOrder.Playback:
                        Settings.Default.QuadSetup = quadString;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                Settings.Default.Save();
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Places the first available view whose Name matches exactly through the SelectedQuadN
        /// property for that index, so the same-value check, single-instance moves and
        /// notifications all apply. It returns false when the list is null or no name matches. Once
        /// a name matches it returns true, even for an index outside 0 to 3, which is only logged
        /// further down.
        /// </summary>
        public bool SetQuadContent(string name, int quadIndex)
        {
            if (_availableQuadViews == null)
                return false;

            foreach (var availableQuadView in _availableQuadViews)
            {
                if (availableQuadView.Name.Equals(name))
                {
                    SetSelectedQuad(availableQuadView, quadIndex);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as the name overload, but finds the entry by calling Equals with the given quad
        /// view.
        /// </summary>
        public bool SetQuadContent(IQuadView quadView, int quadIndex)
        {
            if (_availableQuadViews == null)
                return false;

            foreach (var availableQuadView in _availableQuadViews)
            {
                if (availableQuadView.Equals(quadView))
                {
                    SetSelectedQuad(availableQuadView, quadIndex);
                    return true;
                }
            }

            return false;
        }

        private void SetSelectedQuad(QuadViewViewModel mode, int quadIndex)
        {
            // Indexes 0 to 3 map to SelectedQuad1 to SelectedQuad4. Any other index reaches the
            // private SetQuadContent, which logs the range error and returns.
            switch (quadIndex)
            {
                case 0:
                    SelectedQuad1 = mode;
                    break;
                case 1:
                    SelectedQuad2 = mode;
                    break;
                case 2:
                    SelectedQuad3 = mode;
                    break;
                case 3:
                    SelectedQuad4 = mode;
                    break;
                default:
                    SetQuadContent(mode, quadIndex);
                    break;
            }
        }

        /// <summary>
        /// Set the quad screen content
        /// </summary>
        /// <param name="mode">Quad view to set the content to</param>
        /// <param name="quadIndex">0-based quad screen index</param>
        private void SetQuadContent(QuadViewViewModel mode, int quadIndex)
        {
            // An index outside 0 to 3 is logged with the view name and ignored, so no property or
            // slot changes.
            if (quadIndex < 0 || quadIndex > 3)
            {
                _logger.ErrorFormatted("Failed to set quad screen {0} because the index {1} was out of range",
                    mode?.Name,
                    quadIndex);
                return;
            }

            // Null empties the quadrant, and a view that is not single-instance may show in
            // several quadrants at once, so neither needs a removal first.
            if (mode == null || !mode.IsSingleInstance)
            {
                SetQuadView(quadIndex, mode);
                return;
            }

            // A single-instance view shares one cached IView, so it is removed from the quadrant
            // that shows it before being placed here. For example, if a single-instance Notes sits
            // in quadrant 0, setting SelectedQuad3 to Notes first sets SelectedQuad1 to null, then
            // fills quadrant 2.
            RemoveExisting(mode);
            SetQuadView(quadIndex, mode);
        }

        private void RemoveExisting(QuadViewViewModel mode)
        {
            // All four slots are scanned without stopping, so the last quadrant holding this view
            // is chosen; -1 means none, which clears nothing.
            var existingIndex = -1;
            for (var i = 0; i < 4; i++)
            {
                if (_modeToQuadrant[i] == mode)
                    existingIndex = i;
            }

            RemoveExisting(existingIndex);
        }

        private void RemoveExisting(int existingIndex)
        {
            // Clearing goes through the SelectedQuadN setter, which runs SetQuadView with null, so
            // the quadrant's content becomes null and its slot is emptied there too. Any other
            // index, including -1, changes no property.
            switch (existingIndex)
            {
                case 0:
                    SelectedQuad1 = null;
                    break;
                case 1:
                    SelectedQuad2 = null;
                    break;
                case 2:
                    SelectedQuad3 = null;
                    break;
                case 3:
                    SelectedQuad4 = null;
                    break;
            }
            if (existingIndex > 0)
                _modeToQuadrant[existingIndex] = null;

        }

        private void SetQuadView(int quadIndex, QuadViewViewModel provider)
        {
            // The slot is recorded before the view is built, so it holds the provider even when
            // building the view throws.
            _modeToQuadrant[quadIndex] = provider;

            try
            {
                var viewControl = GetOrCreateView(provider);
                SpatialViewLocation quadView;
                // Keeps at most two Map quadrants. Other quadrants showing Map are counted, and
                // when there are already two, the highest-indexed one is cleared. For example,
                // with Map in quadrants 0 and 2, placing Map in quadrant 3 counts 2, clears
                // quadrant 2 and leaves Map in 0 and 3.
                if (provider?.Name == "Map")
                {
                    var mapCount = 0;
                    var lastMap = -1;
                    for (var i = 0; i < 4; i++)
                    {
                        if (_modeToQuadrant[i]?.Name == "Map" && i != quadIndex)
                        {
                            mapCount++;
                            lastMap = i;
                        }
                    }

                    if (mapCount >= 2)
                    {
                        RemoveExisting(lastMap);
                    }
                }
                // Each index also fixes the SpatialViewLocation handed to the view's data context
                // below.
                switch (quadIndex)
                {
                    case 0:
                        Quad1Content = viewControl;
                        quadView = SpatialViewLocation.FirstQuadrant;
                        break;
                    case 1:
                        Quad2Content = viewControl;
                        quadView = SpatialViewLocation.SecondQuadrant;
                        break;
                    case 2:
                        Quad3Content = viewControl;
                        quadView = SpatialViewLocation.ThirdQuadrant;
                        break;
                    case 3:
                        Quad4Content = viewControl;
                        quadView = SpatialViewLocation.FourthQuadrant;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Only a data context that implements IQuadScreen learns which quadrant it sits
                // in.
                if (viewControl?.DataContext is IQuadScreen)
                    ((IQuadScreen)viewControl.DataContext).SpatialViewLocation = quadView;
            }
            catch (Exception ex)
            {
                // Failures are logged and shown as an error toast. A failure while building the
                // view leaves the quadrant's earlier content in place.
                _logger.Error(ex.Message, ex);
                ToastNotification.SendError(ex.Message, "Failed to load quad " + provider.Name);
            }

        }

        private void SetupQuadStateObservables()
        {
            // Save quad when associated values have changed
            var selectedQuad1Changed = this
              .ObservableForProperty(x => x.SelectedQuad1, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var selectedQuad2Changed = this
              .ObservableForProperty(x => x.SelectedQuad2, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var selectedQuad3Changed = this
              .ObservableForProperty(x => x.SelectedQuad3, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var selectedQuad4Changed = this
              .ObservableForProperty(x => x.SelectedQuad4, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var QuadLeftWidthChanged = this
              .ObservableForProperty(x => x.QuadLeftWidth, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var QuadRightWidthChanged = this
              .ObservableForProperty(x => x.QuadRightWidth, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var Quad1HeightChanged = this
              .ObservableForProperty(x => x.Quad1Height, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var Quad2HeightChanged = this
              .ObservableForProperty(x => x.Quad2Height, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var Quad3HeightChanged = this
              .ObservableForProperty(x => x.Quad3Height, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var Quad4HeightChanged = this
              .ObservableForProperty(x => x.Quad4Height, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var Quad1WidthChanged = this
              .ObservableForProperty(x => x.Quad1Width, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var QuadTopHeightChanged = this
              .ObservableForProperty(x => x.QuadTopHeight, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });

            var ShowSidebarsChanged = this
              .ObservableForProperty(x => x.ShowSidebars, beforeChange: false)
              .Select(x =>
              {
                  return Unit.Default;
              });


            // Throttle waits on the main-thread scheduler until two seconds pass without a change,
            // then saves once; for example, a splitter drag that raises many width changes
            // produces one save two seconds after the last. QuadBottomHeight and Quad2Width to
            // Quad4Width are not merged, so changing only those triggers no save.
            Observable.Merge(
                    selectedQuad1Changed,
                    selectedQuad2Changed,
                    selectedQuad3Changed,
                    selectedQuad4Changed,

                    QuadLeftWidthChanged,
                    QuadRightWidthChanged,

                    Quad1HeightChanged,
                    Quad2HeightChanged,
                    Quad3HeightChanged,
                    Quad4HeightChanged,

                    ShowSidebarsChanged,
                    Quad1WidthChanged,
                    QuadTopHeightChanged
                )
                .Throttle(TimeSpan.FromSeconds(2), RxApp.MainThreadScheduler)
                .Subscribe(_ => SaveQuadState());
        }


        #endregion
    }
}
