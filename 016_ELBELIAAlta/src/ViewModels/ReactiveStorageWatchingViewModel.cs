/*
 * Base class for reactive view models that respond to map storage changes. The constructor
 * subscribes five virtual handlers to the storage events; each is empty here, so a derived class
 * overrides only the ones it needs, and the events reach those overrides. Cleanup removes the same
 * five subscriptions, so an override of Cleanup must call the base version, or the storage's
 * events keep holding the view model.
 */
using System;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ReactiveUI;

namespace ELBELIA.Alta.ViewModels
{
    public class ReactiveStorageWatchingViewModel : ReactiveObject, ICleanup
    {
        protected IMapStorageAccess StorageAccess { get; private set; }

        public ReactiveStorageWatchingViewModel(IMapStorageAccess storageAccess)
        {
            if (storageAccess == null)
                throw new ArgumentNullException("storageAccess");

            StorageAccess = storageAccess;

            StorageAccess.TraitDataChanged += OnTraitDataChanged;
            StorageAccess.IdentifierDataChanged += OnIdentifierDataChanged;
            StorageAccess.QuickNoteChanged += OnQuickNoteChanged;
            StorageAccess.TemplateChanged += OnTemplateChanged;
            StorageAccess.MapInfoUpdated += OnMapInfoUpdated;
        }

        protected virtual void OnIdentifierDataChanged(object sender, PlotDataChangedEventArgs<IdentifierDataKey> e)
        {

        }

        protected virtual void OnMapInfoUpdated(object sender, MapInfoUpdatedEventArgs e)
        {

        }

        protected virtual void OnQuickNoteChanged(object sender, QuickNoteChangedEventArgs e)
        {

        }

        protected virtual void OnTemplateChanged(object sender, TemplateChangedEventArgs e)
        {

        }

        protected virtual void OnTraitDataChanged(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
        {

        }

        public virtual void Cleanup()
        {
            StorageAccess.TraitDataChanged -= OnTraitDataChanged;
            StorageAccess.IdentifierDataChanged -= OnIdentifierDataChanged;
            StorageAccess.QuickNoteChanged -= OnQuickNoteChanged;
            StorageAccess.TemplateChanged -= OnTemplateChanged;
            StorageAccess.MapInfoUpdated -= OnMapInfoUpdated;
        }
    }
}
