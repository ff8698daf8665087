namespace ELBELIA.Alta
{
    using System;
    using FakeItEasy;
    using ELBELIA.Alta.Views;
    using ELBELIA.Devices;
    using JS.Common.Logging;
    using Views;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Media;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Media;
    using JS.Common;
    using JS.Common.Extensions;
    using JS.Common.IO;
    using log4net.Util;
    using Storage.Map;
    using Storage.Map.SqlCe;
    using Storage.Map.SQLite;
    using Storage.System.SqlCe;
    using System.Windows.Controls;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using ELBELIA.Alta.Map;
    using ELBELIA.Alta.Storage.System;
    using ELBELIA.Alta.Storage;

    /// <summary>
    /// Gives one shared on-screen ten-key window for the whole application, with a hook that swaps
    /// in a fake when unit tests run.
    /// </summary>
    public class FloatingTenKey
    {
        /// <summary>
        /// Created lazily on first use of Window and then reused, so every caller shows the same
        /// window instance.
        /// </summary>
        private static FloatingTenKeyWindow _10Key;

        public static IFloatingTenKey Window
        {
            get
            {
                // Under test no real WPF window is ever built; the preset TenKeyMock is used, or
                // else a fresh fake is returned on each call.
                if (IsUnitTest)
                {
                    return TenKeyMock ?? A.Fake<IFloatingTenKey>();
                }
                else
                {
                    // The running program's ten-key is its one registered IFloatingTenKey, so old and
                    // new callers share one window. Without a running program the window is built
                    // lazily and never recreated here, so a window that has been closed stays in
                    // this field.
                    return DorneBex.Mvvm.Mvvm.Current?.Container.Get<IFloatingTenKey>() ?? (_10Key ?? (_10Key = new FloatingTenKeyWindow()));
                }
            }
        }

        /// <summary>
        /// Must be set before the first Window access; once the real window exists this flag only
        /// decides which branch is read.
        /// </summary>
        public static bool IsUnitTest { get; set; }

        public static IFloatingTenKey TenKeyMock { get; set; }

        /// <summary>
        /// Errors are logged and swallowed, so a failure to show the keypad never reaches the
        /// caller.
        /// </summary>
        public static void ShowTenKey()
        {
            try
            {
                var win = Window;
                // Restores a minimized keypad before showing it, so a second request brings back a
                // window the user minimized.
                win.WindowState = System.Windows.WindowState.Normal;

                // Show has its own catch so that an InvalidOperationException from it is logged
                // and BringIntoView still runs.
                try
                {
                    win.Show();
                }
                catch (InvalidOperationException ex)
                {
                    ErrorLogger.Error(ex.Message, ex);
                }

                win.BringIntoView();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// A representation of a group of colors that can be used to differentiate different values.
    /// </summary>
    [Serializable]
    public class ColorPallet : IEquatable<ColorPallet>
    {
        private static ColorPallet _sassy;
        private static ColorPallet _default;
        private static ColorPallet _moon;
        [NonSerialized]
        private Brush _brush;
        private static ColorPallet _garden;
        private static ColorPallet _elemental;
        private static ColorPallet _avoidance;
        private static ColorPallet _candy;
        private static ColorPallet _autumn;
        private static ColorPallet _swimming;
        private static ColorPallet _contrasts;
        private static ColorPallet _bold;
        private static ColorPallet _rainbow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorPallet" /> class.
        /// </summary>
        public ColorPallet()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorPallet" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isLight">if set to <c>true</c> [is light].</param>
        /// <param name="colors">The colors.</param>
        public ColorPallet(string name, bool isLight, params Color[] colors)
        {
            Colors = colors;
            Name = name;
            IsLight = isLight;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColorPallet"/> class.
        /// </summary>
        /// <param name="info">Used when deserializing an object.</param>
        /// <param name="context">The context.</param>
        public ColorPallet(SerializationInfo info, StreamingContext context)
        {
            // Rebuilds Colors from the "length" entry and the "0".."n-1" string entries that
            // GetObjectData writes. Name and IsLight are not part of that data, so after
            // deserializing they keep their defaults.
            var count = info.GetInt32("length");
            Colors = new Color[count];
            for (var i = 0; i < count; i++)
            {
                // Keys use the invariant culture so that the reader's and writer's key names match
                // under any culture.
                var colorString = info.GetString(i.ToString(CultureInfo.InvariantCulture));
                Colors[i] = colorString.ConvertStringToColor();
            }
        }

        /// <summary>
        /// Gets the brush.
        /// </summary>
        /// <value>The brush.</value>
        public Brush PalletBrush
        {
            // Built once from Colors and then cached, so later changes to Colors do not change the
            // brush.
            get { return _brush ?? (_brush = GetPalletBrush()); }
        }

        /// <summary>
        /// Gets the colors.
        /// </summary>
        /// <value>The colors.</value>
        public Color[] Colors { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the default pallet.
        /// </summary>
        /// <value>The default.</value>
        public static ColorPallet Default
        {
            get
            {
                // Each built-in pallet is created on first access and cached in its static field,
                // so every read returns the same instance. Each one holds five colors, and its
                // name is a number string ("1".."12").
                return _default ?? (_default = new ColorPallet("1", false,
                                                  new[]
                                                  {
                                                      "5E0042".GetColorFromHexString(),
                                                      "8DB500".GetColorFromHexString(),
                                                      "2C2233".GetColorFromHexString(),
                                                      "00856A".GetColorFromHexString(),
                                                      "005869".GetColorFromHexString()
                                                  }));
            }
        }

        public static ColorPallet Sassy
        {
            get
            {
                return _sassy ?? (_sassy = new ColorPallet("2", false,
                                              new[]
                                              {
                                                  "4E44A6".GetColorFromHexString(),
                                                  "1C4D17".GetColorFromHexString(),
                                                  "589950".GetColorFromHexString(),
                                                  "66574D".GetColorFromHexString(),
                                                  "E68547".GetColorFromHexString()
                                              }));
            }
        }

        public static ColorPallet Moon
        {
            get
            {
                return _moon ?? (_moon = new ColorPallet("3", false,
                                            new[]
                                            {
                                                "300040".GetColorFromHexString(),
                                                "08297A".GetColorFromHexString(),
                                                "9C8142".GetColorFromHexString(),
                                                "45BD35".GetColorFromHexString(),
                                                "BF2A2A".GetColorFromHexString(),
                                            }));
            }
        }

        public static ColorPallet Garden
        {
            get
            {
                return _garden ?? (_garden = new ColorPallet("4", true,
                                               new[]
                                               {
                                                   "96CA2D".GetColorFromHexString(),
                                                   "7FC6BC".GetColorFromHexString(),
                                                   "B5E655".GetColorFromHexString(),
                                                   "4BB5C1".GetColorFromHexString(),
                                                   "F7CDCB".GetColorFromHexString()
                                               }));
            }
        }

        public static ColorPallet Elemental
        {
            get
            {
                return _elemental ?? (_elemental = new ColorPallet("5", false,
                                                      new[]
                                                      {
                                                          "E64661".GetColorFromHexString(),
                                                          "FFA644".GetColorFromHexString(),
                                                          "998A2F".GetColorFromHexString(),
                                                          "2C594F".GetColorFromHexString(),
                                                          "002D40".GetColorFromHexString()
                                                      }));
            }
        }

        public static ColorPallet Avoidance
        {
            get
            {
                return _avoidance ?? (_avoidance = new ColorPallet("6", false,
                                                       new[]
                                                       {
                                                           "35203B".GetColorFromHexString(),
                                                           "911146".GetColorFromHexString(),
                                                           "CF4A30".GetColorFromHexString(),
                                                           "ED8C2B".GetColorFromHexString(),
                                                           "728C1F".GetColorFromHexString()
                                                       }));
            }
        }

        public static ColorPallet Candy
        {
            get
            {
                return _candy ?? (_candy = new ColorPallet("7", true,
                                               new[]
                                               {
                                                   "3FB8AF".GetColorFromHexString(),
                                                   "FF3D7F".GetColorFromHexString(),
                                                   "7FC7AF".GetColorFromHexString(),
                                                   "FF9E9D".GetColorFromHexString(),
                                                   "DAD8A7".GetColorFromHexString()
                                               }));
            }
        }

        public static ColorPallet Autumn
        {
            get
            {
                return _autumn ?? (_autumn = new ColorPallet("8", false,
                                                 new[]
                                                 {
                                                     "332532".GetColorFromHexString(),
                                                     "644D52".GetColorFromHexString(),
                                                     "F77A52".GetColorFromHexString(),
                                                     "FF974F".GetColorFromHexString(),
                                                     "A49A87".GetColorFromHexString()
                                                 }));
            }
        }

        public static ColorPallet Swimming
        {
            get
            {
                return _swimming ?? (_swimming = new ColorPallet("9", true,
                                                   new[]
                                                   {
                                                       "96CA2D".GetColorFromHexString(),
                                                       "AEE662".GetColorFromHexString(),
                                                       "F7DDDB".GetColorFromHexString(),
                                                       "43C0C1".GetColorFromHexString(),
                                                       "85C6B8".GetColorFromHexString()
                                                   }));
            }
        }

        public static ColorPallet Contrasts
        {
            get
            {
                return _contrasts ?? (_contrasts = new ColorPallet("10", false,
                                                       new[]
                                                       {
                                                           "811CE8".GetColorFromHexString(),
                                                           "1F87FF".GetColorFromHexString(),
                                                           "FF2B4A".GetColorFromHexString(),
                                                           "E87E1C".GetColorFromHexString(),
                                                           "4DEB48".GetColorFromHexString(),
                                                       }));
            }
        }

        public static ColorPallet Bold
        {
            get
            {
                return _bold ?? (_bold = new ColorPallet("11", false,
                                             new[]
                                             {
                                                 "081661".GetColorFromHexString(),
                                                 "5F49FA".GetColorFromHexString(),
                                                 "94BDF0".GetColorFromHexString(),
                                                 "FFDF1F".GetColorFromHexString(),
                                                 "FA6A1B".GetColorFromHexString()
                                             }));
            }
        }

        public static ColorPallet Rainbow
        {
            get
            {
                return _rainbow ?? (_rainbow = new ColorPallet("12", false,
                                                   new[]
                                                   {
                                                       "D76C7E".GetColorFromHexString(),
                                                       "0097BD".GetColorFromHexString(),
                                                       "B1BF36".GetColorFromHexString(),
                                                       "FED940".GetColorFromHexString(),
                                                       "D05728".GetColorFromHexString()
                                                   }));
            }
        }

        /// <summary>
        /// Gets the pallet collection.
        /// </summary>
        /// <value>The pallets.</value>
        public static List<ColorPallet> Pallets
        {
            get
            {
                // A new list is built on each call, but the pallets in it are the shared cached
                // instances, in a fixed order.
                return new List<ColorPallet>
                       {
                           Default,
                           Sassy,
                           Moon,
                           Garden,
                           Elemental,
                           Avoidance,
                           Candy,
                           Autumn,
                           Swimming,
                           Contrasts,
                           Bold,
                           Rainbow
                       };
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is light.
        /// </summary>
        /// <value><c>true</c> if this instance is light; otherwise, <c>false</c>.</value>
        public bool IsLight { get; set; }

        /// <summary>
        /// Converts a tracit value index to a color.
        /// </summary>
        /// <param name="traitIndex">Index of the trait.</param>
        /// <returns>The color for the given index.</returns>
        public Color this[int traitIndex]
        {
            get
            {
                // A pallet with no colors falls back to the Default pallet at the same index.
                if (Colors == null)
                {
                    return Default[traitIndex];
                }
                // An index at or past the end gives DarkGray. For example, with five colors, index
                // 5 or higher is DarkGray.
                if (Colors.Length <= traitIndex)
                {
                    return System.Windows.Media.Colors.DarkGray;
                }
                // Only negative indexes can still be out of range at this point, and they map to
                // the first color.
                return traitIndex < 0 || traitIndex >= Colors.Length
                           ? Colors[0]
                           : Colors[traitIndex];
            }
        }

        #region Equality Methods

        /// <summary>
        /// Determines whether this instance and a specified object, which must also be a <see cref="ColorPallet" /> object, have the same value.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>
        /// true if <paramref name="other" /> is a <see cref="ColorPallet" /> and its value is the same as this instance; otherwise, false. If <paramref name="other" /> is null, the method returns false.
        /// </returns>
        public bool Equals(ColorPallet other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Catches the case where both share one array or both are null.
            if (Equals(Colors, other.Colors))
            {
                return true;
            }
            if (Colors == null || other.Colors == null || Colors.Length != other.Colors.Length)
            {
                return false;
            }
            // Colors are compared element by element through their string form, in order, so two
            // pallets with the same colors in a different order are not equal.
            var colors = Colors.Select(ColorExtensions.ConvertColorToString)
                .ToList();
            var otherColors = other.Colors.Select(ColorExtensions.ConvertColorToString)
                .ToList();

            return !colors.Where((t, i) => t != otherColors[i])
                .Any();

        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.Security.Permissions.SecurityPermission">
        /// The <see langword="LinkDemand" /> flag is not satisfied.-or- 
        /// The caller does not have the required permission.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is a null reference (Nothing in Visual Basic). </exception>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes one entry per color, keyed by its index, followed by "length". The
            // deserializing constructor depends on exactly these keys.
            var i = 0;
            foreach (var color in Colors)
            {
                info.AddValue(i.ToString(CultureInfo.InvariantCulture), color.ConvertColorToString());
                i++;
            }
            info.AddValue("length", Colors.Length);
        }

        #endregion Equality Methods

        /// <summary>
        /// Gets the pallet color.
        /// </summary>
        /// <returns></returns>
        private Brush GetPalletBrush()
        {
            var gradientStops = new GradientStopCollection();
            var count = 0;
            foreach (var color in Colors)
            {
                // Stops are evenly spaced from 0 up to (n-1)/n, so the last color fills the
                // right-hand end. For example, with 5 colors the offsets are 0, 0.2, 0.4, 0.6 and
                // 0.8.
                gradientStops.Add(new GradientStop(color, count/(double) Colors.Length));
                count++;
            }
            // A horizontal gradient that runs from left to right across the brush.
            return new LinearGradientBrush(gradientStops, new Point(0, 0), new Point(1, 0));
        }

        #region Equals and GetHashCode implementation

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same runtime type, so a derived pallet never equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ColorPallet) obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Hashes the string form of each color in order, matching how Equals compares
            // contents, so two equal pallets with separate arrays give the same hash code.
            if (Colors == null)
            {
                return 0;
            }
            unchecked
            {
                var hash = 17;
                foreach (var color in Colors)
                {
                    hash = hash * 31 + (color.ConvertColorToString()?.GetHashCode() ?? 0);
                }
                return hash;
            }
        }

        /// <summary>
        /// Equalses the specified left.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(ColorPallet left, ColorPallet right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Does not the equals.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(ColorPallet left, ColorPallet right)
        {
            return !Equals(left, right);
        }

        #endregion Equals and GetHashCode implementation

        /// <summary>
        /// Converts from string using deserialize.
        /// </summary>
        /// <param name="colorPalletString">The color pallet string.</param>
        /// <returns></returns>
        public static ColorPallet FromString(string colorPalletString)
        {
            // Parses a serialized pallet string back into a pallet.
            return colorPalletString.Deserialize<ColorPallet>(false);
        }
    }
}
