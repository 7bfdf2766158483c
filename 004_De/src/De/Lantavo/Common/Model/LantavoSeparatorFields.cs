namespace De.Lantavo.Common.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The fields printed on a separator sheet.
    /// </summary>
    [Flags]
    [DataContract]
    public enum LantavoSeparatorFields
    {
        /// <summary>No field.</summary>
        [EnumMember]
        None = 0,
        /// <summary>The job name.</summary>
        [EnumMember]
        JobName = 1 << 0,
        /// <summary>The job number.</summary>
        [EnumMember]
        JobNumber = 1 << 1,
        /// <summary>The set number.</summary>
        [EnumMember]
        SetNumber = 1 << 2,
        /// <summary>The accounting data and the user.</summary>
        [EnumMember]
        Accounting = 1 << 3,
        /// <summary>The total output.</summary>
        [EnumMember]
        TotalOutput = 1 << 4,
        /// <summary>The file names.</summary>
        [EnumMember]
        FileNames = 1 << 5,
    }
}
