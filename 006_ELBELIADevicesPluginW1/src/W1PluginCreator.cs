namespace ELBELIA.Devices.Plugin.W1
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ELBELIA.Devices.Plugin.H2;

    public class W1PluginCreator : H2GrainGageDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="W1PluginCreator" /> class.
        /// </summary>
        public W1PluginCreator()
        {
            // Starts empty so this device adds no internal configuration entries of its own.
            this.InternalConfigurationData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Finds the image.
        /// </summary>
        /// <returns>the path of the image in the first resource root where it exists, or null.</returns>
        protected override string FindImage()
        {
            // Roots are checked in configured order and the first existing file wins; with no
            // roots or no match the result is null.
            return this.Configuration.ResourceRoots
                .Select((root) => Path.Combine(root, @"1910_Melbevo_App_Logos2_192a.png"))
                .FirstOrDefault(File.Exists);
        }
    }
}
