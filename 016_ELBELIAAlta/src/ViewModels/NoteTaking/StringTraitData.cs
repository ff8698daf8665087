/*
 * Holds a free-text trait value for one plot. Any text is accepted, non-empty text is saved as is,
 * and an empty entry deletes the stored value.
 */
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    /// <summary>
    /// A view model representing string trait data for a specific plot/trait.
    /// </summary>
    public class StringTraitData : TraitDataViewModel
    {
        public StringTraitData(Trait trait, TraitData traitData, INoteTakingNavigator noteTakingNavigator, IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, IBackupLog backupLogger)
            : base(trait, traitData, noteTakingNavigator, mapStorageAccess, identifierContext, backupLogger)
        {
        }

        protected override bool CanSaveValue()
        {
            return true;
        }

        protected override void Save()
        {
            // Empty and null text are treated the same and both delete the stored value.
            if (!string.IsNullOrEmpty(StringValue))
            {
                MapStorageAccess.Storage.AsMapStorage().SaveTraitData(StringValue, TraitData.TraitKey);
            }
            else
            {
                MapStorageAccess.Storage.AsMapStorage().DeleteTraitData(TraitData.TraitKey);
            }

            // LastSaved takes the current text after either path.
            LastSaved = StringValue;
        }
    }
}
