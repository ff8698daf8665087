/*
 * Holds a whole-number trait value for one plot as text. It saves the parsed number, or deletes
 * the stored value when the text is empty.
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
    /// A view model for integer trait data for a specific plot/trait.
    /// </summary>
    public class IntegerTraitData : TraitDataViewModel
    {
        public IntegerTraitData(Trait trait, TraitData traitData, INoteTakingNavigator noteTakingNavigator, IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, IBackupLog backupLogger)
            : base(trait, traitData, noteTakingNavigator, mapStorageAccess, identifierContext, backupLogger)
        {
        }

        protected override bool CanSaveValue()
        {
            if (string.IsNullOrEmpty(StringValue))
            {
                return true;
            }

            int dummy;
            // Rejects decimals and out-of-range text. For example, "3.0" or "2147483648" both
            // fail, so they never reach Convert.ToInt32 in Save.
            if (!int.TryParse(StringValue, out dummy))
            {
                return false;
            }

            return true;
        }

        protected override void Save()
        {
            // Empty text deletes the stored value, which keeps the database entry null.
            if (!string.IsNullOrEmpty(StringValue))
            {
                MapStorageAccess.Storage.AsMapStorage().SaveTraitData(Convert.ToInt32(StringValue, CultureInfo.CurrentCulture), TraitData.TraitKey);
            }
            else
            {
                MapStorageAccess.Storage.AsMapStorage().DeleteTraitData(TraitData.TraitKey);
            }

            // LastSaved records the text as entered, whether it was saved or deleted.
            LastSaved = StringValue;
        }
    }
}
