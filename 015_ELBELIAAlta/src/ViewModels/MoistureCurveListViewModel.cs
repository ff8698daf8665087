using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Provides a View Model for selecting moisture curves.  The view should bind visibility
    /// to the properties exposed on this class: AddNewBtnVisibility and FavoritesBtnVisibility.
    /// </summary>
    public class MoistureCurveListViewModel : ViewModelBase
    {
        #region Fields
        private readonly List<MoistureCurveViewModel> _curveList;
        private ICommand _curveSelectedCommand;
        private ICommand _disableCommand;
        string _errorMessage;
        string _firstBinding;
        System.Collections.IEnumerable _itemsSource;
        MoistureCurveViewModel _selectedItem;
        ListSortDirection _sortDirection;
        string _toolboxHeader;
        #endregion

        public MoistureCurveListViewModel(IMoistureCurveConfigurable moistureCurveConfigurable)
        {
            _curveList = moistureCurveConfigurable.GetAvailableMoistureCurveNames()
                .Select(name => new MoistureCurveViewModel(moistureCurveConfigurable.GetCurve(name)))
                .ToList();
            _toolboxHeader = Properties.Resource.MoistureCurveListViewModel__toolboxHeader_Moisture_Curve_List;
            ItemsSource = _curveList;
        }

        #region Public
        /// <summary>
        /// The visibility for the Add new Button, always collapsed.
        /// </summary>
        public Visibility AddNewBtnVisibility
        {
            get
            {
                // Fixed value with no change notification, so a bound button never appears.
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The command that announces the selected curve.
        /// </summary>
        public ICommand CurveSelectedCommand
        {
            get
            {
                // The command is created on first read and reused, so the view keeps one instance.
                return this._curveSelectedCommand ?? (this._curveSelectedCommand = new RelayCommand(this.CurveSelected, this.CanCurveBeSelected));
            }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand DisableCommand
        { get { return this._disableCommand ?? (this._disableCommand = new RelayCommand(this.DisableSelected, this.CanDisable)); } }

        /// <summary>
        /// Any error message to display in the view.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            set
            {
                this._errorMessage = value;
                this.RaisePropertyChanged(() => this.ErrorMessage);
            }
        }

        /// <summary>
        /// The visibility for the Favorites button, always collapsed.
        /// </summary>
        public Visibility FavoritesBtnVisibility
        {
            get
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the first column.
        /// </summary>
        /// <value>
        /// The first column.
        /// </value>
        public string FirstColumn
        {
            get
            {
                return this._firstBinding;
            }

            set
            {
                this._firstBinding = value;
                this.RaisePropertyChanged(() => this.FirstColumn);
            }
        }

        /// <summary>
        /// Gets or sets the ItemsSource for the list view.
        /// </summary>
        /// <value>
        /// The items source.
        /// </value>
        [Localizable(false)]
        public System.Collections.IEnumerable ItemsSource
        {
            get
            {
                return this._itemsSource;
            }

            set
            {
                this._itemsSource = value;
                this.RaisePropertyChanged("ItemsSource");
            }
        }

        /// <summary>
        /// The sort direction of the list.
        /// </summary>
        [Localizable(false)]
        public ListSortDirection MapSortDirection
        {
            get
            {
                return this._sortDirection;
            }

            set
            {
                this._sortDirection = value;
                this.RaisePropertyChanged("MapSortDirection");
            }
        }

        /// <summary>
        /// The selected item.
        /// </summary>
        [Localizable(false)]
        public MoistureCurveViewModel SelectedItem
        {
            get
            {
                return this._selectedItem;
            }

            set
            {
                // Returning early on the same item avoids flipping IsActive and sending the
                // selection message again.
                if (value == this.SelectedItem)
                {
                    return;
                }

                // The previous curve is cleared before the new one is marked, so at most one curve
                // chosen through this property is active at a time.
                if (_selectedItem != null)
                {
                    this._selectedItem.IsActive = false;
                }

                if (value != null)
                {
                    value.IsActive = true;
                }

                // The field is set only after both IsActive flags change, so listeners to
                // SelectedItem see the new active state already.
                this._selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");

                // Clearing the selection sends no message, so listeners keep the last curve they
                // were told about.
                if (this._selectedItem != null)
                {
                    // The curve name is broadcast with the "MoistureCurveResponse" token to every
                    // registered recipient through the default messenger.
                    Messenger.Default.Send(new NotificationMessage<string>(this._selectedItem.Name, "MoistureCurveResponse"));
                }
            }
        }

        /// <summary>
        /// The header to display in the view for the toolbox.
        /// </summary>
        public string ToolboxHeader
        {
            get
            {
                return this._toolboxHeader;
            }

            set
            {
                this._toolboxHeader = value;
                this.RaisePropertyChanged(() => this.ToolboxHeader);
            }
        }
        /// <summary>
        /// Determines whether this instance can select an item or not.
        /// </summary>
        /// <returns></returns>
        public bool CanCurveBeSelected()
        {
            // The command can run only while a curve is selected.
            return this.SelectedItem != null;
        }

        /// <summary>
        /// Determines whether this instance can disable.
        /// </summary>
        /// <returns></returns>
        public bool CanDisable()
        {
            return true;
        }

        /// <summary>
        /// Actually calls the execution on the command.
        /// </summary>
        public void CurveSelected()
        {
            if (this.SelectedItem != null)
            {
                // This sends the same message as the SelectedItem setter, letting the view
                // announce a curve again without changing the selection.
                Messenger.Default.Send(new NotificationMessage<string>(this.SelectedItem.Name, "MoistureCurveResponse"));
                // Assigning the field back to the property raises PropertyChanged for ErrorMessage
                // with no change in value.
                this.ErrorMessage = _errorMessage;
             }
        }

        /// <summary>
        /// Clears the selected item.
        /// </summary>
        public void DisableSelected()
        {
            // Going through the property marks the current curve inactive; because the value is
            // null, no message is sent.
            this.SelectedItem = null;
        }
        #endregion
    }
}
