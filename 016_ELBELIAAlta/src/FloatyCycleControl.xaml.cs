#nullable enable
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views.Controls;

using Windows.Win32;
using Windows.Win32.Foundation;
