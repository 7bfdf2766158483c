namespace De.Lantavo.Common.Model
{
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
        /// <summary>
        /// Writes the values of members of an object.
        /// </summary>
        /// <param name="owner">The object.</param>
        /// <param name="names">The names of the members.</param>
        /// <returns>The data contract XML of the values.</returns>
        public static string Write(object owner, params string[] names)
        {
            var properties = Properties(owner, names);
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text))
            {
                Serializer(properties).WriteObject(writer, properties.Select(x => x.GetValue(owner)).ToArray());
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

            var properties = Properties(owner, names);
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                var values = (object[])Serializer(properties).ReadObject(reader);
                for (int i = 0; i < properties.Length; i++)
                {
                    properties[i].SetValue(owner, values[i]);
                }
            }
        }

        private static PropertyInfo[] Properties(object owner, string[] names)
        {
            return names.Select(owner.GetType().GetProperty).ToArray();
        }

        private static DataContractSerializer Serializer(PropertyInfo[] properties)
        {
            return new DataContractSerializer(typeof(object[]), properties.Select(x => x.PropertyType));
        }
    }
}
