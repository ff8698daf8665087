namespace ELBELIA.Devices
{
    /// <summary>A component that keeps data files under a folder the host gives it.</summary>
    public interface IDataStorer
    {
        void SetDataPath(string path);
    }
}
