/*
 * Copies the thirteen fields of an AltaLicense to and from a License table row: twelve string
 * columns and one expiry date column at ordinal 12. ConvertRecord and FillRecord use literal
 * ordinals that match the constants declared below.
 */
using ELBELIA.Alta.Map;
using JS.Common.Data;
using JS.Common.Data.SqlCe;
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    public class LicenseTableMapper
    {
        public static readonly string TableName = "License";

        private const int AddressOrdinal = 3;

        private const int CityOrdinal = 4;

        private const int CompanyOrdinal = 2;

        private const int CountryOrdinal = 7;

        private const int EmailAddressOrdinal = 8;

        private const int ExpiryOrdinal = 12;

        private const int FirstNameOrdinal = 0;

        private const int LastNameOrdinal = 1;

        private const int RegistrationNumberOrdinal = 11;

        private const int SerialNumberOrdinal = 9;

        private const int StateOrdinal = 5;

        private const int UnlockCodeOrdinal = 10;

        private const int ZipCodeOrdinal = 6;

        /// <summary>
        /// The unlock code sits at ordinal 10 and the registration number at 11, the reverse of
        /// their order in the initializer. Expiration is always given a value here, even though the
        /// property is nullable.
        /// </summary>
        public AltaLicense ConvertRecord(IDataRecord record)
        {
            string firstName = DbDataHandler.GetString(0, record);
            string lastName = DbDataHandler.GetString(1, record);
            string company = DbDataHandler.GetString(2, record);
            string address = DbDataHandler.GetString(3, record);
            string city = DbDataHandler.GetString(4, record);
            string state = DbDataHandler.GetString(5, record);
            string zipCode = DbDataHandler.GetString(6, record);
            string country = DbDataHandler.GetString(7, record);
            string emailAddress = DbDataHandler.GetString(8, record);
            string serialNumber = DbDataHandler.GetString(9, record);
            string registrationNumber = DbDataHandler.GetString(11, record);
            string unlockCode = DbDataHandler.GetString(10, record);
            DateTime expiration = DbDataHandler.GetDateTime(12, record);
            AltaLicense altaLicense = new AltaLicense()
            {
                FirstName = firstName,
                LastName = lastName,
                Company = company,
                Address = address,
                City = city,
                State = state,
                ZipCode = zipCode,
                Country = country,
                EmailAddress = emailAddress,
                SerialNumber = serialNumber,
                RegistrationNumber = registrationNumber,
                UnlockCode = unlockCode,
                Expiration = new DateTime?(expiration)
            };
            return altaLicense;
        }

        /// <summary>
        /// Writes all thirteen columns on every call, so the record must expose each of them.
        /// </summary>
        public void FillRecord(ISettableRecord record, AltaLicense license)
        {
            record.SetString(0, license.FirstName);
            record.SetString(1, license.LastName);
            record.SetString(2, license.Company);
            record.SetString(3, license.Address);
            record.SetString(4, license.City);
            record.SetString(5, license.State);
            record.SetString(6, license.ZipCode);
            record.SetString(7, license.Country);
            record.SetString(8, license.EmailAddress);
            record.SetString(9, license.SerialNumber);
            record.SetString(10, license.UnlockCode);
            record.SetString(11, license.RegistrationNumber);
            // Only the date part of the expiry is stored, e.g. an expiry at 14:30 on a given day
            // is stored as midnight of that day. With no expiry, the column gets a database null.
            if (license.Expiration.HasValue)
            {
                record.SetDateTime(12, license.Expiration.Value.Date);
                return;
            }
            record.SetValue(12, null);
        }
    }
}
