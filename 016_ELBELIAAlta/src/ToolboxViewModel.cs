#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Services;
using ELBELIA.Alta.ViewModels.Setup;

using DorneBex.Mvvm;
