namespace De.Lantavo.Common.Model
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of the entries of the XML lists that copies its content between entries of its type.
    /// </summary>
    /// <typeparam name="T">The type of the entry.</typeparam>
    [DataContract]
    public abstract class LantavoListEntry<T> : LantavoListEntry
        where T : LantavoListEntry<T>
    {
        /// <summary>
        /// Takes over every data member of the source entry, the id included.
        /// </summary>
        /// <param name="source">The source entry.</param>
        /// <param name="deepCopy">Whether nested objects are copied rather than shared.</param>
        public void CopyContentFrom(T source, bool deepCopy)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            T from = deepCopy ? Clone(source) : source;
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => x.CanRead && x.CanWrite && x.IsDefined(typeof(DataMemberAttribute), true)))
            {
                property.SetValue(this, property.GetValue(from));
            }
        }

        private static T Clone(T source)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
