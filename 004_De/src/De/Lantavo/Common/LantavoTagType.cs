namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Where a list entry comes from and how it may be changed: built into the system, added by a
    /// user, or held for a special purpose.
    /// </summary>
    [DataContract]
    public enum LantavoTagType
    {
        /// <summary>No valid entry (an identifier that points at none).</summary>
        [EnumMember]
        Invalid = -1,
        /// <summary>No tag.</summary>
        [EnumMember]
        None = 0,
        /// <summary>A system entry.</summary>
        [EnumMember]
        System = 1,
        /// <summary>Same as <see cref="System"/>.</summary>
        SYSTEM = System,
        /// <summary>A system entry built into the program.</summary>
        [EnumMember]
        SystemBuildIn = 2,
        /// <summary>A system entry the user may change.</summary>
        [EnumMember]
        SystemUser = 3,
        /// <summary>A system entry found as a tag of the system.</summary>
        [EnumMember]
        SystemTag = 4,
        /// <summary>An entry a user made.</summary>
        [EnumMember]
        User = 5,
        /// <summary>An entry found as a tag the user added.</summary>
        [EnumMember]
        UserTag = 6,
        /// <summary>A custom entry.</summary>
        [EnumMember]
        Custom = 7,
        /// <summary>The default entry.</summary>
        [EnumMember]
        Default = 8,
        /// <summary>An entry that always exists.</summary>
        [EnumMember]
        Static = 9,
        /// <summary>An entry tagged for a purpose.</summary>
        [EnumMember]
        Tagged = 10,
        /// <summary>An entry of the program logic.</summary>
        [EnumMember]
        Logic = 11,
        /// <summary>A core entry.</summary>
        [EnumMember]
        Core = 12,
        /// <summary>An entry that is never shown.</summary>
        [EnumMember]
        Invisible = 13,
        /// <summary>An entry of a catalog.</summary>
        [EnumMember]
        Catalog = 14,
    }
}
