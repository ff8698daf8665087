/*
 * Describes one MSI feature of a bundle package, read from an XML element: identifiers, title,
 * description, size and attribute flags. It also holds links to its Package, Parent and child
 * Features, which code in the same assembly fills in. Its current and requested install states are
 * what Planner consults when choosing the feature's plan state.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SELVEREN.Installation
{
    public class PackageFeature
    {
        public PackageFeature(XElement xElement)
        {
            // Only the package id is stored here; the Package object itself is linked later
            // through the internal setter.
            PackageId = xElement.Attribute("Package").Value;
            FeatureId = xElement.Attribute("Feature").Value;
            DisplayName = xElement.Attribute("Title").Value;
            Description = xElement.Attribute("Description").Value;
            ParentFeatureId = xElement.Attribute("Parent").Value;
            Size = int.Parse(xElement.Attribute("Size").Value);
            // Enum.ToObject keeps every bit of the integer, named or not, so several flags can be
            // combined. Planner tests UIDisallowAbsent with HasFlag.
            var attributes = int.Parse(xElement.Attribute("Attributes").Value);
            Attributes = (FeatureAttributes)Enum.ToObject(typeof(FeatureAttributes), attributes);
            Features = new List<PackageFeature>();
        }

        public FeatureAttributes Attributes { get; private set; }

        public FeatureState CurrentState { get; set; }

        public string Description { get; private set; }

        public string DisplayName { get; private set; }

        public string FeatureId { get; private set; }

        public IList<PackageFeature> Features { get; private set; }

        public Package Package { get; internal set; }

        public string PackageId { get; private set; }

        /// <summary>
        /// Null for a root feature until linked. ToString prints Parent, which prints its own
        /// parent, so the output grows with the depth of the feature tree.
        /// </summary>
        public PackageFeature Parent { get; internal set; }

        public string ParentFeatureId { get; private set; }

        public FeatureState RequestedInstallState { get; set; }

        public int Size { get; private set; }

        public override string ToString()
        {
            return
                $"Attributes: {Attributes}, CurrentState: {CurrentState}, Description: {Description}, DisplayName: {DisplayName}, FeatureId: {FeatureId}, Package: {Package}, PackageId: {PackageId}, Parent: {Parent}, Size: {Size}, RequestedInstallState: {RequestedInstallState}, ParentFeatureId: {ParentFeatureId}";
        }
    }
}
