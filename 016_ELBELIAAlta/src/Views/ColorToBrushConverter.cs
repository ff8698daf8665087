using DorneBex.Core.Caching;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ELBELIA.Alta.Views;

/// <summary>
/// a <see cref="IValueConverter"/> from <see cref="Color"/> to a cached <see cref="Brush"/>
/// </summary>
public sealed class ColorToBrushConverter : IValueConverter
{
	internal static readonly ColorToBrushConverter Default = new ColorToBrushConverter();

	/// <summary>
	/// Brushes are cached per colour, holding at most 100 entries and evicting the least recently
	/// used. Each brush is frozen before caching, which makes it read-only and usable from any
	/// thread, so one instance can be shared by many bindings.
	/// </summary>
	static readonly LruCache<global::System.Windows.Media.Color, global::System.Windows.Media.Brush> TraitBrushes = new(
			valueFactory: c =>
			{
				var brush = new SolidColorBrush(c);
				brush.Freeze();
				return brush;
			},
			capacity: 100);

	/// <summary>
	/// Converts <see cref="Color"/> to <see cref="Brush"/>
	/// </summary>
	/// <param name="value"></param>
	/// <param name="targetType"></param>
	/// <param name="parameter"></param>
	/// <param name="culture"></param>
	/// <returns></returns>
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is global::System.Windows.Media.Color color)
			return TraitBrushes.Get(color);

		// Any value that is not a Color, including null, gets DefaultBrush, or Transparent when no
		// DefaultBrush is set.
		return DefaultBrush ?? Brushes.Transparent;
	}

	/// <summary>
	/// A brush to return for invalid conversions
	/// </summary>
	public Brush DefaultBrush { get; set; }

	/// <summary>
	/// Not supported
	/// </summary>
	/// <param name="value"></param>
	/// <param name="targetType"></param>
	/// <param name="parameter"></param>
	/// <param name="culture"></param>
	/// <returns></returns>
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
