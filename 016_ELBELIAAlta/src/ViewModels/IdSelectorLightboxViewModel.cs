/*
 * Lightbox that lets the user pick which identifier fills one of three slots named "ID1", "ID2"
 * and "ID3". Show creates and shows a message naming the slot. OnLightboxLoad loads every
 * identifier from the cached map storage, preselects the slot's current identifier and stores the
 * slot name in Header. Closing the lightbox or running SelectAndHideCommand both go through Hide,
 * which writes the chosen name back through IIdentifierContext by reading Header. Hide then
 * requests the hide, returning the choice under SELECTED_ID_KEY.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels
{
    public class IdSelectorLightboxViewModel : LightboxViewModel<IdSelectorLightboxViewModel.IdSelectorMessage>
    {
        /// <summary>
        /// Key of the chosen Identifier in the hide result bundle. The value is null when nothing
        /// was selected.
        /// </summary>
        public const string SELECTED_ID_KEY = "Selected";

        #region Fields

        private readonly IIdentifierContext _identifierContext;
        private readonly IMapStorageAccess _mapStorageAccess;
        private string _header;
        private IList<Identifier> _identifiers;
        private ICommand _selectAndHideCommand;
        private Identifier _selectedId;

        #endregion

        #region Constructor

        /// <summary>
        /// Both dependencies are required; a null one throws at construction.
        /// </summary>
        public IdSelectorLightboxViewModel(IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext)
        {
            if (mapStorageAccess == null)
                throw new ArgumentNullException("mapStorageAccess");
            if (identifierContext == null)
                throw new ArgumentNullException("identifierContext");

            _mapStorageAccess = mapStorageAccess;
            _identifierContext = identifierContext;
        }

        #endregion

        #region Properties

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                RaisePropertyChanged(() => Header);
            }
        }

        public IList<Identifier> Identifiers
        {
            get { return _identifiers; }
            set
            {
                _identifiers = value;
                RaisePropertyChanged(() => Identifiers);
            }
        }

        public ICommand SelectAndHideCommand
        {
            // Passes the current SelectedId to Hide, the same path as closing.
            get { return _selectAndHideCommand ?? (_selectAndHideCommand = new StrongRelayCommand(() => Hide(SelectedId))); }
        }

        public Identifier SelectedId
        {
            get { return _selectedId; }
            set
            {
                _selectedId = value;
                RaisePropertyChanged(() => SelectedId);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the shown message so the caller can react to its result.
        /// </summary>
        public static IdSelectorMessage Show(string idToChange)
        {
            var msg = new IdSelectorMessage(idToChange);
            msg.Show();
            return msg;
        }

        #endregion

        #region Private methods

        protected override void OnLightboxLoad(IdSelectorMessage msg)
        {
            SetupIDs();

            // Header doubles as the record of which slot is being edited. Any other slot name
            // leaves SelectedId and Header as they were.
            switch (msg.IDToChange)
            {
                case "ID1":
                    SelectedId = _identifierContext.Id1;
                    Header = msg.IDToChange;
                    break;

                case "ID2":
                    SelectedId = _identifierContext.Id2;
                    Header = msg.IDToChange;
                    break;

                case "ID3":
                    SelectedId = _identifierContext.Id3;
                    Header = msg.IDToChange;
                    break;
            }
        }

        // Save selected id and hide when done.
        protected override void CloseLightbox(ToolboxCancelledEventArgs obj)
        {
            // There is no discard path: closing always saves the current selection.
            Hide(SelectedId);
        }

        private void Hide(Identifier id)
        {
            // With no selection, no slot changes, but the hide still happens with null in the
            // bundle.
            if (id != null)
            {
                switch (Header)
                {
                    case "ID1":
                        _identifierContext.ChangeId1(SelectedId.Name);
                        break;

                    case "ID2":
                        _identifierContext.ChangeId2(SelectedId.Name);
                        break;

                    case "ID3":
                        _identifierContext.ChangeId3(SelectedId.Name);
                        break;
                }
            }

            // The selected identifier is returned through CurrentLightboxMessage so the code that
            // showed the lightbox receives it.
            CurrentLightboxMessage.RequestHide(OverlayMessageResult.Do,
                new BundleEventArgs(new Dictionary<string, object> {{SELECTED_ID_KEY, id}}));
        }

        private void SetupIDs()
        {
            Identifiers = _mapStorageAccess.CachedStorage.AsMapStorage().GetAllIdentifiers();
        }

        #endregion

        #region Message Classes

        public class IdSelectorMessage : LightboxMessage<IdSelectorLightbox>
        {
            private readonly string _idToChange;

            public IdSelectorMessage(string idToChange)
            {
                _idToChange = idToChange;
            }

            public string IDToChange
            {
                get { return _idToChange; }
            }
        }

        #endregion
    }
}
