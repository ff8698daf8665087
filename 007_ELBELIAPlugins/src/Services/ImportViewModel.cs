/*
 * Base view model for one step of a map import. It takes its services from the import host and
 * builds its view lazily. Derived classes supply CreateView, CanProceed and Proceed.
 * ValidateConfiguration checks the map name against the names already in system storage, which are
 * read once and then cached.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using JS.Common.Logging;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Plugins.Services
{
    public abstract class ImportViewModel : ViewModelBase
    {
        #region Fields

        private string _description;
        private string _errorMessage;
        private IList<string> _existingMapNames;
        private string _mapName;
        private IView _view;

        #endregion Fields

        #region Constructors

        protected ImportViewModel(IMapImportHost parent)
        {
            // Parent must not be null, because its services are read right away.
            Parent = parent;
            ViewFactory = Parent.ViewFactory;
            SystemStorage = Parent.SystemStorage;
            MapFactory = Parent.MapFactory;
            Logger = Parent.Logger; 
        }

        #endregion Constructors

        #region Properties

        public string CurrentImportFile { get { return Parent.CurrentImportFile; } }

        protected IMapImportHost Parent { get; }

        public string MapName
        {
            get { return _mapName; }
            set { Set(ref _mapName, value); }
        }

        public string Description
        {
            get { return _description; }
            set { Set(ref _description, value); }
        }

        protected ISystemStorage SystemStorage { get; }

        protected IViewFactory ViewFactory { get; }

        protected IMapFactory MapFactory { get; }

        protected ILogger Logger { get; }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                Set(ref _errorMessage, value);    
            }
        }

        public IView View
        {
            get
            {
                // CreateView runs once per cached view. Cleanup clears the cache, so the next read
                // builds a new view.
                if (_view == null)
                {
                    _view = CreateView();
                }

                // DataContext is set only when it is empty, so a context assigned by CreateView is
                // kept.
                if (_view.DataContext == null)
                {
                    _view.DataContext = this;
                }

                return _view;
            }
        }

        /// <summary>
        /// Filled on first read and never refreshed afterwards, so maps created later are missing
        /// from this instance's list.
        /// </summary>
        public IList<string> ExistingMapNames { get { return _existingMapNames ?? (_existingMapNames = GetExistingMapNames()); } }

        #endregion Properties

        #region Methods

        public override void Cleanup()
        {
            base.Cleanup();
            _view = null;
        }

        protected IList<string> GetExistingMapNames()
        {
            // ToBlockingEnumerable turns the async stream into a synchronous one, blocking this
            // thread while each map is fetched.
            var systemMapInfos = System.Threading.Tasks.TaskAsyncEnumerableExtensions.ToBlockingEnumerable(SystemStorage.GetAllMaps());

            var existingMaps = new List<string>();
            if (systemMapInfos != null)
            {
                foreach (SystemMapInfo map in systemMapInfos)
                {
                    // Names are kept distinct, so two maps with the same name give one entry.
                    if (!existingMaps.Contains(map.Name))
                    {
                        existingMaps.Add(map.Name);
                    }
                }
            }

            return existingMaps;
        }

        public abstract bool CanProceed();

        protected abstract IView CreateView();

        public virtual bool ValidateConfiguration()
        {
            // A whitespace-only name counts as missing and sets the required message.
            if (string.IsNullOrWhiteSpace(MapName))
            {
                ErrorMessage = Resource.NewMapViewModel_this_Map_Name_Required;
                return false;
            }

            // Contains compares ordinally and case-sensitively: with Field1 existing, Field1 fails
            // and field1 passes. A name that passes clears ErrorMessage to empty.
            ErrorMessage = ExistingMapNames.Contains(MapName) ? Resource.ImportToolboxViewModel_MapNameTextBox_Map_name_already_exists : string.Empty;
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                return false;
            }

            return true;
        }

        public virtual void OnClose(ToolboxCancelledEventArgs args)
        {
        }

        public abstract bool Proceed();

        #endregion Methods
    }
}
