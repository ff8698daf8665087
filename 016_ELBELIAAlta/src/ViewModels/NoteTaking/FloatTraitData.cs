/*
 * Holds a floating-point trait value for one plot as text. The text is checked and converted with
 * the current culture, and an empty entry deletes the stored value instead of saving one.
 */
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using System;
using System.Globalization;

namespace ELBELIA.Alta.ViewModels.NoteTaking
{
    /// <summary>
    /// A view model for float trait data for a specific plot/trait.
    /// </summary>
    public class FloatTraitData : TraitDataViewModel
    {
        public FloatTraitData(Trait trait, TraitData traitData, INoteTakingNavigator noteTakingNavigator, IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, IBackupLog backupLogger)
            : base(trait, traitData, noteTakingNavigator, mapStorageAccess, identifierContext, backupLogger)
        {
        }

        protected override bool CanSaveValue()
        {
            // Empty text is accepted because Save treats it as a delete.
            if (string.IsNullOrEmpty(StringValue))
            {
                return true;
            }

            double dummy;
            return double.TryParse(StringValue, out dummy);
        }

        protected override void Save()
        {
            if (!string.IsNullOrEmpty(StringValue))
            {
                MapStorageAccess.Storage.AsMapStorage().SaveTraitData(Convert.ToDouble(StringValue, CultureInfo.CurrentCulture), TraitData.TraitKey);
            }
            else
            {
                MapStorageAccess.Storage.AsMapStorage().DeleteTraitData(TraitData.TraitKey);
            }

            // LastSaved is updated on both the save and the delete path.
            LastSaved = StringValue;
        }
    }
}
