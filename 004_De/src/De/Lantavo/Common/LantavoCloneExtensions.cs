namespace De.Lantavo.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Copies of data contract objects.
    /// </summary>
    public static class LantavoCloneExtensions
    {
        /// <summary>
        /// Creates a deep copy of an object through its data contract.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="source">The object; null gives null.</param>
        public static T DeepClone<T>(this T source)
            where T : class
        {
            if (source == null)
            {
                return null;
            }

            var serializer = new DataContractSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Makes a deep copy of an object through the data contract serializer, which is told the types the object
        /// may hold besides its own.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="source">The object; null gives null.</param>
        /// <param name="knownTypes">The types the object may hold.</param>
        public static T DeepClone<T>(this T source, IEnumerable<Type> knownTypes)
            where T : class
        {
            if (source == null)
            {
                return null;
            }

            var serializer = new DataContractSerializer(source.GetType(), knownTypes);
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
