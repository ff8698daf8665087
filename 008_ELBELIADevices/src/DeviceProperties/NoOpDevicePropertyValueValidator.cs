/*
 * A validator that accepts anything: conversion and coercion return the input unchanged, and both
 * validation steps do nothing.
 */
using System;

namespace ELBELIA.Devices.DeviceProperties
{
    public class NoOpDevicePropertyValueValidator : DevicePropertyValueValidator
    {
        public NoOpDevicePropertyValueValidator(Type valueType) : base(valueType)
        {
        }

        public override object ConvertType(object value) => value;


        public override object Coerce(object? value) => value;


        protected override void ValidateType(object? value)
        {
        }

        protected override void ValidateValue(object? value)
        {
        }
    }

    /// <summary>
    /// Generic form that fixes the value type to T.
    /// </summary>
    public class NoOpDevicePropertyValueValidator<T> : NoOpDevicePropertyValueValidator
    {
        public NoOpDevicePropertyValueValidator()
            : base(typeof(T))
        {
        }
    }
}
