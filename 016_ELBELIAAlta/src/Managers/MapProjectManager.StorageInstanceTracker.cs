namespace ELBELIA.Alta.Managers;

public sealed partial class MapProjectManager
{
    private sealed partial class StorageInstanceTracker
    {
        /// <summary>
        /// Lowers the instance's count; the last release closes the shared storage and forgets it.
        /// An instance ForceClose already removed is only counted down.
        /// </summary>
        public void Decrement(RefCountMapStorageInstance instance)
        {
            _lock.Wait();
            try
            {
                instance.RefCount -= 1;
                if (instance.RefCount > 0 || !_instances.TryGetValue(instance.Identifier, out var current) || !ReferenceEquals(current, instance))
                {
                    return;
                }

                _instances.Remove(instance.Identifier);
            }
            finally
            {
                _lock.Release();
            }

            instance.Dispose();
        }
    }
}
