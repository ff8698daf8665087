#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Properties;
using ELBELIA.Plugins;

using DorneBex.Mvvm;

using System.ComponentModel.DataAnnotations;

namespace ELBELIA.Alta.ViewModels.Setup;
