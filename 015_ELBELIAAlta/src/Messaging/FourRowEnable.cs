/*
 * Supplies a Token that is a new GUID string each run, plus the fixed key GenerateFourRow.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Alta.Messaging
{
    [Localizable(false)]
    public class FourRowEnable
    {
        public static readonly string Token = Guid.NewGuid().ToString();
        public static readonly string EnableGeneration = "GenerateFourRow";
        public FourRowEnable()
        { }
    }
}
