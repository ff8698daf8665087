using System;

namespace ELBELIA.Alta.Storage.System
{
    /// <summary>
    /// When a map was created, as a listing shows it; converts to and from DateTime.
    /// </summary>
    public readonly record struct MapCreationDate(DateTime Value)
    {
        public static implicit operator DateTime(MapCreationDate date) => date.Value;

        public static implicit operator MapCreationDate(DateTime value) => new MapCreationDate(value);
    }
}
