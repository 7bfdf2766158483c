namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Helpers for filter chains.
    /// </summary>
    public static class LantavoFilterChainExtensions
    {
        /// <summary>
        /// Sets every filter of a chain to a new filter in its default (inactive) state.
        /// </summary>
        /// <typeparam name="TFilterChain">The type of the chain.</typeparam>
        /// <param name="filterChain">The chain.</param>
        /// <returns>The same chain.</returns>
        public static TFilterChain CreateFilters<TFilterChain>(this TFilterChain filterChain)
            where TFilterChain : LantavoFilterChain
        {
            filterChain.BlackWhitePoint = new LantavoFilterBlackWhitePoint();
            filterChain.GreyCorrection = new LantavoFilterGreyCorrection();
            filterChain.GammaAdjust = new LantavoFilterGammaAdjust();
            filterChain.SnapGrey = new LantavoFilterSnapGrey();
            filterChain.SharpSmooth = new LantavoFilterSharpSmooth();
            filterChain.ColorExchange = new LantavoFilterColorExchange();
            filterChain.AutoThreshold = new LantavoFilterAutoThreshold();
            filterChain.SnapBlackWhite = new LantavoFilterSnapBlackWhite();
            filterChain.ModifyMonochrome = new LantavoFilterModifyMonochrome();
            return filterChain;
        }
    }
}
