/*
 * Describes the license type that is read and written under the AltaLicense XML root. It declares
 * no XML namespaces of its own, and when it is updated from a license response it also copies the
 * response's registration number.
 */
using System.Xml.Serialization;
using JS.Common.Licensing;

namespace ELBELIA.Alta
{
  [XmlRoot(ElementName="AltaLicense", Namespace="http://www.sytador.com/schema/melbevo/license", IsNullable=false)]
  public class AltaLicense : License
  {
    public const string MelbevoToken = "MIRU";

    public override XmlSerializerNamespaces GetXmlNamespaces()
    {
      return null;
    }

    public override void UpdateFromLicenseResponse(LicenseResponse response)
    {
      base.UpdateFromLicenseResponse(response);
      this.RegistrationNumber = response.RegistrationNumber;
    }
  }
}
