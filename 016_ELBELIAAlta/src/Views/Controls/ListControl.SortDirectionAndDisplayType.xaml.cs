/*
 * Two list control option enums, both numbered from 1, so the default value zero matches no named
 * member.
 */
#nullable enable
using ELBELIA.Alta.ViewModels;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ELBELIA.Alta.Views.Controls;

public enum ListControlSortDirection
{
    MapNameA_Z = 1,
    MapNameZ_A = 2,
    HarvestDate_Old_New = 3,
    HarvestDate_New_Old = 4,
}

public enum DisplayType
{
    DataGrid = 1,
    ListBox = 2,
    Form = 3,
}
