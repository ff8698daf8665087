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
	/// <summary>
	/// Picks an icon for a spatial attribute view model, a trait name string, or any value
	/// SpatialAttribute can classify; everything else falls back to DefaultIcon.
	/// </summary>
	class TraitNameToImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is SpatialAttributeViewModel attribute)
			{
				switch (attribute.SpatialAttributeType)
				{
					case SpatialAttributeType.Identifier:
						// The reserved identifier-filter identifier gets a wrench so it stands
						// apart from ordinary identifiers.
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

			// Empty or null strings skip name lookup and fall through to the attribute-type check,
			// then DefaultIcon.
			if (value is string s && !string.IsNullOrEmpty(s))
			{
				return GetFromName(s);
			}

			var attrType = SpatialAttribute.GetAttributeType(value);
			if (attrType is not SpatialAttributeType.Undefined)
			{
				var name = SpatialAttribute.GetAttributeName(value);

				switch (attrType)
				{
					case SpatialAttributeType.Identifier:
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
		/// Builds a new view on every read, so each caller gets its own element rather than sharing
		/// one parent.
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

		/// <summary>
		/// The provider is tried first; if it throws, the error is traced and a few known names get
		/// fixed icons instead.
		/// </summary>
		private object GetFromName(string name)
		{
			try
			{
				return TraitIconProvider.Instance.CreateIcon(name);
			}
			catch(Exception e)
			{
				Trace.WriteLine(e);
			}

			switch (name)
			{
				case "Weight":
					var avi = new AppIconView { Icon = JIcon.BoxSeam };
					// A resource reference, not a fixed brush, so the colour follows theme
					// changes.
					avi.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.Weight");
					return avi;
				// Both spellings map to the same icon and brush.
				case "TestWeight":
				case "Test Weight":
					var avi2 = new AppIconView { Icon = JIcon.BoxSeam };
					avi2.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.TestWeight");
					return avi2;
				case "Moisture":
					var avi3 = new AppIconView { Icon = JIcon.MoisturePercent };
					avi3.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.Moisture");
					return avi3;
				case "Current Traits":
					var avi4 = new AppIconView { Icon = JIcon.BinocularsFill };
					avi4.SetResourceReference(AppIconView.IconColorProperty, "Alta.Brush.CurrentTraits");
					return avi4;
			}

			return DefaultIcon;
		}
	}


}
