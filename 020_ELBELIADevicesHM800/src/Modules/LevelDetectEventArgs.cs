using System;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    ///     Additional Args for Level Detect Event
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class LevelDetectEventArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="LevelDetectEventArgs" /> class.
        /// </summary>
        /// <param name="leftLevel">The left level.</param>
        /// <param name="rightLevel">The right level.</param>
        /// <param name="right2Level">The 3rd level.</param>
        /// <param name="leftLevelThreshold">The left level threshold.</param>
        /// <param name="rightLevelThreshold">The right level threshold.</param>
        /// <param name="right2LevelThreshold">The 3rd level threshold.</param>
        public LevelDetectEventArgs(int leftLevel, int rightLevel, int right2Level, int leftLevelThreshold, int rightLevelThreshold, int right2LevelThreshold)
        {
            // Levels and thresholds are stored as given, with no range checks; the trigger flags
            // below are computed once here and never change afterwards.
            LeftLevel = leftLevel;
            RightLevel = rightLevel;
            Right2Level = right2Level;
            LeftLevelThreshold = leftLevelThreshold;
            RightLevelThreshold = rightLevelThreshold;
            Right2LevelThreshold = right2LevelThreshold;
            // A reading of exactly 2000 never triggers, whatever the threshold. Otherwise a
            // reading equal to the threshold counts: level 150 with threshold 150 triggers, and
            // 149 does not.
            LeftTriggered = LeftLevel != 2000 && LeftLevel >= LeftLevelThreshold;
            // The right channel follows the same rule as the left: a reading of 2000 never
            // triggers, and a reading at or above the threshold does.
            RightTriggered = RightLevel != 2000 && RightLevel >= RightLevelThreshold;
            // When the five-argument constructor is used, this compares against the right
            // threshold. The override properties are never read here, so setting them later leaves
            // every trigger flag unchanged.
            Right2Triggered = Right2Level != 2000 && Right2Level >= Right2LevelThreshold;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LevelDetectEventArgs" /> class.
        /// </summary>
        /// <param name="leftLevel">The left level.</param>
        /// <param name="rightLevel">The right level.</param>
        /// <param name="right2Level">The 3rd level.</param>
        /// <param name="leftLevelThreshold">The left level threshold.</param>
        /// <param name="rightLevelThreshold">The right level threshold, also used for the 3rd level.</param>
        public LevelDetectEventArgs(int leftLevel, int rightLevel, int right2Level, int leftLevelThreshold, int rightLevelThreshold) :
            this(leftLevel, rightLevel, right2Level, leftLevelThreshold, rightLevelThreshold, rightLevelThreshold)
        {
        }

        /// <summary>
        ///     Gets the level of the left.
        /// </summary>
        /// <value>The level of the left.</value>
        public int LeftLevel { get; }

        /// <summary>
        ///     Gets the left level threshold.
        /// </summary>
        /// <value>The left level threshold.</value>
        public int LeftLevelThreshold { get; }

        /// <summary>
        ///     Gets or sets the left level threshold override.
        /// </summary>
        /// <value>The left level threshold override.</value>
        public int? LeftLevelThresholdOverride { get; set; }

        /// <summary>
        ///     Gets a value indicating whether [left triggered].
        /// </summary>
        /// <value><c>true</c> if [left triggered]; otherwise, <c>false</c>.</value>
        public bool LeftTriggered { get; }

        /// <summary>
        ///     Gets or sets delay in seconds to automatically re-enable level detect after it has been triggered.
        /// </summary>
        public int ReenableDelay { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether level detect is re-enabled after it is triggered.
        /// </summary>
        public bool ReenableTrigger { get; set; }

        /// <summary>
        ///     Gets the level of the right.
        /// </summary>
        /// <value>The level of the right.</value>
        public int RightLevel { get; }

        /// <summary>
        ///     Gets the 3rd level.
        /// </summary>
        /// <value>The 3rd level.</value>
        public int Right2Level { get; }

        /// <summary>
        ///     Gets the right level threshold.
        /// </summary>
        /// <value>The right level threshold.</value>
        public int RightLevelThreshold { get; }

        /// <summary>
        ///     Gets the 3rd level threshold.
        /// </summary>
        /// <value>The 3rd level threshold.</value>
        public int Right2LevelThreshold { get; }

        /// <summary>
        ///     Gets or sets the right level threshold override.
        /// </summary>
        /// <value>The right level threshold override.</value>
        public int? RightLevelThresholdOverride { get; set; }

        /// <summary>
        ///     Gets a value indicating whether [right triggered].
        /// </summary>
        /// <value><c>true</c> if [right triggered]; otherwise, <c>false</c>.</value>
        public bool RightTriggered { get; }

        /// <summary>
        ///     Gets a value indicating whether [3rd triggered].
        /// </summary>
        /// <value><c>true</c> if [3rd triggered]; otherwise, <c>false</c>.</value>
        public bool Right2Triggered { get; }
    }
}
