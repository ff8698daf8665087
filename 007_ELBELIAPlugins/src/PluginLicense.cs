/*
 * A License subclass that differs only by returning null from GetXmlNamespaces.
 */
using System.Xml.Serialization;
using JS.Common.Licensing;


namespace ELBELIA.Plugins
{
    public class PluginLicense : License
    {
        public override XmlSerializerNamespaces GetXmlNamespaces()
        {
            return null;
        }
    }
}
