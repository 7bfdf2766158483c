namespace De.LantavoJobDefinition
{
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Conversions of the job definition's values into the values of the graphics engine.
    /// </summary>
    public static class LantavoJobExtensions
    {
        /// <summary>
        /// The angle the graphics engine rotates by for a rotation. The engine counts angles
        /// counterclockwise, the job's rotations are clockwise, so 90 degrees clockwise becomes 270.
        /// </summary>
        /// <param name="rotation">The rotation of the job.</param>
        public static int RotationToGffAngle(this LantavoRotation rotation)
        {
            return (360 - (int)rotation.ToAngle()) % 360;
        }
    }
}
