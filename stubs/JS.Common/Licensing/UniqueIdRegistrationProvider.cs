// Stand-in for JS.Common.Licensing.UniqueIdRegistrationProvider: names the product a licence registers for.
using System;
using System.Security.Cryptography;
using System.Text;

namespace JS.Common.Licensing
{
    public class UniqueIdRegistrationProvider
    {
        public UniqueIdRegistrationProvider(string productId, string registrationSeed = null)
        {
            ProductId = productId;
            RegistrationSeed = registrationSeed;
        }

        public string ProductId { get; }

        public string RegistrationSeed { get; }

        /// <summary>
        /// Sixteen hex digits that name this machine and product to the licence server.
        /// </summary>
        public string RegistrationNumber => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + ProductId + "|" + RegistrationSeed))).Substring(0, 16);
    }
}
