/*
 * The two connectives, And and Or, that a condition's LogicOperator can take.
 */
namespace ELBELIA.ConditionalActionPlugin
{
    public enum LogicOperators
    {
        And,
        Or
    }
}
