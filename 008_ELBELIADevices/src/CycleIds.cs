namespace ELBELIA.Devices
{
    /// <summary>Observer ids of the grain measurement aggregator's records.</summary>
    public enum CycleIds : ushort
    {
        Material = 1
    }

    /// <summary>Cycle numbers of the grain measurement aggregator's records.</summary>
    public enum CycleSubType : ushort
    {
        Test = 1
    }
}
