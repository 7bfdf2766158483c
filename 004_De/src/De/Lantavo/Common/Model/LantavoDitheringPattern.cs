namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The dither pattern of a print mode.
    /// </summary>
    public enum LantavoDitheringPattern
    {
        /// <summary>
        /// No dither pattern: only the basic bit and plane settings are sent.
        /// </summary>
        None = 0,

        /// <summary>
        /// Clustered dots, 60 lines per inch.
        /// </summary>
        Cluster60 = 1,

        /// <summary>
        /// Clustered dots, 68 lines per inch.
        /// </summary>
        Cluster68 = 2,

        /// <summary>
        /// Clustered dots, 76 lines per inch.
        /// </summary>
        Cluster76 = 3,

        /// <summary>
        /// Clustered dots, 84 lines per inch.
        /// </summary>
        Cluster84 = 4,

        /// <summary>
        /// Clustered dots, 92 lines per inch.
        /// </summary>
        Cluster92 = 5,

        /// <summary>
        /// Clustered dots, 100 lines per inch.
        /// </summary>
        Cluster100 = 6,

        /// <summary>
        /// Clustered dots, 108 lines per inch.
        /// </summary>
        Cluster108 = 7,

        /// <summary>
        /// Clustered dots, 116 lines per inch.
        /// </summary>
        Cluster116 = 8,

        /// <summary>
        /// The rainbow table.
        /// </summary>
        Rainbow = 9,

        /// <summary>
        /// The first user defined table.
        /// </summary>
        Userdefined1 = 10,

        /// <summary>
        /// The second user defined table.
        /// </summary>
        Userdefined2 = 11,

        /// <summary>
        /// The third user defined table.
        /// </summary>
        Userdefined3 = 12,

        /// <summary>
        /// The fourth user defined table (the name is spelt so by its callers).
        /// </summary>
        Useerdefined4 = 13,
    }
}
