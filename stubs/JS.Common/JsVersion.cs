// Stand-in for JS.Common.JsVersion: a product version shown in its semantic (major.minor.patch) form.
using System;

namespace JS.Common
{
    public class JsVersion
    {
        private JsVersion(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Patch { get; }

        public string SemanticVersion => string.Format("{0}.{1}.{2}", Major, Minor, Patch);

        /// <summary>
        /// Takes major, minor and build of an assembly version; the revision is dropped.
        /// </summary>
        public static JsVersion FromAssemblyVersion(Version version)
        {
            if (version == null) throw new ArgumentNullException(nameof(version));
            return new JsVersion(version.Major, version.Minor, Math.Max(version.Build, 0));
        }

        public override string ToString() => SemanticVersion;
    }
}
