/*
 * Comparison operators that a condition can apply to its variable.
 */
namespace ELBELIA.ConditionalActionPlugin
{
    public enum ConditionOperators
    {
        Equal,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        NotEqual,
        Contains
    }
}
