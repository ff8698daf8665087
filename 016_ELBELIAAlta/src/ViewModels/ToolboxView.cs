/*
 * Toolbox views in declaration order, so they take the implicit values 0 through 9.
 */
#nullable enable
using System.ComponentModel.DataAnnotations;

using ELBELIA.Plugins;
using DorneBex.Mvvm;


namespace ELBELIA.Alta.ViewModels;

public enum ToolboxView
{
    Cycle,
    Export,
    FourRowGenerator,
    HarvestEnable,
    Import,
    MoistureCurveWizard,
    Analysis,
    TestWeightCalibration,
    Wait,
    CloseCurrent,
}
