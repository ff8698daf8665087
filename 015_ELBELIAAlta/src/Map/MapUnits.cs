using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// This a helper class. most of internal storages (DB, Spatialwork***.xml) won't need this helper class.
    /// basically the internal storages always use "meter" or "millisec" as its original unit.
    /// In order to exchange, this class provides coversion methods&members anywhere in the application.
    /// <since>2.3.1</since>
    /// <seealso cref="DevicePropertyUnits"/>
    /// </summary>
    public static class MapUnits
    {
        /// <summary>
        /// Units per quantity. The first argument appears to be the stored unit, then metric and
        /// English display units, shared lazily.
        /// </summary>
        private static DevicePropertyUnits _plotWidth;
        
        private static DevicePropertyUnits _plotLength;

        private static DevicePropertyUnits _alleyLength;

        public static DevicePropertyUnits PlotWidth
        {
            get
            {
                return _plotWidth ?? (_plotWidth = new DevicePropertyUnits(Unit.Centimeters, Unit.Centimeters, Unit.Inches));
            }
        }

        public static DevicePropertyUnits PlotLength
        {
            get
            {
                return _plotLength ?? (_plotLength = new DevicePropertyUnits(Unit.Meter, Unit.Meter, Unit.Feet));
            }
        }

        public static DevicePropertyUnits AlleyLength
        {
            get
            {
                // Alley length is stored in millimetres but shown in metres or feet, unlike the
                // other two.
                return _alleyLength ?? (_alleyLength = new DevicePropertyUnits(Unit.Millimeter, Unit.Meter, Unit.Feet));
            }
        }
    }
}
