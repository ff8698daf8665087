using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Handles the secondary moisture PLOT information received from the module.
    /// </summary>
    public class PlotSecondaryMoistureHandler : PlotDataHandler<H2GrainGage>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotSecondaryMoistureHandler" /> class.
        /// </summary>
        /// <param name="h2">The h2.</param>
        public PlotSecondaryMoistureHandler(H2GrainGage h2) : base(VCG.Tpdo2.PlotSecondaryMoisture, h2)
        {
            // Plot data is in Tpdo2, so no commands need to be sent: we just handle it when it comes in.
        }
        #endregion

        protected override void Parse(CanData data)
        {
            // Moisture is a signed 16-bit value in hundredths at byte 1, so 1234 becomes 12.34.
            // The sync counter is read from bytes 6 and 7.
            var rawMoisture = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);

            var syncValue = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.LittleEndian);
            var moisture = rawMoisture / 100.0;

            var observer = GetObserver(data);

            SyncValue = syncValue;
            // The value is added under the EmMoisture measurement, even though DataType below
            // reports PrimaryMoisture.
            H2.GrainMeasurementAggregator.AddPlotData(H2.EmMoisture, syncValue, observer, moisture);
        }

        /// <inheritdoc />
        public override GrainGageDataType DataType
        {
            get { return GrainGageDataType.PrimaryMoisture; }
        }

        /// <inheritdoc />
        public override bool Required
        {
            // Not being required means the plot can go without this secondary value.
            get { return false; }
        }
    }
}
