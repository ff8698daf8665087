/*
 * Holds the settings of a countdown cycle button: whether countdown mode is on, fixed style or a
 * floating size, right-side placement, the countdown time and how the countdown is shown. The
 * six-argument constructor chains to the five-argument one and then sets the display, and the
 * parameterless one fills in defaults. Two instances are equal when all six properties match and
 * both have exactly the same runtime type.
 */
namespace ELBELIA.Alta.Messaging
{
    public class CountdownCycleData
    {
        public ushort CountdownTime { set; get; }
        public ButtonSize FloatingSize { set; get; }
        public bool InCountdownMode { set; get; }
        public bool InRightPosition { set; get; }
        public bool IsFixedStyle { set; get; }
        public CountdownDisplay CountdownDisplay { set; get; }

        public CountdownCycleData(bool inCountdownMode, CountdownDisplay countdownDisplay, bool isFixedStyle, ButtonSize floatingSize, bool inRightPosition, ushort countdownTime)
            : this(inCountdownMode, isFixedStyle, floatingSize, inRightPosition, countdownTime)
        {
            CountdownDisplay = countdownDisplay;
        }

        /// <summary>
        /// Leaves CountdownDisplay at its default value, Seconds, which is the enum's only member.
        /// </summary>
        public CountdownCycleData(bool countdownChecked, bool fixedStyleChecked, ButtonSize floatingSize, bool rightPositionChecked, ushort countdownTime)
        {
            InCountdownMode = countdownChecked;
            IsFixedStyle = fixedStyleChecked;
            FloatingSize = floatingSize;
            InRightPosition = rightPositionChecked;
            CountdownTime = countdownTime;
        }

        /// <summary>
        /// Defaults are countdown mode on, fixed style, medium floating size, left placement and a
        /// countdown time of 8, while CountdownDisplay stays Seconds.
        /// </summary>
        public CountdownCycleData()
        {
            InCountdownMode = true;
            IsFixedStyle = true;
            FloatingSize = ButtonSize.Medium;
            InRightPosition = false;
            CountdownTime = 8;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a subclass instance never equals a base instance with the
            // same values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CountdownCycleData) obj);
        }

        protected bool Equals(CountdownCycleData other)
        {
            return CountdownTime == other.CountdownTime && InCountdownMode.Equals(other.InCountdownMode) && FloatingSize == other.FloatingSize && IsFixedStyle.Equals(other.IsFixedStyle) && InRightPosition.Equals(other.InRightPosition) && CountdownDisplay == other.CountdownDisplay;
        }
    }

    /// <summary>How the cycle button shows the countdown; the program stores it as a number.</summary>
    public enum CountdownDisplay
    {
        Seconds
    }
}
