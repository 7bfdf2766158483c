namespace De.Lantavo.Client.Common
{
    using System;

    /// <summary>
    /// Tells the client which features (and parts of them) are active.
    /// </summary>
    public interface ILantavoFeatureManager
    {
        /// <summary>
        /// Raised when the active features change; may be raised off the UI thread.
        /// </summary>
        event EventHandler FeaturesChanged;

        /// <summary>
        /// Whether a part of a feature is active.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <param name="part">The part of the feature.</param>
        bool FeatureActive(string feature, string part);
    }
}
