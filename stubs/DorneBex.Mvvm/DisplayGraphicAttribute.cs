// Stands in for DorneBex.Mvvm.DisplayGraphicAttribute of the maker's MVVM library: the icon shown for an enum value.
using System;
using System.Reflection;

namespace DorneBex.Mvvm
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DisplayGraphicAttribute : Attribute
    {
        public DisplayGraphicAttribute(AppIcon graphic)
        {
            Graphic = graphic;
        }

        public AppIcon Graphic { get; }

        /// <summary>The icon given to an enum value, or <see cref="AppIcon.None"/>.</summary>
        public static AppIcon For(Enum value)
            => value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayGraphicAttribute>()?.Graphic ?? AppIcon.None;
    }
}
