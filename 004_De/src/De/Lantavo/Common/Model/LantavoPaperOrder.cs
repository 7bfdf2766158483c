namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The face the prints lie on in an exit tray, which decides the order a stack of prints comes out in.
    /// </summary>
    public enum LantavoPaperOrder
    {
        /// <summary>The printed face lies up.</summary>
        FontFace = 0,

        /// <summary>The printed face lies down.</summary>
        BackFace = 1,
    }
}
