/*
 * Holds the values read for one identifier on a plot, with a date, a number and a text value side
 * by side, and checks the three id properties as they are set. SqlDateTime and SqlDouble let the
 * date and number stay null when no value is given.
 */
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Properties;
using System.Data.SqlTypes;
namespace ELBELIA.Alta.ViewModels.Helpers;

public class IdentifierData
{
    private int _identifierId;
    private int _plotId;
    private int _subPlotId;

    public SqlDateTime DateData { get; set; }

    public int IdentifierId
    {
        get => _identifierId;
        set
        {
            // Zero is accepted here and only negatives throw. PlotId differs and also rejects
            // zero.
            if (value < 0)
                throw new IdentifierException(Resource.IdentifierData_PlotId_Zero_or_negitive_number_error);
            _identifierId = value;
        }
    }

    public SqlDouble NumericData { get; set; }

    public int PlotId
    {
        get => _plotId;
        set
        {
            // A PlotId of 0 or less throws, so a valid plot id is always at least 1.
            if (value <= 0)
                throw new IdentifierException(Resource.IdentifierData_PlotId_Zero_or_negitive_number_error);
            _plotId = value;
        }
    }

    public int Range { get; set; }

    public int Row { get; set; }

    public string StringData { get; set; }

    public int StringDataId { get; set; }

    public int SubPlotId
    {
        get => _subPlotId;
        set
        {
            // This uses the same rule and message as IdentifierId: 0 is allowed and -1 throws.
            if (value < 0)
                throw new IdentifierException(Resource.IdentifierData_PlotId_Zero_or_negitive_number_error);
            _subPlotId = value;
        }
    }
}
