namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The folder components an Open API printer names in its folder error code 3.
    /// </summary>
    public static class LantavoOpenApiFolderComponent
    {
        /// <summary>The inner finisher.</summary>
        public const short InnerFinisher = 1;

        /// <summary>The saddle finisher.</summary>
        public const short SaddleFinisher = 2;

        /// <summary>The printer's finisher.</summary>
        public const short PrinterFinisher = 3;

        /// <summary>The punch option or the raised output tray.</summary>
        public const short PunchOptionRaiseOutputTray = 4;

        /// <summary>The second printer.</summary>
        public const short Print2 = 5;

        /// <summary>The trimmer of the second printer.</summary>
        public const short TrimmerPrinter2 = 6;

        /// <summary>The third inner job separator tray.</summary>
        public const short InnerJobSeparatorTray3 = 7;
    }
}
