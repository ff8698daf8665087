/*
 * Event data pairing a moisture curve with the curve meant to replace it, both fixed at
 * construction.
 */
using System;

namespace ELBELIA.Devices.HM800.Modules
{
    public class OverwriteMoistureCurveEventArgs : EventArgs
    {
        private readonly MoistureCurve _oldCurve;
        private readonly MoistureCurve _newCurve;
        public OverwriteMoistureCurveEventArgs(MoistureCurve oldCurve, MoistureCurve newCurve)
        {
            _oldCurve = oldCurve;
            _newCurve = newCurve;
        }

        public MoistureCurve OldCurve => _oldCurve;
        public MoistureCurve NewCurve => _newCurve;
        /// <summary>
        /// Starts false and is the only settable member, so handlers use it to send a choice back.
        /// </summary>
        public bool PreventOverwrite { get; set; }
    }
}
