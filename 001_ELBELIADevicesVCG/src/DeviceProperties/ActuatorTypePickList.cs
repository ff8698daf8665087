/*
 * Formats ActuatorType values for a pick list and decides which values the list offers. The
 * constructor sets a fixed set of allowed types, or none for no restriction.
 * InvalidateSupportedTypes can later switch to the unipolar pair None and Dual and back again, and
 * OnShouldDisplay filters by whatever set is current.
 */
using System;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.VCG.DeviceProperties
{
    public class ActuatorTypePickList : EnumPickListValueFormatter<ActuatorType>
    {
        private ActuatorType[] _supportedTypes;

        /// <summary>
        /// Kept separately so that InvalidateSupportedTypes(false) can return to the constructor's
        /// list after a unipolar switch; it stays null when the bool constructor is used.
        /// </summary>
        private readonly ActuatorType[] _givenTypes;

        public ActuatorTypePickList(params ActuatorType[] supportedTypes)
        {
            _supportedTypes = supportedTypes;
            _givenTypes = supportedTypes;
        }

        public ActuatorTypePickList(bool isUnipolar)
        {
            InvalidateSupportedTypes(isUnipolar);
        }

        /// <summary>
        /// Called with false, this restores the list given to the constructor, or no restriction if none was given.
        /// </summary>
        public void InvalidateSupportedTypes(bool isUnipolar)
        {
            if (isUnipolar)
            {
                _supportedTypes = new []
                {
                    ActuatorType.None,
                    ActuatorType.Dual
                };
            }
            else
            {
                _supportedTypes = _givenTypes;
            }
        }

        protected override bool OnShouldDisplay(ActuatorType arg)
        {
            // A null or empty set means no restriction, so the base formatter decides; for
            // example, new ActuatorTypePickList() with no arguments behaves like the base.
            if (_supportedTypes == null || _supportedTypes.Length == 0)
            {
                return base.OnShouldDisplay(arg);
            }

            if (_supportedTypes.Contains(arg))
            {
                return true;
            }

            return false;
        }

        protected override string GetDisplayValue(ActuatorType enumValue)
        {
            switch (enumValue)
            {
                case ActuatorType.None:
                    return Resource.None;
                case ActuatorType.Electromechanical:
                    return Resource.ElectorMechanicalActuator;
                case ActuatorType.Dual:
                    return Resource.DualActuatorType;
                case ActuatorType.ReversePnuematic:
                    return Resource.ReversePneumatic;
                case ActuatorType.Pneumatic:
                    return Resource.PneumaticActuator;
                default:
                    // Any value outside the five listed cases throws instead of producing a
                    // display string.
                    throw new ArgumentOutOfRangeException(nameof(enumValue), enumValue, null);
            }
        }
    }
}
