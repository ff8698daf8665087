/*
 * Builds a description of one bundle package from the attributes of an XML element. The identity,
 * sizes and flags are fixed at construction. The current state, requested state and prerequisite
 * flag stay settable for other code to fill in later, and the Features list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SELVEREN.Installation
{
    public class Package
    {
        private const string PackageAttribute = "Package";

        /// <summary>
        /// Every attribute read here must be present, because XElement.Attribute returns null for a
        /// missing one and .Value then throws NullReferenceException. The three sizes must parse as
        /// Int32, or int.Parse throws.
        /// </summary>
        public Package(XElement xElement)
        {
            Id = xElement.Attribute(PackageAttribute).Value;
            DisplayName = xElement.Attribute("DisplayName").Value;
            // Only the text "yes", in any letter case, gives true. "no", "1", "true" or an empty
            // value all give false, and the same holds for Permanent and Compressed.
            Vital = "yes".Equals(xElement.Attribute("Vital").Value, StringComparison.OrdinalIgnoreCase);
            Permanent = "yes".Equals(xElement.Attribute("Permanent").Value, StringComparison.OrdinalIgnoreCase);
            Compressed = "yes".Equals(xElement.Attribute("Compressed").Value, StringComparison.OrdinalIgnoreCase);
            DownloadSize = int.Parse(xElement.Attribute("DownloadSize").Value);
            PackageSize = int.Parse(xElement.Attribute("PackageSize").Value);
            InstalledSize = int.Parse(xElement.Attribute("InstalledSize").Value);
            PackageType = xElement.Attribute("PackageType").Value;
            // Starts empty and nothing in this class adds to it, so whichever code holds the
            // instance fills the feature list.
            Features = new List<PackageFeature>();
        }

        public bool Compressed { get; private set; }

        public PackageState CurrentState { get; set; }

        public string DisplayName { get; private set; }

        public int DownloadSize { get; private set; }

        public IList<PackageFeature> Features { get; private set; }

        public string Id { get; private set; }

        public int InstalledSize { get; private set; }

        /// <summary>
        /// When true, Planner requests this package as Present whatever the launch action,
        /// including Uninstall.
        /// </summary>
        public bool IsPrerequisite { get; set; }

        public int PackageSize { get; private set; }

        public string PackageType { get; private set; }

        public bool Permanent { get; private set; }

        public RequestState RequestedInstallState { get; set; }

        public bool Vital { get; private set; }

        public override string ToString()
        {
            return
                $"Compressed: {Compressed}, CurrentState: {CurrentState}, DisplayName: {DisplayName}, DownloadSize: {DownloadSize}, Id: {Id}, InstalledSize: {InstalledSize}, IsPrerequisite: {IsPrerequisite}, PackageSize: {PackageSize}, PackageType: {PackageType}, Permanent: {Permanent}, RequestedInstallState: {RequestedInstallState}, Vital: {Vital}";
        }
    }
}
