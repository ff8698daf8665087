/*
 * Sets the inherited halted flag from a supplied predicate only when Reevaluate is called, and
 * returns that result.
 */
using System;

namespace ELBELIA.Devices.VCG
{
    public class ManualTriggerTimeoutDependency : TimeoutDependency
    {
        private readonly Func<bool> _expression;

        public ManualTriggerTimeoutDependency(Func<bool> expression)
        {
            _expression = expression;
        }

        public bool Reevaluate()
        {
            return IsHalted = _expression.Invoke();
        }
    }
}
