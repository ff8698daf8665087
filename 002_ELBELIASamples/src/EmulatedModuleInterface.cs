/*
 * Simulates a module in memory. Properties hold the address, serial and firmware version, and the
 * refresh and set methods add fixed delays in place of device traffic. UpdateFirmwareVersion
 * ignores its path and raises a scripted sequence of progress events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.Samples
{
    public class EmulatedModuleInterface : IModuleInterface
    {
        public event EventHandler<FirmwareUpdateProgressEventArgs> FirmwareUpdateProgressChanged;

        public EmulatedModuleInterface(byte address, string serial, Version firmwareVersion)
        {
            Address = address;
            Serial = serial;
            FirmwareVersion = firmwareVersion;
        }


        public byte Address { get; set; }

        public Version FirmwareVersion { get; set; }

        public bool InBootLoader { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// Returns the stored version after 100 ms; nothing is read from a device.
        /// </summary>
        public async Task<Version> RefreshFirmwareVersion()
        {
            await Task.Delay(100);
            return FirmwareVersion;
        }

        public async Task<string> RefreshSerial()
        {
            await Task.Delay(1000);
            return Serial;
        }

        public async Task SetNodeId(byte id)
        {
            // The address changes before the delay, so readers see the new id at once.
            Address = id;
            await Task.Delay(500);
        }

        public async Task SetSerial(string serial)
        {
            Serial = serial;
            await Task.Delay(500);
        }

        public async Task UpdateFirmwareVersion(string firmwarePath)
        {
            // Event sequence: Connecting 0/10, then Updating 0 through 9 with each one after a 250
            // ms wait, then Resetting 10/10 and Finished 10/10. That is twelve 250 ms waits, about
            // 3 s in total. Updating never reports 10 of 10.
            FirmwareUpdateProgressChanged?.Invoke(this,
                new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Connecting, 0, 10, new Dictionary<byte, FirmwareUpdateProgressEventArgs>()));

            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(250);

                FirmwareUpdateProgressChanged?.Invoke(this,
                    new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Updating, i, 10, new Dictionary<byte, FirmwareUpdateProgressEventArgs>()));
            }

            await Task.Delay(250);

            FirmwareUpdateProgressChanged?.Invoke(this,
                new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Resetting, 10, 10, new Dictionary<byte, FirmwareUpdateProgressEventArgs>()));
            await Task.Delay(250);

            FirmwareUpdateProgressChanged?.Invoke(this,
                new FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus.Finished, 10, 10, new Dictionary<byte, FirmwareUpdateProgressEventArgs>()));
        }
    }
}
