// Stands in for the printer maker's own library that derives a device's DORRELOR Connect enrollment
// keys from its serial number (PSN). That library is the maker's code and cannot be had here, so this
// stand-in makes no key: it refuses every request.
namespace Dorrelor.PublicDecoder
{
    using System;

    /// <summary>
    /// The enrollment keys of a device; here it refuses, since the maker's derivation cannot be had.
    /// </summary>
    public static class EnrollmentProvider
    {
        /// <summary>
        /// Would give the primary and secondary enrollment key of the device with the given PSN.
        /// </summary>
        /// <param name="psn">The printer serial number.</param>
        /// <exception cref="NotSupportedException">Always: the maker's key derivation is not available.</exception>
        public static (string primaryKey, string secondaryKey) GenerateSymmetricKeys(int psn)
        {
            throw new NotSupportedException("The DORRELOR enrollment keys cannot be derived here: the maker's key library is not available.");
        }
    }
}
