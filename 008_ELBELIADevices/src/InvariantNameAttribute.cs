/*
 * Attribute holding a fixed invariant name string; it can be applied only to fields.
 */
using System;

namespace ELBELIA.Devices
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class InvariantNameAttribute : Attribute
    {
        public InvariantNameAttribute(string invariantName)
        {
            InvariantName = invariantName;
        }

        public string InvariantName { get; }
    }
}
