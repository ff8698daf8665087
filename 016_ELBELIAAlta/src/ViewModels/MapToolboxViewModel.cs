/*
 * Hosts the map toolbox in one of two modes: a list of existing maps (MapListViewModel) or the
 * new-map wizard (NewMapViewModel). ViewListChecked and AddButtonChecked choose the mode, and
 * header, back, next and OK bindings are routed to whichever child is active. Property changes on
 * either child, and mode switches, re-raise the mode-dependent properties so the view picks up the
 * rerouted commands. When the wizard asks to show the list, the map list is rebuilt and the new
 * map selected.
 */
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.ViewModels
{
    public class MapToolboxViewModel : ViewModelBase
    {
        readonly MapListViewModel _mapsListViewModel;
        readonly NewMapViewModel _newMapViewModel;

        public MapToolboxViewModel(IViewModelLocator locator)
        {
            // FromMainMenu is set after the list has been obtained, so it only affects later
            // collection rebuilds and selections made by that instance.
            _mapsListViewModel = locator.GetFromKernel<MapListViewModel>(MelbevoViewContext.Maps);
            _mapsListViewModel.FromMainMenu = true;
            _newMapViewModel = locator.GetFromKernel<NewMapViewModel>(MelbevoViewContext.Maps);
            ViewListChecked = true;
            _mapsListViewModel.PropertyChanged += MapsListViewModelPropertyChanged;
            _newMapViewModel.PropertyChanged += MapsListViewModelPropertyChanged;
            _newMapViewModel.ShowListView += NewMapViewModelShowListView;
            // A "ShowMapsList" notification from any sender switches the toolbox to the list.
            Messenger.Default.Register<NotificationMessage>(this, HandleNotificationMessage);
        }

        private void OnImportToolboxClose(object sender, ShowListViewArgs e)
        {
            if (_newMapViewModel.FromHarvest)
            {
                NewMapViewModelShowListView(sender, e);
            }
        }

        void HandleNotificationMessage(NotificationMessage obj)
        {
            if (obj.Notification == "ShowMapsList")
            {
                ViewList();
            }
        }

        /// <summary>
        /// After a map is added, the list is rebuilt from storage and the map whose display name
        /// equals the added name is selected. If no name matches, the selection is cleared.
        /// </summary>
        void NewMapViewModelShowListView(object sender, ShowListViewArgs e)
        {
            if (NewMap.FromHarvest)
            {
                Messenger.Default.Send(new GenericMessage<string>("MapToolbox"), ToolboxNavigation.Token);
            }
            

            ViewListChecked = true;
            _mapsListViewModel.SetupMapCollection();

            MapInfoViewModel map = _mapsListViewModel.Maps.FirstOrDefault(map1 => map1.DisplayName == e.MapNameAdded);

            _mapsListViewModel.SelectedMap = map;
            RaiseViewChangedProperties();
        }

        void MapsListViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseViewChangedProperties();
        }

        public string ToolboxHeader
        {
            get
            {
                return ViewListChecked ? Galtenix.Properties.Resource.MapToolboxViewModel_ToolboxHeader_Select_Map : NewMap.ToolboxHeader;
            }
        }

        /// <summary>
        /// In list mode there is never a back button; in wizard mode it follows whether the
        /// wizard's own back command can run.
        /// </summary>
        public bool ShowBackButton
        {
            get
            {
                return ViewListChecked ? false : NewMap.BackButtonCommand.CanExecute(null);
            }
        }

        /// <summary>
        /// While the wizard's type-selection step is visible, back returns to the default list
        /// view; a new command is built on each read.
        /// </summary>
        public ICommand BackButtonCommand
        {
            get
            {
                if (ViewListChecked)
                {
                    return null;
                }

                return NewMap.NewMapTypeSelectionVisibility == System.Windows.Visibility.Visible ? new RelayCommand(DefaultView) : NewMap.BackButtonCommand;
            }
        }

        public MapListViewModel MapsList
        {
            get { return _mapsListViewModel; }
        }

        public NewMapViewModel NewMap
        {
            get { return _newMapViewModel; }
        }

        private bool _viewListChecked;
        private bool _addButtonChecked;
        private ICommand _addCommand;
        private ICommand _viewListCommand;
        private ICommand _onLoadCmd;
        private ICommand _closeCommand;

        /// <summary>
        /// Choosing add marks the wizard as started from harvest and leaves list mode. Setting
        /// false changes neither flag, so both can be false. ShowAddBtn is derived from this and is
        /// raised with it.
        /// </summary>
        public bool AddButtonChecked
        {
            get { return _addButtonChecked; }
            set
            {
                _addButtonChecked = value;
                if (value)
                {
                    NewMap.FromHarvest = true;
                    ViewListChecked = false;
                }

                RaisePropertyChanged("ShowAddBtn");
                RaisePropertyChanged("AddButtonChecked");
            }
        }

        /// <summary>
        /// Setting true clears AddButtonChecked. The two setters stop recursing because clearing
        /// AddButtonChecked does not touch this flag.
        /// </summary>
        public bool ViewListChecked
        {
            get { return _viewListChecked; }
            set
            {
                _viewListChecked = value;
                if (value)
                {
                    AddButtonChecked = false;
                }

                RaisePropertyChanged("ViewListChecked");
            }
        }

        public ICommand OkCommand
        {
            get
            {
                return ViewListChecked ? MapsList.OkCommand : NewMap.OkCommand;
            }
        }

        public ICommand ShowAddNewCommand
        {
            get
            {
                return _addCommand ?? (_addCommand = new RelayCommand(SelectAdd, CanSelectAdd));
            }
        }

        public ICommand NextCommand
        {
            get
            {
                return ViewListChecked ? null : NewMap.NextCommand;
            }
        }

        public ICommand ViewListCommand
        {
            get
            {
                return _viewListCommand ?? (_viewListCommand = new RelayCommand(ViewList, CanViewList));
            }
        }

        public ICommand ToolboxLoadedCmd
        {
            get { return _onLoadCmd ?? (_onLoadCmd = new RelayCommand(DefaultView)); }
        }
        public bool ShowAddBtn { get { return !AddButtonChecked; } }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(CloseToolbox)); }
        }

        private void CloseToolbox()
        {
            ToolboxNavigation.Close();
        }


        /// <summary>
        /// Switches to the list and always resets the wizard, so reopening the toolbox starts a
        /// fresh new-map flow.
        /// </summary>
        void DefaultView()
        {
            if (CanViewList())
            {
                ViewList();   
            }

            NewMap.ResetNewMap();
        }

        bool CanViewList()
        {
            return true;
        }

        void ViewList()
        {
            ViewListChecked = true;
            RaiseViewChangedProperties();
        }

        /// <summary>
        /// These five properties all depend on the current mode, so each mode switch must raise all
        /// of them.
        /// </summary>
        private void RaiseViewChangedProperties()
        {
            RaisePropertyChanged("NextCommand");
            RaisePropertyChanged("BackButtonCommand");
            RaisePropertyChanged("ShowBackButton");
            RaisePropertyChanged("ToolboxHeader");
            RaisePropertyChanged("OkCommand");
        }
        
        bool CanSelectAdd()
        {
            return true;
        }

        void SelectAdd()
        {
            AddButtonChecked = true;
            RaiseViewChangedProperties();
        }
    }
}
