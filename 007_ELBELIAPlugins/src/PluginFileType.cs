namespace ELBELIA.Plugins
{
    /// <summary>
    /// Defines the plugin file types understood by the system.
    /// </summary>
    public enum PluginFileType
    {
        /// <summary>
        /// Defines a plugin as being Managed Python assembly.
        /// </summary>
        Python,

        /// <summary>
        /// Defines a plugin as being a Managed .NET assembly.
        /// </summary>
        Dll,

        /// <summary>
        /// Defines a plugin as being a pre-built DLL file.
        /// </summary>
        BuiltIn
    }
}
