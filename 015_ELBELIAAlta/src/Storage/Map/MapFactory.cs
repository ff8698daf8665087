/*
 * Routes map creation and opening to a factory picked by the file's extension. The factory is
 * looked up in a static dictionary shared by every MapFactory instance, so a registration made
 * through one instance serves all of them. RegisterExtension must run for an extension before
 * CreateMap or OpenMap is called with a file of that extension; otherwise those calls throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace ELBELIA.Alta.Storage.Map
{
    public class MapFactory : IMapFactory
    {
        public IMapStorage CreateMap(ELBELIA.Alta.Map.MapInfo mapInfo, string file)
        {
            // Path.GetExtension includes the leading dot, so "maps/a.alt" yields ".alt", and the
            // registered key must match that exactly.
            string ext = Path.GetExtension(file);
            if (string.IsNullOrEmpty(ext)) throw new ArgumentException(ELBELIA.Alta.Properties.Resource.TheSpecifiedFileDoesNotHaveAnExtension);
            if (!Factories.ContainsKey(ext)) throw new InvalidOperationException("The specified extension does not have a factory.");
            string dirPath = Path.GetDirectoryName(file);
            // Creates a missing parent folder before the factory runs, so a path such as
            // "out/new.alt" works even when "out" does not exist yet.
            if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
            var accessor = Factories[ext].CreateMap(mapInfo, file);
            // The map info is pushed into the storage after the factory returns, and the resulting
            // storage is handed back.
            accessor.UpdateMapInfo(mapInfo);
            return accessor;
        }
        public IMapStorage OpenMap(string file)
        {
            string ext = Path.GetExtension(file);
            if (string.IsNullOrEmpty(ext)) throw new ArgumentException(ELBELIA.Alta.Properties.Resource.TheSpecifiedFileDoesNotHaveAnExtension);
            if (!Factories.ContainsKey(ext)) throw new InvalidOperationException("The specified extension does not have a factory.");
            return Factories[ext].OpenMap(file);
        }
        public IMapStorage OpenMap(string file, string subMapName)
        {
            return OpenMap(file);
        }
        public void RegisterExtension(string extension, IMapFactory factory)
        {
            if (factory == null) throw new ArgumentNullException("factory");
            // A second registration for the same extension is silently ignored, so the first
            // factory stays in place.
            if (!Factories.ContainsKey(extension))
                Factories.Add(extension, factory);
        }
        private static readonly Dictionary<string, IMapFactory> Factories = new Dictionary<string, IMapFactory>();
    }
}
