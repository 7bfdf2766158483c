namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// Names the parts of a feature (for example "Activated", "Paneling", "Nesting") a view model belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class LantavoFeaturePartAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFeaturePartAttribute"/> class with one part.
        /// </summary>
        /// <param name="part">The part of the feature.</param>
        public LantavoFeaturePartAttribute(string part)
            : this(new[] { part })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFeaturePartAttribute"/> class.
        /// </summary>
        /// <param name="parts">The parts of the feature.</param>
        public LantavoFeaturePartAttribute(string[] parts)
        {
            Parts = parts;
        }

        /// <summary>
        /// Gets the parts of the feature.
        /// </summary>
        public string[] Parts { get; }
    }
}
