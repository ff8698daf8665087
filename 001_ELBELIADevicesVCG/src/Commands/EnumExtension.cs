/*
 * Enum helpers that look up an attribute on the enum member named by the value's ToString(). They
 * return the attribute's display name or description, or the member name when the attribute is
 * absent.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace ELBELIA.Devices.VCG.Commands
{
    public static class EnumExtension
    {
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            var type = value.GetType();
            var memberInfo = type.GetMember(value.ToString());
            var attributes = memberInfo[0].GetCustomAttributes(typeof(T), false);
            // Returns null when the member carries no attribute of type T; inherited attributes
            // are not searched.
            return (T) attributes.FirstOrDefault();
        }

        public static string ToDisplayName(this Enum value)
        {
            var attribute = GetAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>(value);
            return attribute != null ? attribute.Name : value.ToString();
        }

        public static string ToDescription(this Enum value)
        {
            var attribute = value.GetAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
