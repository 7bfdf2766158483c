namespace De.Lantavo.Common.SystemTool
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Helpers for the results of the network settings' WMI calls.
    /// </summary>
    public static class LantavoNetworkInfoHelper
    {
        /// <summary>
        /// Whether a WMI call made its change or had nothing to change.
        /// </summary>
        /// <param name="result">The result of the call.</param>
        public static bool WmiResultSucceeded(LantavoWmiResult result)
        {
            return result == LantavoWmiResult.Success || result == LantavoWmiResult.NoChange;
        }
    }
}
