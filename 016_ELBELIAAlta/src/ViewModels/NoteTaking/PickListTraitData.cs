/*
 * Holds a pick-list trait value for one plot, offering the trait's list of allowed values. It
 * listens to map storage for trait saves and template changes so the list stays current, and
 * removes those handlers in Cleanup. Entering text that exactly matches an allowed value that is
 * shorter than the trait's length saves it and moves to the next entry at once.
 */
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    /// <summary>
    /// A view model representing pick list trait data for a specific plot/trait.
    /// </summary>
    public class PickListTraitData : TraitDataViewModel
    {
        public PickListTraitData(Trait trait, TraitData traitData, INoteTakingNavigator notesNavigator, IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, IBackupLog backupLogger)
            : base(trait, traitData, notesNavigator, mapStorageAccess, identifierContext, backupLogger)
        {
            // These subscriptions keep this instance alive through map storage until Cleanup
            // removes them.
            mapStorageAccess.TraitSaved += OnTraitSaved;
            mapStorageAccess.TemplateChanged += OnTemplateChanged;
        }

        private void OnTemplateChanged(object sender, TemplateChangedEventArgs e)
        {
            RaisePropertyChanged(() => SelectableValues);
        }

        /// <summary>
        /// This is performed when the view model is no longer needed.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            MapStorageAccess.TraitSaved -= OnTraitSaved;
            MapStorageAccess.TemplateChanged -= OnTemplateChanged;
        }

        private void OnTraitSaved(object sender, TraitSavedEventArgs e)
        {
            // Matches by trait name, then swaps in the saved trait so SelectableValues reads its
            // new list.
            if ((e.Trait != null) && (e.Trait.Name == Trait.Name))
            {
                Trait = e.Trait;
                RaisePropertyChanged(() => SelectableValues);
            }
        }

        protected override bool CanSaveValue()
        {
            // Any text can be saved, including text that is not in the pick list.
            return true;
        }

        public List<string> SelectableValues
        {
            get { return Trait.PickListValues; }
        }

        /// <summary>
        /// Provides the value entered for this trait. Textual values
        /// are case-sensitive, e.g. 'one' and 'ONE' are NOT the same.
        /// </summary>
        /// <value>The string value.</value>
        public override string StringValue
        {
            get
            {
                return base.StringValue;
            }

            set
            {
                base.StringValue = value;
                // Auto-advance needs an exact list match and a value shorter than Trait.Length.
                // For example, with a length of 3, "AB" advances but "ABC" does not.
                if (SelectableValues.Contains(value))
                {
                    if (value.Length < Trait.Length)
                    {
                        SaveAndMoveNext();
                    }
                }
            }
        }

        protected override void Save()
        {
            // Empty text deletes the stored value instead of saving an empty string.
            if (!string.IsNullOrEmpty(StringValue))
            {
                MapStorageAccess.Storage.AsMapStorage().SaveTraitData(StringValue, TraitData.TraitKey);
            }
            else
            {
                MapStorageAccess.Storage.AsMapStorage().DeleteTraitData(TraitData.TraitKey);
            }

            LastSaved = StringValue;
        }
    }
}
