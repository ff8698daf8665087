/*
 * Emulates the DSP module on the CAN bus and answers two legacy commands with fixed data. Command
 * 0x09 gets a six-byte reply whose third byte is the minor part of the required firmware version.
 * Command 0x7E, when its third data byte is 0x07, gets a 27-byte analog-readings reply built from
 * preset raw sensor values. The emulator's Hint, read on each request, adjusts those raw values to
 * simulate tilt or module orientation. Heartbeat broadcasting is turned off in the constructor.
 */
using ELBELIA.Devices.HM800.Commands.Handlers;
using JS.Common;
using System;
using System.Text;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
	public class EmulatedDspModule : BaseActuatorModule
	{
		public EmulatedDspModule(H2GrainGageEmulator parent, IDeviceLogger logger)
			: base("DSP", 0x30, parent, 6, logger)
		{
			SuppressHeartbeatBroadcast = true;
		}

		protected override void LoadActuatorConfiguration()
		{
		}

		protected override void HandleLegacyPacket(CanData data)
		{
			switch (data.CommandId)
			{
				case 0x09:
					{
						byte[] buffer = new byte[6]
						{
							0x00, 0x07,
							(byte)H2GrainGage.FirmwareVersionRequirement.RequiredVersion.Version.Minor, 0x00,
							0x00, 0x01
						};

						// The reply reuses the request's command id with 0x80 set (0x09 becomes
						// 0x89) and echoes its sequence number back to the sender.
						CanData resp = new CanData((byte)(data.CommandId | 0x80), data.SequenceNumber, Address, data.Sender, buffer);
						Parent.Send(resp);
					}
					break;

				case 0x7E:
					HandleGetAnalogReadings(data);
					break;
			}
		}

		/// <summary>
		/// Casting to ushort drops the fraction, and the bytes are written high byte first. For
		/// example, 37000.527 becomes 37000 = 0x9088, written as 0x90, 0x88.
		/// </summary>
		private void CopyU16(float value, byte[] data, int index)
		{
			Array.Copy(
				EndianAwareBitConverter.GetBytes((ushort)value, Endianness.MSBFirst),
				0, data, index, 2);
		}

		private void HandleGetAnalogReadings(CanData data)
		{
			// Requests that are shorter than three bytes or carry any other selector get no reply.
			if (data.Data.Length >= 3 && data.Data[2] == 0x07)
			{
				var rawDspData = GetRawData();
				var buffer = new byte[27];
				CopyU16(rawDspData.Lc1, buffer, 0);
				CopyU16(rawDspData.Lc2, buffer, 2);
				CopyU16(rawDspData.Lc3, buffer, 4);
				CopyU16(rawDspData.Lc4, buffer, 6);
				CopyU16(rawDspData.AccX, buffer, 8);
				CopyU16(rawDspData.AccY, buffer, 10);
				CopyU16(rawDspData.AccZ, buffer, 12);
				CopyU16(rawDspData.CorX, buffer, 14);
				CopyU16(rawDspData.CorY, buffer, 16);
				CopyU16(rawDspData.CorZ, buffer, 18);
				buffer[21] = (byte)rawDspData.Ax12D;
				buffer[21] = (byte)rawDspData.Ncpw;
				buffer[22] = (byte)rawDspData.Nctw;
				buffer[23] = (byte)rawDspData.Nupw;
				buffer[24] = (byte)rawDspData.Nutw;
				buffer[25] = 0x07;

				// This reply uses the fixed command id 0xFE and sends from the request's receiver
				// address.
				var response = new CanData(0xFE, data.SequenceNumber, data.Receiver, data.Sender, buffer);
				Parent.Send(response);
			}
		}

		private RawDspData GetRawData()
		{
			// Baseline readings: most channels sit at 32768, and a few carry set offsets.
			var rawData = new RawDspData
			{
				AccX = 32768,
				AccY = 32768,
				AccZ = 32768,

				Ax12D = 0,
				CorX = 37136.7200f,
				CorY = 32768,
				CorZ = 32768,

				Lc1 = 37000.527f,
				Lc2 = 37000.527f,
				Lc3 = 35698.21f,

				Lc4 = 32768,
				Ncpw = 0,
				Nctw = 0,
				Nupw = 0,
				Nutw = 0
			};

			// Tilt hints scale CorX and the three load cells by 0.9, so Lc1 goes from 37000.527 to
			// about 33300.47 and is sent as 33300. They also shift CorZ or CorY by a fixed amount,
			// with the sign set by the direction. Module hints move a single accelerometer axis
			// above or below 32768. Any other hint leaves the baseline unchanged.
			switch (Parent.Hint)
			{
				case H2EmulatorHint.TiltForward:
					rawData.CorX *= 0.9f;
					rawData.CorZ += 436.872f;
					rawData.Lc1 *= 0.9f;
					rawData.Lc2 *= 0.9f;
					rawData.Lc3 *= 0.9f;
					break;

				case H2EmulatorHint.TiltBack:
					rawData.CorX *= 0.9f;
					rawData.CorZ -= 436.872f;
					rawData.Lc1 *= 0.9f;
					rawData.Lc2 *= 0.9f;
					rawData.Lc3 *= 0.9f;
					break;

				case H2EmulatorHint.TiltLeft:
					rawData.CorX *= 0.9f;
					rawData.CorY -= 436.872f;
					rawData.Lc1 *= 0.9f;
					rawData.Lc2 *= 0.9f;
					rawData.Lc3 *= 0.9f;
					break;

				case H2EmulatorHint.TiltRight:
					rawData.CorX *= 0.9f;
					rawData.CorY += 436.872f;
					rawData.Lc1 *= 0.9f;
					rawData.Lc2 *= 0.9f;
					rawData.Lc3 *= 0.9f;
					break;

				case H2EmulatorHint.ModuleForward: rawData.AccX = 37000; break;
				case H2EmulatorHint.ModuleUp: rawData.AccZ = 28000; break;

				case H2EmulatorHint.ModuleBack: rawData.AccX = 28000; break;
				case H2EmulatorHint.ModuleDown: rawData.AccZ = 37000; break;

				case H2EmulatorHint.ModuleLeft: rawData.AccY = 28000; break;
				case H2EmulatorHint.ModuleRight: rawData.AccY = 37000; break;
			}

			return rawData;
		}
	}
}
