/*
 * Values a condition can test; the editor offers operators per member.
 */
namespace ELBELIA.ConditionalActionPlugin
{
    public enum ConditionVariables
    {
        Weight,
        Moisture,
        TestWeight,
        ID1,
        ID2,
        ID3,
        IsFlush,
        CycleCount
    }
}
