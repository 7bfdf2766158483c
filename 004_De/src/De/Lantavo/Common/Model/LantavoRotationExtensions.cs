namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Angles of rotations and what a rotation does to an anchor.
    /// </summary>
    public static class LantavoRotationExtensions
    {
        /// <summary>
        /// The clockwise angle of a rotation in degrees; 0 for a rotation that is not fixed.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        public static double ToAngle(this LantavoRotation rotation)
        {
            switch (rotation)
            {
                case LantavoRotation.Right90:
                    return 90;
                case LantavoRotation.Full180:
                    return 180;
                case LantavoRotation.Left270:
                    return 270;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Brings an angle into the range from 0 (included) to 360 (excluded) degrees.
        /// </summary>
        /// <param name="angle">The angle in degrees.</param>
        public static double NormalizeAngle(this double angle)
        {
            double normalized = angle % 360;
            return normalized < 0 ? normalized + 360 : normalized;
        }

        /// <summary>
        /// The anchor that an anchor becomes when the page is rotated clockwise.
        /// </summary>
        /// <param name="anchor">The anchor on the page before the rotation.</param>
        /// <param name="rotation">The rotation of the page.</param>
        public static LantavoAnchorPage AddRotation(this LantavoAnchorPage anchor, LantavoRotation rotation)
        {
            int index = (int)anchor;
            int column = index % 3 - 1;
            int row = index / 3 - 1;
            int turns = (int)rotation.ToAngle() / 90;
            for (int i = 0; i < turns; i++)
            {
                int oldColumn = column;
                column = -row;
                row = oldColumn;
            }

            return (LantavoAnchorPage)((row + 1) * 3 + column + 1);
        }
    }
}
