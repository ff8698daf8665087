// Stands in for DorneBex.Mvvm.ViewModel.Validation.RangeAttribute of the maker's MVVM library: a range check whose message arguments may be resource names.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DorneBex.Mvvm.ViewModel.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class RangeAttribute : System.ComponentModel.DataAnnotations.RangeAttribute
    {
        public RangeAttribute(int minimum, int maximum)
            : base(minimum, maximum)
        {
        }

        public RangeAttribute(double minimum, double maximum)
            : base(minimum, maximum)
        {
        }

        /// <summary>Arguments of the error message; strings are looked up in <see cref="ErrorArgumentsResourceType"/> when it has such a property.</summary>
        public object[]? ErrorArguments { get; set; }

        public Type? ErrorArgumentsResourceType { get; set; }

        public override string FormatErrorMessage(string name)
        {
            if (ErrorArguments == null) return base.FormatErrorMessage(name);
            var arguments = ErrorArguments.Select(Resolve).ToArray();
            return string.Format(CultureInfo.CurrentCulture, ErrorMessageString, arguments);
        }

        private object? Resolve(object? argument)
        {
            if (argument is not string key || ErrorArgumentsResourceType == null) return argument;
            var property = ErrorArgumentsResourceType.GetProperty(key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            return property?.PropertyType == typeof(string) ? property.GetValue(null) : argument;
        }
    }
}
