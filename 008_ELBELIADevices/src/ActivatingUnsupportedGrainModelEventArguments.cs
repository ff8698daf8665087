/*
 * Event data naming the grain type information that was found to be unsupported during activation,
 * fixed once at construction.
 */
using System;

namespace ELBELIA.Devices
{
    public class ActivatingUnsupportedGrainModelEventArguments : EventArgs
    {
        public ActivatingUnsupportedGrainModelEventArguments(
            GrainTypeInformation unsupportedGrainTypeInformation)
        {
            UnsupportedGrainTypeInformation = unsupportedGrainTypeInformation;
        }

        public GrainTypeInformation UnsupportedGrainTypeInformation { get; }
    }
}
