/*
 * Identifies a required component by id and name, with the lowest version it accepts.
 */
using System;


namespace ELBELIA.Plugins
{
    public class ComponentDependency
    {
        public Guid ComponentId { get; set; }

        public Version MinimumComponentVersion { get; set; }

        public string ComponentName { get; set; }
    }
}
