#nullable enable
using ELBELIA.Alta.ViewModels.Setup;

using System.Windows;
using System.Windows.Controls;
