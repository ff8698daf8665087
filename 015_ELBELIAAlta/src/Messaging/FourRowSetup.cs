/*
 * Bundles a map description, a map factory, system storage and a logger into one object whose
 * members can all be replaced later, plus a CancelRequested flag that holders can set; nothing in
 * this class reads or acts on that flag.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Messaging
{
    public class FourRowSetup
    {
        public FourRowSetup(MapInfo mapInfo, IMapFactory factory, ISystemStorage systemStorage, JS.Common.Logging.ILogger logger)
        {
            MapInfo = mapInfo;
            this.Factory = factory;
            SystemStorage = systemStorage;
            Logger = logger;
        }

        public MapInfo MapInfo { get; set; }
        public IMapFactory Factory { get; set; }
        public ISystemStorage SystemStorage { get; set; }
        public JS.Common.Logging.ILogger Logger { get; set; }

        public bool CancelRequested { get; set; }
    }
}
