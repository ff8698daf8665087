#nullable enable
using ELBELIA.Alta.Views.Controls;

using Windows.Win32;
using Windows.Win32.Foundation;

namespace ELBELIA.Alta.Views.Controls;
