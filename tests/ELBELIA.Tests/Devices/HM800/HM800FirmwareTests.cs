/*
 * Writes firmware files into a temporary folder and reads them back with HM800Firmware.FromFile.
 * The tests check the version parsed from the info tag, the number of frames after it, a
 * minimum-version requirement, and the refusal of a file with no tag. xUnit creates a new instance
 * for each test, so each test gets its own folder, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Modules;
using Xunit;

namespace ELBELIA.Tests.Devices.HM800
{
    /// <summary>Reads HM800 firmware files (info tag followed by hex frames).</summary>
    public class HM800FirmwareTests : IDisposable
    {
        /// <summary>
        /// Minimum 4.76: version 7.2.3 satisfies it, while 4.10.3 does not, since minor 10 is below
        /// 76.
        /// </summary>
        private static readonly FirmwareVersionRequirement Requirement =
            FirmwareVersionRequirement.ForMinimumVersion(new FirmwareVersion(new Version(4, 76)));

        private readonly string _directory = Path.Combine(Path.GetTempPath(), "hm800fw-" + Guid.NewGuid().ToString("N"));

        public HM800FirmwareTests() => Directory.CreateDirectory(_directory);

        public void Dispose() => Directory.Delete(_directory, true);

        private string WriteFirmware(int major, int minor)
        {
            // The MAJV, MINV and PATCHV fields give the parsed version, so 7, 2 and the fixed 3
            // become 7.2.3.
            var tag = $":INFOTAG:Wed Mar  1 10:00:00 2023PROD:1SUBP:1MAJV:{major}MINV:{minor}PATCHV:3BDATE:Mar  1 2023BTIME:10:00:00BTYPE:5";
            // Padded to 133 characters and closed with a second ':INFOTAG:', the whole tag is 142
            // characters. The hex that follows is read as two frames.
            tag = tag.PadRight(142 - ":INFOTAG:".Length) + ":INFOTAG:";
            var path = Path.Combine(_directory, $"hm800-{major}.{minor}.efw");
            File.WriteAllText(path, tag + "0002AABB0001CC");
            return path;
        }

        [Fact]
        public void FirmwareFileVersionIsReadAndCheckedAgainstTheRequirement()
        {
            var current = HM800Firmware.FromFile(WriteFirmware(7, 2));
            var old = HM800Firmware.FromFile(WriteFirmware(4, 10));

            Assert.Equal(new Version(7, 2, 3), current.Version);
            Assert.Equal(2, current.GetFrames().Count);
            Assert.True(Requirement.IsSatisfiedBy(current.Version));
            Assert.False(Requirement.IsSatisfiedBy(old.Version));
        }

        [Fact]
        public void FileWithoutAnInfoTagIsRefused()
        {
            var path = Path.Combine(_directory, "broken.efw");
            // 200 zeros contain no info tag, so FromFile throws InvalidFirmwareException.
            File.WriteAllText(path, new string('0', 200));

            Assert.Throws<InvalidFirmwareException>(() => HM800Firmware.FromFile(path));
        }
    }
}
