/*
 * Exposes the shared identifier context to the notes screen, where up to three identifiers are
 * chosen and the second and third can be shown or hidden. Every getter reads straight from the
 * context, and every setter pushes into it. The context's SelectedIdChanged event makes all five
 * properties refresh, so changes made elsewhere also appear here. The list of identifiers is
 * loaded once at construction, and a command opens the id selector lightbox. Cleanup must be
 * called to detach from the context's event.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using Mvvm.Overlay.Lightboxes;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    public class NoteTakingIdSelectorViewModel : ViewModelBase
    {
        private readonly IIdentifierContext _identifierContext;
        private readonly IMapStorageAccess _mapStorageAccess;
        private IList<Identifier> _identifiers;
        private ICommand _showIdSelectorLightboxCommand;

        /// <summary>
        /// Both arguments are required. Subscribing here ties this instance to the context until
        /// Cleanup runs.
        /// </summary>
        public NoteTakingIdSelectorViewModel(IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext)
        {
            if (mapStorageAccess == null)
            {
                throw new ArgumentNullException("mapStorageAccess");
            }

            if (identifierContext == null)
            {
                throw new ArgumentNullException("identifierContext");
            }

            _mapStorageAccess = mapStorageAccess;
            _identifierContext = identifierContext;
            identifierContext.SelectedIdChanged += OnSelectedIdsChanged;

            SetupIDs();
        }

        public Identifier SelectedID1
        {
            get
            {
                return _identifierContext.Id1;
            }

            set
            {
                // Only the name is passed to the context, so a null value throws here.
                _identifierContext.ChangeId1(value.Name);
                RaisePropertyChanged(() => SelectedID1);
            }
        }

        public Identifier SelectedID2
        {
            get
            {
                return _identifierContext.Id2;
            }

            set
            {
                _identifierContext.ChangeId2(value.Name);
                RaisePropertyChanged(() => SelectedID2);
            }
        }

        public Identifier SelectedID3
        {
            get
            {
                return _identifierContext.Id3;
            }

            set
            {
                _identifierContext.ChangeId3(value.Name);
                RaisePropertyChanged(() => SelectedID3);
            }
        }

        public bool ShowId2
        {
            get
            {
                return _identifierContext.Id2Visible;
            }

            set
            {
                _identifierContext.ChangeId2Visibility(value);
                RaisePropertyChanged(() => ShowId2);
            }
        }

        public bool ShowId3
        {
            get
            {
                return _identifierContext.Id3Visible;
            }

            set
            {
                _identifierContext.ChangeId3Visibility(value);
                RaisePropertyChanged(() => ShowId3);
            }
        }

        public ICommand ShowIdSelectorLightboxCommand
        {
            get
            {
                return _showIdSelectorLightboxCommand ?? (_showIdSelectorLightboxCommand = new RelayCommand<string>(ShowIdSelectorLightbox));
            }
        }

        /// <summary>
        /// A private copy of the cached storage's identifiers, taken once in SetupIDs and not
        /// reloaded afterwards.
        /// </summary>
        protected IList<Identifier> Identifiers
        {
            get
            {
                return _identifiers;
            }

            set
            {
                _identifiers = value;
                RaisePropertyChanged(() => Identifiers);
            }
        }

        public override void Cleanup()
        {
            _identifierContext.SelectedIdChanged -= OnSelectedIdsChanged;
        }

        /// <summary>
        /// Any change in the context may affect any selection or visibility, so all five are
        /// refreshed together.
        /// </summary>
        private void OnSelectedIdsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => SelectedID1);
            RaisePropertyChanged(() => SelectedID2);
            RaisePropertyChanged(() => SelectedID3);
            RaisePropertyChanged(() => ShowId2);
            RaisePropertyChanged(() => ShowId3);
        }

        private void SetupIDs()
        {
            IList<Identifier> identifiersFromDB = _mapStorageAccess.CachedStorage.AsMapStorage().GetAllIdentifiers();
            // Copied into a new list so that later changes to the storage's list don't reach this
            // view model.
            Identifiers = new List<Identifier>(identifiersFromDB);
        }

        /// <summary>
        /// The id string passed to the command goes into the lightbox message, and the lightbox is
        /// shown under the "notes" key.
        /// </summary>
        private void ShowIdSelectorLightbox(string id)
        {
            LightboxMessage.ShowLightbox(new IdSelectorLightboxViewModel.IdSelectorMessage(id), "notes");
        }
    }
}
