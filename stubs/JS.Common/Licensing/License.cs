// Stand-in for JS.Common.Licensing.License and LicenseResponse: the licence document that product licences derive from.
using System;
using System.Xml.Serialization;

namespace JS.Common.Licensing
{
    /// <summary>
    /// A licence document, serialised as XML under the namespaces its type gives.
    /// </summary>
    public abstract class License
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Company { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string ZipCode { get; set; }

        public string Country { get; set; }

        public string EmailAddress { get; set; }

        public string SerialNumber { get; set; }

        public string UnlockCode { get; set; }

        public string RegistrationNumber { get; set; }

        public DateTime? Expiration { get; set; }

        public abstract XmlSerializerNamespaces GetXmlNamespaces();

        /// <summary>
        /// Takes over what the licence server answered; derived licences add their own fields.
        /// </summary>
        public virtual void UpdateFromLicenseResponse(LicenseResponse response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));
        }
    }

    /// <summary>
    /// What the licence server answers to an activation.
    /// </summary>
    public class LicenseResponse
    {
        public string RegistrationNumber { get; set; }

        public RequestResult RequestResult { get; set; }

        public string UnlockCode { get; set; }
    }
}
