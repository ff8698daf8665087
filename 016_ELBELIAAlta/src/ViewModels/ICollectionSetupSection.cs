/*
 * Contract for a setup section: a header string and an asynchronous command for advancing from it.
 */
#nullable enable
using CommunityToolkit.Mvvm.Input;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;

using System.Collections.Concurrent;

namespace ELBELIA.Alta.ViewModels;

public interface ICollectionSetupSection
{
    string Header { get; }

    IAsyncRelayCommand NextCommand { get; }
}
