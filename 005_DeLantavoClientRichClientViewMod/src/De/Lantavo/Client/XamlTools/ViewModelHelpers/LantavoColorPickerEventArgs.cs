namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    using System;

    using De.Lantavo.Common.Model;

    /// <summary>
    /// A colour picked from the preview of a job area.
    /// </summary>
    public class LantavoColorPickerEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        /// <param name="mode">What the picked colour sets.</param>
        /// <param name="rectangle">The picked rectangle of the area.</param>
        public LantavoColorPickerEventArgs(LantavoColorPickerMode mode, LantavoMillimeterRectangle rectangle)
        {
            Mode = mode;
            Rectangle = rectangle;
        }

        /// <summary>
        /// What the picked colour sets.
        /// </summary>
        public LantavoColorPickerMode Mode { get; }

        /// <summary>
        /// The picked rectangle of the area.
        /// </summary>
        public LantavoMillimeterRectangle Rectangle { get; }
    }
}
