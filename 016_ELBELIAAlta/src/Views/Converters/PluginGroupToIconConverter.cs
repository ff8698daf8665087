/*
 * Maps a plugin group's name to an icon view for binding, using the connection icon for unknown
 * names and for values that are not a PluginGrouping. Matching is exact and case-sensitive, a new
 * view is built on each call, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ELBELIA.Plugins;
using DorneBex.Mvvm;
using DorneBex.Wpf.Views;

namespace ELBELIA.Alta.Views.Converters
{
	class PluginGroupToIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			AppIconView icon = new();
			AppIcon graphic = AppIcon.Connection;

			if (value is PluginGrouping group)
			{
				switch (group.GroupName)
				{
					case "Devices":
						graphic = AppIcon.BluetoothSamplerFill;
						break;
					case "GrainGageAttachments":
						graphic = AppIcon.BluetoothSamplerFill;
						break;
					case "GrainGages":
						graphic = AppIcon.DatabaseEditFill;
						break;
					case "ObservationWedges":
						graphic = AppIcon.BinocularsFill;
						break;
				}
			}

			icon.Icon = graphic;
			return icon;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
