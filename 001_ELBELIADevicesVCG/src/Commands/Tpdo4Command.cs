/*
 * Decodes incoming TPDO4 CAN packets and pushes the decoded values into the parent's diagnostic
 * module, and into grain-specific fields when the parent is a grain gage. ProcessReply is the
 * entry point. It skips packets that are already handled or are not TPDO4, then dispatches on the
 * packet index to one parser and marks the packet handled. Parsers read signed little-endian
 * 16-bit fields and single bytes from offset 1 onward. The only state kept is actuator module
 * status, a dictionary keyed by module number that each status packet updates, republishes to the
 * parent and Reset clears.
 */
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
   // ReSharper disable once InconsistentNaming
   public class Tpdo4Command : H2VCGCommand<VCGDevice>, IDisposable
   {
      /// <summary>
      /// Latest status per module number. Entries are added or replaced but removed only by Reset,
      /// so a module that stops reporting keeps its last status.
      /// </summary>
      private readonly Dictionary<int, ActuatorModuleStatus> _actuatorModules = new Dictionary<int, ActuatorModuleStatus>();

      public Tpdo4Command(VCGDevice parent) : base(H2VCGCommandKeys.Tpdo4, parent) { }

      /// <summary>
      /// Builds a new list on every access, so callers get a snapshot that later packets do not
      /// change.
      /// </summary>
      public IReadOnlyList<ActuatorModuleStatus> ActuatorModules => _actuatorModules.Values.ToList();

      public DiagnosticModule Diagnostics => H2.DiagnosticModule;

      #region H2VCGCommand Members

      /// <summary>
      /// This command only receives, so asking it for outgoing data throws.
      /// </summary>
      protected internal override CanData SendData => throw new InvalidOperationException();

      protected override CanCommandType Type => CanCommandType.Tpdo;

      public override bool IsHandler => true;

      protected internal override void ProcessReply(CanDataReceivedEventArgs args)
      {
         // Another handler already consumed this packet; returning keeps it from being decoded
         // twice.
         if (args.Handled)
            return;
         if (args.Data.PacketType != PacketType.Tpdo4) return;

         var canData = args.Data;
         // Indexes with only a break are recognised but left unhandled, so other handlers may
         // still take them; DebugStreamData is consumed without decoding, and unknown indexes are
         // only logged.
         switch ((Tpdo4) canData.Index)
         {
            case Tpdo4.RealTimeWeight:
               ParseRealTimePlotWeight(canData);
               args.Handled = true;
               break;
            case Tpdo4.DiagnosticWeight:
               ParseDiagnosticPlotWeight(canData);
               args.Handled = true;
               break;
            case Tpdo4.DiagnosticPlotWeightData:
               ParseDiagnosticPlotWeightData(canData);
               args.Handled = true;
               break;
            case Tpdo4.DiagnosticMoisture:
               break;
            case Tpdo4.DiagnosticMoistureDependencies:
               break;
            case Tpdo4.DiagnosticTestWeight:
               break;
            case Tpdo4.DiagnosticMiscData:
               ParseMiscData(canData);
               args.Handled = true;
               break;
            case Tpdo4.DiagnosticTareCheckValues:
               ParseDiagnosticTareCheckValues(canData);
               args.Handled = true;
               break;
            case Tpdo4.ModuleStatus:
               ParseActuatorModuleStatus(canData);
               args.Handled = true;
               break;
            case Tpdo4.DiagnosticLevelReadings:
               break;
            case Tpdo4.ActuatorStateInfo:
               break;
            case Tpdo4.AdditionalVoltages:
               ParseAdditionalVoltages(canData);
               args.Handled = true;
               break;
            case Tpdo4.DiagnosticBulkDensity:
               break;
            case Tpdo4.DebugStreamData:
               args.Handled = true;
               break;
            default:
               Logger.Error($"unhandled TPDO4 index: {canData.Index}");
               break;
         }
      }

      #endregion

      public void Dispose()
      {
      }

      private void ParseAdditionalVoltages(CanData data)
      {
         // Bytes 1-2 and 3-4 are stored unscaled as load cell 3 and 4 voltages; ParseMiscData also
         // writes LoadCell3Voltage, so whichever packet arrives last wins.
         var cpw = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);
         var tpw = EndianAwareBitConverter.ToInt16(data.Data, 3, Endianness.LittleEndian);
         Diagnostics.LoadCell3Voltage.TrySetValue(cpw, false, true);
         Diagnostics.LoadCell4Voltage.TrySetValue(tpw, false, true);
      }

      private void ParseRealTimePlotWeight(CanData canData)
      {
         // Signal                  [Byte###.Bit ]  H2.FieldNumber             PGN Name (PGN Number)
         // ----------------------  [------------]  --------------------    --------------------------
         // CAL_LDC_PW              [Byte001.8*16]  b_LoadCellWeight         TPDO_RealTimePlotWeight (4)
         
         var pw = EndianAwareBitConverter.ToInt16(canData.Data, 1, Endianness.LittleEndian)*5;
         // The raw count was multiplied by 5 above (bytes 0x64 0x00 give 100, so weight 500), and
         // the same value feeds both the live weight and its diagnostic copy.
         H2.Weight.TrySetValue(pw, false, true);
         Diagnostics.Weight.TrySetValue(pw, false, true);
      }

      private void ParseDiagnosticPlotWeight(CanData data)
      {
         Debug.Assert(data.Length == 9);

         // Both weights use the same factor of 5; the uncompensated one is kept as a double.
         int weight = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian)*5;
         double uncomp = EndianAwareBitConverter.ToInt16(data.Data, 3, Endianness.LittleEndian)*5;
         // Bytes 5-7 pack two 12-bit Q values: qpw is byte 5 plus byte 6's low nibble as bits
         // 8-11, and qtw is byte 6's high nibble plus byte 7 shifted left by 4; bytes 0xE8 and
         // 0x03 give qpw 1000.
         short qpw = (short)(data.Data[5] + (ByteExtension.GetLowNibble(data.Data[6]) << 8));
         short qtw = (short)((ByteExtension.GetHighNibble(data.Data[6])) + (data.Data[7] << 4));
         
         Diagnostics.Weight.TrySetValue(weight, false, true);
         Diagnostics.UncompensatedWeight.TrySetValue(uncomp, false, true);
         // Q values are in thousandths, so a raw 1000 becomes 1.0.
         Diagnostics.QValuePW.TrySetValue(qpw/1000d, false, true);
         // QValueTW exists only on grain gages; other device types skip it.
         var grain = H2 as H2GrainGage;
         if (grain != null)
            grain.DiagnosticModule.QValueTW.TrySetValue(qtw/1000d, false, true);
      }


      private void ParseDiagnosticPlotWeightData(CanData data)
      {
         // Signal                  [Byte###.Bit ]  H2.FieldNumber             PGN Name (PGN Number)
         // ----------------------  [------------]  --------------------    --------------------------
         //  FlwVoltECL1            [Byte001.8*16]  WCA_ExpCellLoad_1       TPDO_PlotWeightData (6)
         //  FlwVoltECL2            [Byte003.8*16]  WCA_ExpCellLoad_2       TPDO_PlotWeightData (6)
         //   UpperThreshold         [Byte005.8]  WCA_UpperThreshold_cmp    TPDO_PlotWeightData (6)
         //   AccelThreshold         [Byte006.8]  WCA_AccelThreshold_cmp    TPDO_PlotWeightData (6)
         //   CPW_Threshold          [Byte007.8]  WCA_CPW_Threshold         TPDO_PlotWeightData (6)
         Debug.Assert(data.Length is 8 or 9);

         var ecl1 = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);
         var ecl2 = EndianAwareBitConverter.ToInt16(data.Data, 3, Endianness.LittleEndian);
         var uwEop = data.Data[5];
         var accelEop = data.Data[6];
         // When the payload has 7 bytes or fewer, the CPW threshold field is absent and -1 is
         // stored instead.
         var cwpEop = data.Data.Length > 7 ? data.Data[7] : -1;
         
         Diagnostics.LoadCell1Voltage.TrySetValue(ecl1, false, true);
         Diagnostics.LoadCell2Voltage.TrySetValue(ecl2, false, true);
         Diagnostics.UPWEOP.TrySetValue(uwEop, false, true);
         Diagnostics.AccelEOP.TrySetValue(accelEop, false, true);
         Diagnostics.CPWEOP.TrySetValue(cwpEop, false, true);
      }


      private void ParseMiscData(CanData data)
      {
         // The layout interleaves fields: bytes 1-2 load cell 3, byte 3 UTW threshold, bytes 4-5
         // slope and motion voltage, bytes 6-7 temperature.
         var utwEop = data.Data[3];
         var ldc3 = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);
         var ldc4 = EndianAwareBitConverter.ToInt16(data.Data, 4, Endianness.LittleEndian);
         // Temperature is in tenths of a degree offset by 100: raw 1250 gives 125.0 - 100 = 25.0.
         // Shorter packets give NaN.
         var temp = data.Data.Length > 7 ? EndianAwareBitConverter.ToInt16(data.Data, 6, Endianness.LittleEndian) * 0.1 - 100 : double.NaN;

         Diagnostics.LoadCell3Voltage.TrySetValue(ldc3, false, true);
         var grain = H2 as H2GrainGage;
         if (grain != null)
         {
            grain.DiagnosticModule.UTWEOP.TrySetValue(utwEop, false, true);
         }
         Diagnostics.SlopeAndMotionVoltage.TrySetValue(ldc4, false, true);
         Diagnostics.AccelerometerTemperature.TrySetValue(temp, false, true);
      }
      
      
      private void ParseDiagnosticTareCheckValues(CanData data)
      {
         Debug.Assert(data.Length == 8);

         // The weight here is not multiplied by 5, unlike the plot weight packets. Moisture is in
         // hundredths (1234 gives 12.34) and test weight in tenths.
         var weight = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);
         
         var moisture = EndianAwareBitConverter.ToInt16(data.Data, 3, Endianness.LittleEndian) / 100d;
         
         var tw = EndianAwareBitConverter.ToInt16(data.Data, 5, Endianness.LittleEndian) / 10d;

         // Byte 7 is a flag byte: bits 0-3 are warnings, bits 4-6 mark which values are valid, and
         // bit 7 is the level detect calibration flag.
         var weightWarning = ByteExtension.IsBitSet(data.Data[7], 0);
         var tareWarning = ByteExtension.IsBitSet(data.Data[7], 1);
         var moistureWarning = ByteExtension.IsBitSet(data.Data[7], 2);
         var levelDetectWarning = ByteExtension.IsBitSet(data.Data[7], 3);
         var tareWeightValid = ByteExtension.IsBitSet(data.Data[7], 4);
         var tareMoistureValid = ByteExtension.IsBitSet(data.Data[7], 5);
         var tareTestWeightValid = ByteExtension.IsBitSet(data.Data[7], 6);
         var levelDetectCalFlag = ByteExtension.IsBitSet(data.Data[7], 7);

         // Each value is published only when its valid bit is set.
         if (tareWeightValid)
         {
            Diagnostics.WeightTareCheck.TrySetValue(weight, false, true);
            // The last argument is true when the weight has saturated at short.MaxValue (32767).
            H2.SetTareWarningFlag(TareType.Weight, weightWarning, weight, weight == short.MaxValue);
         }
         if (H2 is H2GrainGage grain)
         {
            if (tareMoistureValid)
            {
               grain.DiagnosticModule.MoistureTareCheck.TrySetValue(moisture, false, true);
               // The last argument is true at moisture 12.50 or more (raw 1250), and for test
               // weight below at 12.7 or more (raw 127).
               H2.SetTareWarningFlag(TareType.Moisture, tareWarning, moisture, moisture*100d >= 1250);
            }
            if (tareTestWeightValid)
            {
               grain.DiagnosticModule.TestWeightTareCheck.TrySetValue(tw, false, true);
               H2.SetTareWarningFlag(TareType.TestWeight, moistureWarning, tw, tw*10d >= 127);
            }
         }
         // The level detect warning is reported only when the calibration flag is set.
         if (levelDetectCalFlag)
         {
            H2.SetTareWarningFlag(TareType.LevelDetect, levelDetectWarning);
         }
      }

      /// <summary>
      /// This will create modules and check for potential issues
      /// </summary>
      private void ParseActuatorModuleStatus(CanData canData)
      {
         // A packet shorter than 4 bytes has no status byte, so it is logged and dropped.
         if (canData.Data.Length < 4)
         {
            Logger.Error($"Invalid actuator module status packet of length {canData.Data.Length} data: {BitConverter.ToString(canData.Data)}.  Firmware may be out of date");
            return;
         }
         var data = canData.Data;
         var num = data[1];
         var address = data[2];
         var status= (ModuleStatus)data[3];
         // The previous status is read before the dictionary is overwritten, so the new entry
         // carries the earlier state.
         var moduleStatus = new ActuatorModuleStatus(num, address, status, GetPrevious(num));
         // The module number is derived from the address as its low nibble plus one: address 0x23
         // gives 3 + 1 = 4.
         var derivedModuleNumber = ByteExtension.GetLowNibble(moduleStatus.Address) + 1;
         // If the reported number is below 1 or disagrees, the entry is rebuilt under the derived
         // number. A report of 2 from address 0x23 is stored as module 4, so the dictionary is
         // always keyed by the derived number.
         if (moduleStatus.ModuleNumber < 1 || derivedModuleNumber != moduleStatus.ModuleNumber)
            moduleStatus = new ActuatorModuleStatus(derivedModuleNumber, moduleStatus.Address, moduleStatus.Status, GetPrevious(derivedModuleNumber));

         if (!_actuatorModules.ContainsKey(moduleStatus.ModuleNumber))
         {
            // The mismatch warning is logged only when a module is first seen, not on every repeat
            // packet.
            if (derivedModuleNumber != num)
               Logger.Warn($"Connected module {moduleStatus.Address:X2} is reporting module number {moduleStatus.ModuleNumber}. Custom module mapping is currently unsupported.");
            _actuatorModules.Add(moduleStatus.ModuleNumber, moduleStatus);
         }
         else
         {
            _actuatorModules[moduleStatus.ModuleNumber] = moduleStatus;
         }

         // The whole module set is republished after every single update.
         H2.InvalidatedConnectedModules(_actuatorModules.Values.ToList());
      }

      /// <summary>
      /// A module that has never been seen reports Unknown.
      /// </summary>
      protected internal ModuleStatus GetPrevious(int moduleNumber)
      {
         return _actuatorModules.ContainsKey(moduleNumber)
                    ? _actuatorModules[moduleNumber].Status
                    : ModuleStatus.Unknown;
      }

      /// <summary>
      /// Clearing the modules means that after a reset every previous status starts again as
      /// Unknown.
      /// </summary>
      public override void Reset()
      {
         base.Reset();
         _actuatorModules.Clear();
      }
   }
}
