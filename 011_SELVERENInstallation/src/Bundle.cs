/*
 * Turns the bootstrapper application data XML into an in-memory model of the bundle: its identity
 * and flags, its packages split into bundle and prerequisite lists, and a tree of MSI features
 * hung off their packages. The constructor parses the text and runs ParsePackageInfo once, and
 * everything after that reads the lists it built. Installed and Operation stay settable so
 * detection code can fill them in later. FindFeature and FindPackage let engine callbacks map ids
 * back onto these objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Exception=System.Exception;

namespace SELVEREN.Installation
{
    public class Bundle
    {
        private const string BootstrapperApplicationDataNode = "BootstrapperApplicationData";
        private const string DisplayNameAttribute = "DisplayName";
        private const string WixBundlePropertiesNode = "WixBundleProperties";
        private const string WixMbaPrereqInformationNode = "WixMbaPrereqInformation";
        private const string WixPackageFeatureInfoNode = "WixPackageFeatureInfo";
        private const string WixPackagePropertiesNode = "WixPackageProperties";
        /// <summary>
        /// Every element lookup in this class is qualified with this namespace, so an element with
        /// the right local name in another namespace is not found.
        /// </summary>
        private readonly XNamespace _applicationDataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public Bundle(string xml, Version version)
        {
            if (String.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("The application data xml was null.", "xElement");
            }

            // XDocument.Parse throws on malformed text. If the root is not
            // BootstrapperApplicationData in the namespace above, ApplicationDataXml is null and
            // ParsePackageInfo fails with a NullReferenceException on its first lookup.
            var document = XDocument.Parse(xml);
            // ReSharper disable PossibleNullReferenceException
            this.ApplicationDataXml = document.Element(this._applicationDataNamespace + BootstrapperApplicationDataNode);
            // ReSharper restore PossibleNullReferenceException

            this.ParsePackageInfo();
            this.Version = version;
        }

        public List<PackageFeature> AllFeatures { get; private set; }

        public IList<Package> AllPackages
        {
            get
            {
                // Builds a fresh list on every read, with prerequisite packages ahead of bundle
                // packages.
                return this.PrerequisitePackages.Union(this.BundlePackages).ToList();
            }
        }

        public XElement ApplicationDataXml { get; private set; }

        public IList<Package> BundlePackages { get; private set; }

        public string DisplayName { get; private set; }

        public Guid Id { get; private set; }

        public bool Installed { get; set; }

        public IList<PackageFeature> OptionalFeatures
        {
            get
            {
                // Features the user may leave out, meaning those without the UIDisallowAbsent
                // flag. The list is recomputed from AllFeatures on each read.
                return
                    this.AllFeatures.Where(
                        f => !f.Attributes.HasFlag(FeatureAttributes.UIDisallowAbsent)).ToList();
            }
        }

        public bool PerMachine { get; private set; }

        public IList<Package> PrerequisitePackages { get; private set; }

        public IList<PrerequisitePackageInformation> PrerequisitesInfo { get; private set; }

        public Guid UpgradeCode { get; private set; }

        public Version Version { get; private set; }

        protected bool Compressed { get; private set; }

        public RelatedOperation Operation { get; set; }

        public override string ToString() =>
            $"ApplicationDataXml: {ApplicationDataXml}, DisplayName: {DisplayName}, Id: {Id}, Installed: {Installed}, PerMachine: {PerMachine}, UpgradeCode: {UpgradeCode}, Operation: {Operation}, Version: {Version}, Compressed: {Compressed}, AllPackages: {string.Join("; ", AllPackages)}, AllFeatures: {string.Join("; ", AllFeatures)}";

        /// <summary>
        /// Returns null when no feature has that id, and Detector then ignores the event.
        /// </summary>
        public PackageFeature FindFeature(string featureId) => AllFeatures.FirstOrDefault(f => f.FeatureId == featureId);

        /// <summary>
        /// Bundle packages are searched before prerequisites. Returns null when neither list holds
        /// the id.
        /// </summary>
        public Package FindPackage(string packageId) =>
            BundlePackages.Union(PrerequisitePackages).FirstOrDefault(p => p.Id == packageId);

        private void ParsePackageInfo()
        {
            var xElement = ApplicationDataXml.Element(_applicationDataNamespace + WixBundlePropertiesNode);
            if (xElement == null)
            {
                throw new InvalidOperationException("The bundler properties node was not found.");
            }

            // A missing attribute makes .Value throw a NullReferenceException. Id and UpgradeCode
            // also throw FormatException when the text is not a valid GUID.
            this.DisplayName = xElement.Attribute(DisplayNameAttribute).Value;
            // Only the text yes, in any case, gives true: YES gives true, and no or any other
            // value gives false.
            this.Compressed = ("yes".Equals(xElement.Attribute("Compressed").Value, StringComparison.OrdinalIgnoreCase));
            this.PerMachine = ("yes".Equals(xElement.Attribute("PerMachine").Value, StringComparison.OrdinalIgnoreCase));
            this.Id = Guid.Parse(xElement.Attribute("Id").Value);
            this.UpgradeCode = Guid.Parse(xElement.Attribute("UpgradeCode").Value);

            var prerequisiteInformationNodes = this.ApplicationDataXml.Descendants(this._applicationDataNamespace + WixMbaPrereqInformationNode);

            this.PrerequisitesInfo =
                prerequisiteInformationNodes.Select(x => new PrerequisitePackageInformation(x)).ToList();

            // A package goes here only when no prerequisite entry names it and it is not
            // Permanent. With no prerequisite entries at all, All is true for every package, so
            // every package lands here, permanent or not.
            this.BundlePackages =
                ApplicationDataXml.Descendants(_applicationDataNamespace + WixPackagePropertiesNode)
                    .Select(x => new Package(x)).Where(pkg => this.PrerequisitesInfo.All(p => p.PackageId != pkg.Id && !pkg.Permanent))
                    .ToList();

            // The remainder: every package whose id is absent from BundlePackages. These are new
            // Package objects from a second pass over the XML, not the instances held in
            // BundlePackages.
            this.PrerequisitePackages =
                ApplicationDataXml.Descendants(_applicationDataNamespace + WixPackagePropertiesNode)
                    .Select(x => new Package(x)).Where(pkg => this.BundlePackages.All(p => p.Id != pkg.Id))
                    .ToList();

            // Marks each package of this list so that a Package taken on its own reports which
            // list holds it.
            foreach (var prerequisitePackage in this.PrerequisitePackages)
            {
                prerequisitePackage.IsPrerequisite = true;
            }

            var featureNodes = this.ApplicationDataXml.Descendants(this._applicationDataNamespace + WixPackageFeatureInfoNode);
            this.AllFeatures = featureNodes.Select(featureNode => new PackageFeature(featureNode)).ToList();

            // No parent links have been made by this method yet. This gives a package to each
            // feature that PackageFeature left without a parent. First throws if that feature's
            // PackageId is not among BundlePackages, for instance when it is a prerequisite
            // package.
            foreach (var feature in this.AllFeatures.Where(f => f.Parent == null))
            {
                var package = this.BundlePackages.First(pkg => pkg.Id == feature.PackageId);
                feature.Package = package;
            }

            foreach (var feature in this.AllFeatures)
            {
                if (string.IsNullOrEmpty(feature.ParentFeatureId))
                {
                    continue;
                }

                // Links each child to the feature named by ParentFeatureId, and First throws if no
                // feature has that id. Example: feature B with ParentFeatureId A ends up in
                // A.Features, with A as its Parent.
                var requiringFeature = this.AllFeatures.First(f => f.FeatureId == feature.ParentFeatureId);
                requiringFeature.Features.Add(feature);
                feature.Parent = requiringFeature;
            }

            // After linking, only top-level features still have a null Parent. Each of them is
            // added to its package's Features, so a package holds its root features and the rest
            // hang below them.
            foreach (var feature in this.AllFeatures.Where(f => f.Parent == null))
            {
                this.BundlePackages.First(pkg => pkg.Id == feature.PackageId).Features.Add(feature);
            }
        }
    }
}
