namespace De.Lantavo.Common
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Helpers shared by every part of the program: security identifiers.
    /// </summary>
    public static partial class LantavoNewToolsPortable
    {
        /// <summary>
        /// Converts a security identifier (SID) in its binary form, as the directory stores objectSid, into its
        /// text form ("S-1-5-21-…"): revision, identifier authority (six bytes, big-endian) and the sub-authorities
        /// (four bytes each, little-endian).
        /// </summary>
        /// <param name="sid">The binary SID.</param>
        /// <returns>The SID as text.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sid"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="sid"/> is shorter than its sub-authority count says.</exception>
        public static string ConvertSidByteArrayToSidString(byte[] sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }
            if (sid.Length < 8 || sid.Length < 8 + (4 * sid[1]))
            {
                throw new ArgumentException("The binary SID is too short.", nameof(sid));
            }

            long authority = 0;
            for (int i = 2; i < 8; i++)
            {
                authority = (authority << 8) | sid[i];
            }

            var builder = new StringBuilder();
            builder.Append("S-").Append(sid[0].ToString(CultureInfo.InvariantCulture)).Append('-').Append(authority.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < sid[1]; i++)
            {
                int offset = 8 + (4 * i);
                uint subAuthority = sid[offset] | ((uint)sid[offset + 1] << 8) | ((uint)sid[offset + 2] << 16) | ((uint)sid[offset + 3] << 24);
                builder.Append('-').Append(subAuthority.ToString(CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }
    }
}
