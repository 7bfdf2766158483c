namespace De.Lantavo.Common.Model
{
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// The members of a job part or a file detail that no column of the job database can hold (settings objects, page
    /// details), kept in one text column as the data contract XML of their values.
    /// </summary>
    public static class LantavoStoredMembers
    {
        /// <summary>The members and the serializer of each list of names (every class passes its own static list).</summary>
        private static readonly ConcurrentDictionary<string[], (PropertyInfo[] Properties, DataContractSerializer Serializer)> Members =
            new ConcurrentDictionary<string[], (PropertyInfo[], DataContractSerializer)>();

        /// <summary>
        /// Writes the values of members of an object.
        /// </summary>
        /// <param name="owner">The object.</param>
        /// <param name="names">The names of the members.</param>
        /// <returns>The data contract XML of the values.</returns>
        public static string Write(object owner, params string[] names)
        {
            var (properties, serializer) = MembersOf(owner, names);
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
            {
                serializer.WriteObject(writer, properties.Select(x => x.GetValue(owner)).ToArray());
            }

            return text.ToString();
        }

        /// <summary>
        /// Sets members of an object to the values <see cref="Write"/> wrote.
        /// </summary>
        /// <param name="owner">The object.</param>
        /// <param name="text">The data contract XML of the values; null leaves the members as they are.</param>
        /// <param name="names">The names of the members, as they were written.</param>
        public static void Read(object owner, string text, params string[] names)
        {
            if (text == null)
            {
                return;
            }

            var (properties, serializer) = MembersOf(owner, names);
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                var values = (object[])serializer.ReadObject(reader);
                for (int i = 0; i < properties.Length; i++)
                {
                    properties[i].SetValue(owner, values[i]);
                }
            }
        }

        private static (PropertyInfo[] Properties, DataContractSerializer Serializer) MembersOf(object owner, string[] names)
        {
            return Members.GetOrAdd(names, x =>
            {
                var properties = x.Select(owner.GetType().GetProperty).ToArray();
                return (properties, new DataContractSerializer(typeof(object[]), properties.Select(y => y.PropertyType)));
            });
        }
    }
}
