using DorneBex.Licensing;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Licensing platform used by plugins. A new MelbevoPlatform(string) with the same name as one of
    /// the statics is a separate instance.
    /// </summary>
    public class MelbevoPlatform : Platform
    {

        public MelbevoPlatform() : base(typeof(MelbevoPlatform))
        {
        }

        public MelbevoPlatform(string name) : base(name)
        {
        }

        /// <summary>
        /// Both statics use the parameterless constructor, so any distinction between them must
        /// come from the Platform base.
        /// </summary>
        public static readonly MelbevoPlatform MelbevoNoteTaking = new MelbevoPlatform();
        public static readonly MelbevoPlatform MelbevoStandard = new MelbevoPlatform();
    }
}
