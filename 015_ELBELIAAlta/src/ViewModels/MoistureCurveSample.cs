using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// A data class that represents a single sample for a Moisture Curve export.
    /// </summary>
    [Localizable(false)]
    public class MoistureCurveSample
    {
        /// <summary>
        /// Gets or sets the sample.
        /// </summary>
        /// <value>
        /// The sample.
        /// </value>
        public string Sample
        { get; set; }

        /// <summary>
        /// The sample number
        /// </summary>
        /// <param name="sample"></param>
        public void SetSampleNumber(int sample)
        {
            // Every field is stored as already formatted text in the current culture, so an export
            // made under another culture shows different separators for the same sample.
            this.Sample = sample.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the moisture.
        /// </summary>
        /// <value>
        /// The moisture.
        /// </value>
        public string Moisture
        { get; set; }

        /// <summary>
        /// The sample moisture
        /// </summary>
        /// <param name="moisture"></param>
        public void SetMoisture(double moisture)
        {
            // "N1" rounds to one decimal and adds group separators; 1234.56 becomes "1,234.6"
            // under an English culture.
            this.Moisture = moisture.ToString("N1", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the em moisture.
        /// </summary>
        /// <value>
        /// The em moisture.
        /// </value>
        public string EMMoisture
        { get; set; }

        /// <summary>
        /// The sample EMMoisture
        /// </summary>
        /// <param name="emMoisture"></param>
        public void SetEMMoisture(double emMoisture)
        {
            this.EMMoisture = emMoisture.ToString("N1", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the moisture reference to air.  When the sample is not air, this value is the
        /// Sample Moisture offset by the Air Moisture reference (frequency reading in air). 
        /// </summary>
        /// <value>
        /// The moisture reference.
        /// </value>
        public string MoistureRef
        { get; set; }

        /// <summary>
        /// A value MUST be passed here if a value is expected.
        /// </summary>
        /// <param name="moistureRef"></param>
        public void SetMoistureRef(double moistureRef)
        {
            // The text stays null until this setter is called, so a sample where it is never set
            // exports an empty value.
            this.MoistureRef = moistureRef.ToString("N1", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the voltage.
        /// </summary>
        /// <value>
        /// The voltage.
        /// </value>
        public string Voltage
        { get; set; }

        /// <summary>
        /// The sample voltage
        /// </summary>
        /// <param name="voltage"></param>
        public void SetVoltage(double voltage)
        {
            // Voltage keeps three decimals, finer than the one used for moisture; 2.34567 becomes
            // "2.346".
            this.Voltage = voltage.ToString("N3", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        /// <value>
        /// The temperature.
        /// </value>
        public string Temperature
        { get; set; }

        /// <summary>
        /// The sample temperature
        /// </summary>
        /// <param name="temperature"></param>
        public void SetTemperature(double temperature)
        {
            this.Temperature = temperature.ToString("N1", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the weight.
        /// </summary>
        /// <value>
        /// The weight.
        /// </value>
        public string Weight
        { get; set; }

        /// <summary>
        /// The sample weight
        /// </summary>
        /// <param name="weight"></param>
        public void SetWeight(double weight)
        {
            // Weights use "N3" while test weights use "N1", so the two weight columns differ in
            // precision.
            this.Weight = weight.ToString("N3", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the test weight.
        /// </summary>
        /// <value>
        /// The test weight.
        /// </value>
        public string TestWeight
        { get; set; }

        /// <summary>
        /// The Sample Test Weight
        /// </summary>
        /// <param name="testWeight"></param>
        public void SetTestWeight(double testWeight)
        {
            this.TestWeight = testWeight.ToString("N1", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the test weight reference, which is the Test Weight of This
        /// sample minus the Test Weight of air. 
        /// </summary>
        /// <value>
        /// The test weight reference.
        /// </value>
        public string TestWeightRef
        { get; set; }

        /// <summary>
        /// This value MUST be passed if it's meant to be exported.
        /// </summary>
        /// <param name="testWeightRef"></param>
        public void SetTestWeightRef(double testWeightRef)
        {
            // Like MoistureRef, this text stays null unless the setter is called.
            this.TestWeightRef = testWeightRef.ToString("N1", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the weight of the chamber.
        /// </summary>
        /// <value>
        /// The weight.
        /// </value>
        public string ChamberWeight
        { get; set; }

        /// <summary>
        /// The Chamber weight
        /// </summary>
        /// <param name="chamberWeight"></param>
        public void SetChamberWeight(double chamberWeight)
        {
            this.ChamberWeight = chamberWeight.ToString("N3", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the compensated volume of the chamber (configurable) after the calibration
        /// factor has been applied.
        /// </summary>
        /// <value>
        /// The compensated chamber volume.
        /// </value>
        public string CompensatedChamberVolume
        { get; set; }

        /// <summary>
        /// The compensated chamber volume
        /// </summary>
        /// <param name="compensatedChamberVolume"></param>
        public void SetCompensatedChamberVolume(double compensatedChamberVolume)
        {
            this.CompensatedChamberVolume = compensatedChamberVolume.ToString("N3", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets or sets the offset.  In calibrate moisture, this is the point value of the 15W normalized
        /// minus the 12W normalized.  This value is written to the sample list, but not to the sample report
        /// as it is not applicable in other calibration types.
        /// </summary>
        /// <value>
        /// The offset.
        /// </value>
        public string Offset
        { get; set; }

        /// <summary>
        /// The offset
        /// </summary>
        /// <param name="offset"></param>
        public void SetOffset(double offset)
        {
            // "N3" keeps small differences visible; 0.0004 becomes "0.000" and -0.0126 becomes
            // "-0.013".
            this.Offset = offset.ToString("N3", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A mechanism to add constituent data specific otheres would needed to inherit from this. 
        /// Keys should be localized.
        /// </summary>
        /// <value>
        /// The constituent data.
        /// </value>
        public Dictionary<string, string> ConstituentData
        { get; set; } = new Dictionary<string, string>();
    }
}
