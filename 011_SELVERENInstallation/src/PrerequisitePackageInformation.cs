/*
 * Holds the package id read from an XML element's PackageId attribute, which must be present.
 */
using System.Xml.Linq;

namespace SELVEREN.Installation
{
    public class PrerequisitePackageInformation
    {
        public PrerequisitePackageInformation(XElement xElement)
        {
            PackageId = xElement.Attribute("PackageId").Value;
        }

        public string PackageId { get; private set; }
    }
}
