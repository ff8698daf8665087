/*
 * Picks an icon view for a spatial attribute. The input may be an attribute view model, a plain
 * name string, or any value the SpatialAttribute helpers can classify. Identifiers get a pin, or a
 * wrench for the reserved filter identifier, and extras get a box. Traits go through GetFromName,
 * which asks the shared trait icon provider and falls back to a few built-in names. Anything else
 * gets the default chart icon.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using DorneBex.Wpf.Views;
using JIcon = DorneBex.Mvvm.AppIcon;

namespace ELBELIA.Alta.Views.Converters
{
	class TraitNameToImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is SpatialAttributeViewModel attribute)
			{
				switch (attribute.SpatialAttributeType)
				{
					case SpatialAttributeType.Identifier:
						if (ReservedIdentifiers.IdentifierFilterIdentifier.Equals(attribute.Attribute))
						{
							return new AppIconView { Icon = JIcon.WrenchFill };
						}
						return new AppIconView { Icon = JIcon.PinEdgeFill };
					case SpatialAttributeType.Trait:
						return GetFromName(attribute.Name);
					case SpatialAttributeType.Extra:
						return new AppIconView { Icon = JIcon.BoxSeam };
					default:
						return DefaultIcon;
				}
			}

			if (value is string s && !string.IsNullOrEmpty(s))
			{
				return GetFromName(s);
			}

			// Fallback for other values; Undefined, and any type without a case below, ends with
			// the default icon.
			var attrType = SpatialAttribute.GetAttributeType(value);
			if (attrType is not SpatialAttributeType.Undefined)
			{
				var name = SpatialAttribute.GetAttributeName(value);

				switch (attrType)
				{
					case SpatialAttributeType.Identifier:
						// Here the raw value, not a name taken from it, is compared with the
						// reserved identifier.
						if (ReservedIdentifiers.IdentifierFilterIdentifier.Equals(value))
						{
							return new AppIconView { Icon = JIcon.WrenchFill };
						}
						return new AppIconView { Icon = JIcon.PinEdgeFill };
					case SpatialAttributeType.Trait:
						return GetFromName(name);
					case SpatialAttributeType.Extra:
						return new AppIconView { Icon = JIcon.BoxSeam };
				}
			}

			return DefaultIcon;
		}

		/// <summary>
		/// Builds a new view on every read, so no single element ends up shown in two places.
		/// </summary>
		protected object DefaultIcon => new AppIconView
		{
			Icon = JIcon.BarChartLineFill,
			IconColor = new SolidColorBrush(SpatialStyleMaker.CombineObservationsOnlyColor)
		};

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return "";
		}

		private object GetFromName(string name)
		{
			try
			{
				return TraitIconProvider.Instance.CreateIcon(name);
			}
			catch(Exception e)
			{
				// A failing provider is logged and the name is then matched against the fixed list
				// below; any result returned without an exception is used as is.
				Trace.WriteLine(e);
			}

			switch (name)
			{
				case "Weight":
					var weightIcon = new AppIconView { Icon = JIcon.BoxSeam };
					// A resource reference looks the brush up by key and follows later changes to
					// that resource.
					weightIcon.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.Weight");
					return weightIcon;
				case "TestWeight":
				case "Test Weight":
					var testWeightIcon = new AppIconView { Icon = JIcon.BoxSeam };
					testWeightIcon.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.TestWeight");
					return testWeightIcon;
				case "Moisture":
					var moistureIcon = new AppIconView { Icon = JIcon.MoisturePercent };
					moistureIcon.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.Moisture");
					return moistureIcon;
				case "Current Traits":
					var currentTraitsIcon = new AppIconView { Icon = JIcon.BinocularsFill };
					currentTraitsIcon.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.CurrentTraits");
					return currentTraitsIcon;
			}

			return DefaultIcon;
		}
	}


}
