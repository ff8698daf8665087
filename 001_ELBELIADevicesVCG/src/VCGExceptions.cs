using System;

namespace ELBELIA.Devices.VCG
{
    /// <summary>The settings file holds no settings.</summary>
    public class MissingSettingsException : Exception
    {
        public MissingSettingsException(string message) : base(message)
        {
        }
    }

    /// <summary>The gateway halted on a tare warning.</summary>
    public class TareException : Exception
    {
        public TareException() : base("A tare warning occurred on the GrainGage")
        {
        }
    }
}
