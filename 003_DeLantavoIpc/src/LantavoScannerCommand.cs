namespace De.Lantavo.Ipc {
    /// <summary>
    /// What a scanner command asks of the scanner.
    /// </summary>
    public enum LantavoScannerCommand {
        /// <summary>
        /// Sets the scanner up.
        /// </summary>
        Init,

        /// <summary>
        /// Updates the scanner's mechanics setup.
        /// </summary>
        Update,

        /// <summary>
        /// Stops the scanner.
        /// </summary>
        Stop,

        /// <summary>
        /// Moves the scanner back to its home position.
        /// </summary>
        Reset,

        /// <summary>
        /// Normalizes the scanner's light.
        /// </summary>
        LightNormalization,

        /// <summary>
        /// Asks for the last status the scanner reported.
        /// </summary>
        Status,
    }
}
