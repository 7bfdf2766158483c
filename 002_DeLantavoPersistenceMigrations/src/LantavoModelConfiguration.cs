namespace De.Lantavo.Persistence
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    /// <summary>
    /// What the contexts share in building their models: members whose type is neither a column type nor an
    /// entity of the model (settings objects, lists of page details) are left out; the job parts and file details
    /// keep them in their <c>StoredMembers</c> column.
    /// </summary>
    internal static class LantavoModelConfiguration
    {
        /// <summary>
        /// Leaves out of the model every member of the entity types that no column or relationship can hold.
        /// </summary>
        /// <param name="modelBuilder">The model builder.</param>
        /// <param name="entityTypes">The entity types of the model.</param>
        internal static void IgnoreUnmappedMembers(DbModelBuilder modelBuilder, params Type[] entityTypes)
        {
            var entities = new HashSet<Type>(entityTypes);
            modelBuilder.Types().Where(type => entities.Contains(type)).Configure(configuration =>
            {
                foreach (var property in configuration.ClrType.GetProperties())
                {
                    if (!IsMappable(property.PropertyType, entities))
                    {
                        configuration.Ignore(property.Name);
                    }
                }
            });
        }

        private static bool IsMappable(Type type, HashSet<Type> entities)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (plain.IsPrimitive || plain.IsEnum || plain == typeof(string) || plain == typeof(decimal) || plain == typeof(DateTime)
                || plain == typeof(DateTimeOffset) || plain == typeof(TimeSpan) || plain == typeof(Guid) || plain == typeof(byte[])
                || entities.Contains(plain))
            {
                return true;
            }

            var collection = plain.GetInterfaces().Concat(plain.IsInterface ? new[] { plain } : Type.EmptyTypes)
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
            return collection != null && entities.Contains(collection.GetGenericArguments()[0]);
        }
    }
}
