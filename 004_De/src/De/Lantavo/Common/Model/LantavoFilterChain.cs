namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The filters applied to an image, in the order the engine applies them.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoScanFilterChainMono))]
    [KnownType(typeof(LantavoScanFilterChainColor))]
    public class LantavoFilterChain
    {
        /// <summary>
        /// Creates the chain with all filters in their default (inactive) state.
        /// </summary>
        public LantavoFilterChain()
        {
            BlackWhitePoint = new LantavoFilterBlackWhitePoint();
            GreyCorrection = new LantavoFilterGreyCorrection();
            GammaAdjust = new LantavoFilterGammaAdjust();
            SnapGrey = new LantavoFilterSnapGrey();
            SharpSmooth = new LantavoFilterSharpSmooth();
            ColorExchange = new LantavoFilterColorExchange();
            AutoThreshold = new LantavoFilterAutoThreshold();
            SnapBlackWhite = new LantavoFilterSnapBlackWhite();
            ModifyMonochrome = new LantavoFilterModifyMonochrome();
        }

        /// <summary>
        /// Moves the black and the white point.
        /// </summary>
        [DataMember]
        public LantavoFilterBlackWhitePoint BlackWhitePoint { get; set; }

        /// <summary>
        /// Corrects the greys.
        /// </summary>
        [DataMember]
        public LantavoFilterGreyCorrection GreyCorrection { get; set; }

        /// <summary>
        /// Adjusts gamma, brightness, contrast and saturation.
        /// </summary>
        [DataMember]
        public LantavoFilterGammaAdjust GammaAdjust { get; set; }

        /// <summary>
        /// Snaps colours of low saturation to grey.
        /// </summary>
        [DataMember]
        public LantavoFilterSnapGrey SnapGrey { get; set; }

        /// <summary>
        /// Sharpens or smooths.
        /// </summary>
        [DataMember]
        public LantavoFilterSharpSmooth SharpSmooth { get; set; }

        /// <summary>
        /// Replaces colours.
        /// </summary>
        [DataMember]
        public LantavoFilterColorExchange ColorExchange { get; set; }

        /// <summary>
        /// Turns grey into black and white.
        /// </summary>
        [DataMember]
        public LantavoFilterAutoThreshold AutoThreshold { get; set; }

        /// <summary>
        /// Snaps near black and near white.
        /// </summary>
        [DataMember]
        public LantavoFilterSnapBlackWhite SnapBlackWhite { get; set; }

        /// <summary>
        /// Cleans and inverts black and white.
        /// </summary>
        [DataMember]
        public LantavoFilterModifyMonochrome ModifyMonochrome { get; set; }
    }
}
