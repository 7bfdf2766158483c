namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// How a job is placed on the media.
    /// </summary>
    public enum LantavoPlacementMode
    {
        /// <summary>At an anchor position.</summary>
        ExPosition = 0,

        /// <summary>Within the plain margin.</summary>
        UsePlainMargin = 1,
    }
}
