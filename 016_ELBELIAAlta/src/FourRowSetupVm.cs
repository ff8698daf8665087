#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ELBELIA.Alta.Commands;
using ELBELIA.Alta.Configuration;
using ELBELIA.Alta.Data;
using ELBELIA.Alta.Helpers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Services;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.ViewModels.Repetition;

using System.ComponentModel.DataAnnotations;
using System.Text.Json;
