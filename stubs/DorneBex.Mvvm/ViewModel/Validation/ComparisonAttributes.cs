// Stands in for the comparison validation attributes of DorneBex.Mvvm.ViewModel.Validation in the maker's MVVM library.
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace DorneBex.Mvvm.ViewModel.Validation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class GreaterThanOrEqualToAttribute : ValidationAttribute
    {
        public GreaterThanOrEqualToAttribute(double minimum)
            : base("The value must be at least {1}.")
        {
            Minimum = minimum;
        }

        public double Minimum { get; }

        public override bool IsValid(object? value) => value == null || Convert.ToDouble(value, CultureInfo.InvariantCulture) >= Minimum;

        public override string FormatErrorMessage(string name) => string.Format(CultureInfo.CurrentCulture, ErrorMessageString, name, Minimum);
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class LessThanOrEqualToAttribute : ValidationAttribute
    {
        public LessThanOrEqualToAttribute(double maximum)
            : base("The value must be at most {1}.")
        {
            Maximum = maximum;
        }

        public double Maximum { get; }

        public override bool IsValid(object? value) => value == null || Convert.ToDouble(value, CultureInfo.InvariantCulture) <= Maximum;

        public override string FormatErrorMessage(string name) => string.Format(CultureInfo.CurrentCulture, ErrorMessageString, name, Maximum);
    }

    /// <summary>The value must be a named member of its enum.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class EnumDefinedAttribute : ValidationAttribute
    {
        public EnumDefinedAttribute()
            : base("The value of {0} is not valid.")
        {
        }

        public override bool IsValid(object? value) => value == null || !value.GetType().IsEnum || Enum.IsDefined(value.GetType(), value);
    }
}
