/*
 * Keeps the list of traits a user can pick from, merging editable map traits with system traits,
 * and tracks a single selection and a multiple selection. The constructor subscribes to the save
 * and delete events of the storages, and each event rebuilds the list through CombineTraits and
 * drops selections that are no longer present. Setting Traits also refills an observable
 * SourceList and raises TraitsChanged. Cleanup detaches the handlers, and Dispose also disposes
 * the source list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using GalaSoft.MvvmLight;

namespace ELBELIA.Alta.ViewModels
{
    public class TraitSelectorViewModel : ViewModelBase, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// A mirror of Traits for observable consumers, refilled by the Traits setter.
        /// </summary>
        private readonly SourceList<Trait> _traitsObservable = new SourceList<Trait>();
        private readonly IMapStorageAccess _mapStorage;
        private readonly ISystemStorage _systemStorage;
        private IList<Trait> _selectedTraits;
        private IList<Trait> _traits;
        private Trait _selectedTrait;

        public TraitSelectorViewModel(ISystemStorage systemStorage, IMapStorageAccess mapStorage)
        {
            if (systemStorage == null)
            {
                throw new ArgumentNullException(nameof(systemStorage));
            }

            if (mapStorage == null)
            {
                throw new ArgumentNullException(nameof(mapStorage));
            }

            _systemStorage = systemStorage;
            _mapStorage = mapStorage;

            // These subscriptions keep this view model referenced by the storages until Cleanup
            // removes them.
            _mapStorage.TraitSaved += OnTraitSaved;
            _mapStorage.TraitDeleted += OnTraitDeleted;
            _systemStorage.TraitSaved += OnTraitSaved;

            // The first fill goes through the setter, so the observable list and the change events
            // are populated from the start.
            Traits = CombineTraits(_mapStorage.CachedStorage.AsMapStorage(), _systemStorage);
            // Starts as an empty mutable list, so Refresh can remove entries from it in place.
            SelectedTraits = new List<Trait>();
        }

        public override void Cleanup()
        {
            base.Cleanup();

            // Must mirror the constructor's subscriptions exactly so that no handler is left
            // attached.
            _mapStorage.TraitSaved -= OnTraitSaved;
            _mapStorage.TraitDeleted -= OnTraitDeleted;
            _systemStorage.TraitSaved -= OnTraitSaved;
        }

        public void Dispose()
        {
            Cleanup();
            _traitsObservable.Dispose();
        }

        /// <summary>
        /// The message of the newer screens that loaded this selector; null until it appears.
        /// </summary>
        public TraitSelectorMessage Message { get; private set; }

        /// <summary>
        /// The traits as an observable list, in step with <see cref="Traits"/>.
        /// </summary>
        public IObservableList<Trait> TraitsObservable => _traitsObservable;

        public Task OnAppearing(TraitSelectorMessage message)
        {
            Message = message;
            return Task.CompletedTask;
        }

        public Task OnAppeared(TraitSelectorMessage message)
        {
            Message = message;
            return Task.CompletedTask;
        }

        private void OnTraitDeleted(object sender, TraitDeletedEventArgs e)
        {
            Refresh();
        }

        private void OnTraitSaved(object sender, TraitSavedEventArgs e)
        {
            Refresh();
        }

        public IList<Trait> SelectedTraits
        {
            get
            {
                return _selectedTraits;
            }

            set
            {
                _selectedTraits = value;
                RaisePropertyChanged(() => SelectedTraits);
            }
        }

        public Trait SelectedTrait
        {
            get
            {
                return _selectedTrait;
            }

            set
            {
                _selectedTrait = value;
                RaisePropertyChanged(() => SelectedTrait);
            }
        }

        public IList<Trait> Traits 
        {
            get
            {
                return _traits;
            }

            private set
            {
                _traits = value;
                // Clearing and refilling inside a single Edit gives subscribers one batched change
                // instead of two separate updates.
                _traitsObservable.Edit(list =>
                {
                    list.Clear();
                    list.AddRange(value);
                });
                RaisePropertyChanged(() => Traits);
                RaiseTraitsChanged();
            }
        }

        public event EventHandler TraitsChanged;

        protected virtual void RaiseTraitsChanged()
        {
            TraitsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Refresh()
        {
            Traits = CombineTraits(_mapStorage.CachedStorage.AsMapStorage(), _systemStorage);
            // Contains relies on Trait equality, and a selected trait that is no longer in the
            // rebuilt list is cleared.
            if (SelectedTrait != null && !Traits.Contains(SelectedTrait))
            {
                SelectedTrait = null;
            }

            if (SelectedTraits != null)
            {
                // ToList takes a snapshot first, because removing items from SelectedTraits while
                // enumerating it would throw.
                foreach (var trait in SelectedTraits.Where(trait => !Traits.Contains(trait)).ToList())
                {
                    SelectedTraits.Remove(trait);
                }

                // Raised explicitly because the list was changed in place and its setter did not
                // run.
                RaisePropertyChanged(() => SelectedTraits);
            }
        }

        public static IList<Trait> CombineTraits(Storage.Map.IMapStorage mapStorage, ISystemStorage systemStorage)
        {
            // Only want traits that are editable and not the weight/moisture traits for the screen
            var mapTraits = mapStorage.GetAllTraits()?.Where(t => t.DataSource != TraitDataSource.Device && !t.Hidden && !"Weight".Equals(t.Name) && !"TestWeight".Equals(t.Name) && !"Moisture".Equals(t.Name)).ToList() ??
                      new List<Trait>();

            // A system trait is added only when no map trait has the same name, and .Result blocks
            // until the system traits load. For example, map traits Color and Yield plus system
            // traits Color and Variety give Color (from the map), Variety and Yield.
            foreach (var trait in systemStorage.GetAllTraits().Result.Where(trait => mapTraits.All(t => t.Name != trait.Name)))
            {
                mapTraits.Add(trait);
            }

            // Sorts by name in the current culture, and the method returns a new list.
            mapTraits.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
            return new List<Trait>(mapTraits);
        }

        public const int MaxTraits = 30;
    }
}
