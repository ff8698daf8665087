/*
 * Builds a context menu from an installed plugin's command list. The menu takes the plugin view
 * model as its DataContext and starts with a disabled title item bound to Manifest.PluginName and
 * a separator. Each command then gets a menu item whose DataContext is that command, with its
 * text, icon and command bound to it. Icons pass through a nested converter that resizes the
 * element another converter produces.
 */
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Converters;
using ELBELIA.PluginManager.ViewModels;
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ELBELIA.PluginManager.Views.Converters
{
	public class PluginItemsToContextMenuConverter : IValueConverter
	{
		private readonly PluginMenuItemIconConverter _iconConverter = new PluginMenuItemIconConverter();
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var item = value as InstalledPluginViewModel;
			// Any other value, and a plugin whose PluginCommands is null, yield null instead of a
			// menu; an empty command list still yields the title and separator.
			if (item == null)
			{
				return null;
			}

			var commands = item.PluginCommands;
			if (commands != null)
			{
				var menu = new ContextMenu { DataContext = item };
				var header = new TextBlock
				{
					FontSize = 17,
					FontWeight = FontWeights.Bold,
					Margin = new Thickness(2),
					Foreground = Brushes.Black
				};
				header.SetBinding(TextBlock.TextProperty, new Binding("Manifest.PluginName"));
				// Disabled so the title row can't be invoked like a command.
				menu.Items.Add(new MenuItem { IsEnabled = false, Header = header });

				menu.Items.Add(new Separator());
				foreach (var cmdItem in commands)
				{
					var textBlock = new TextBlock
					{
						VerticalAlignment = VerticalAlignment.Center,
						FontSize = 16,
						Margin = new Thickness(5),
					};
					// The text block has no DataContext of its own, so this binding resolves
					// against the command item set on its menu item.
					textBlock.SetBinding(TextBlock.TextProperty, new Binding(Core.GetPropertyName<string>(() => cmdItem.CommandName)));

					var menuItem = new MenuItem
					{
						Header = textBlock,
						DataContext = cmdItem,
					};
					menuItem.SetBinding(MenuItem.IconProperty, new Binding(Core.GetPropertyName<ButtonIcons>(() => cmdItem.Icon)) { Converter = _iconConverter });
					menuItem.SetBinding(MenuItem.CommandProperty, new Binding(Core.GetPropertyName<ICommand>(() => cmdItem.Command)));

					menu.Items.Add(menuItem);
				}
				return menu;
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private class PluginMenuItemIconConverter : IValueConverter
		{
			private readonly EnabledButtonIconConverter _converter = new EnabledButtonIconConverter();

			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				// Non-FrameworkElement results become null through the as cast; elements are
				// capped at 24 high and centred.
				var res = _converter.Convert(value, targetType, parameter, culture) as FrameworkElement;
				if (res != null)
				{
					res.MaxHeight = 24;
					res.VerticalAlignment = VerticalAlignment.Center;
					res.HorizontalAlignment = HorizontalAlignment.Center;
				}
				return res;
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return _converter.ConvertBack(value, targetType, parameter, culture);
			}
		}////class
	}////class
}////namespace
