namespace Lantavo.Stubs.EntityFramework6.Npgsql
{
    using System;
    using System.Data.Entity.Core;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Xml;

    /// <summary>
    /// The store types of PostgreSQL that the model needs, and how EDM types map onto them.
    /// </summary>
    public sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Creates the manifest from the embedded type list.
        /// </summary>
        public NpgsqlProviderManifest()
            : base(Open())
        {
        }

        private static XmlReader Open()
        {
            return XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("NpgsqlProviderManifest.xml"));
        }

        /// <inheritdoc />
        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws in this stub, while EntityFramework6.Npgsql returns
            // its embedded store schema definition and mapping for the schema information types.
            throw new ProviderIncompatibleException("The provider has no " + informationType + ".");
        }

        /// <inheritdoc />
        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name.ToLowerInvariant();
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (name)
            {
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "varchar":
                    return storeType.Facets.TryGetValue("MaxLength", false, out var maxLength) && maxLength.Value is int length
                        ? TypeUsage.CreateStringTypeUsage(edm, true, false, length)
                        : TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case "numeric":
                    if (storeType.Facets.TryGetValue("Precision", false, out var precision) && precision.Value is byte p
                        && storeType.Facets.TryGetValue("Scale", false, out var scale) && scale.Value is byte s)
                    {
                        return TypeUsage.CreateDecimalTypeUsage(edm, p, s);
                    }

                    return TypeUsage.CreateDecimalTypeUsage(edm);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        /// <inheritdoc />
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var types = StoreTypeNameToStorePrimitiveType;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return TypeUsage.CreateDefaultTypeUsage(types["bool"]);
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return TypeUsage.CreateDefaultTypeUsage(types["int2"]);
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(types["int4"]);
                case PrimitiveTypeKind.Int64: return TypeUsage.CreateDefaultTypeUsage(types["int8"]);
                case PrimitiveTypeKind.Single: return TypeUsage.CreateDefaultTypeUsage(types["float4"]);
                case PrimitiveTypeKind.Double: return TypeUsage.CreateDefaultTypeUsage(types["float8"]);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDefaultTypeUsage(types["timestamp"]);
                case PrimitiveTypeKind.DateTimeOffset: return TypeUsage.CreateDefaultTypeUsage(types["timestamptz"]);
                case PrimitiveTypeKind.Time: return TypeUsage.CreateDefaultTypeUsage(types["interval"]);
                case PrimitiveTypeKind.Guid: return TypeUsage.CreateDefaultTypeUsage(types["uuid"]);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(types["bytea"], false);
                case PrimitiveTypeKind.Decimal:
                    if (edmType.Facets.TryGetValue("Precision", false, out var precision) && precision.Value is byte p
                        && edmType.Facets.TryGetValue("Scale", false, out var scale) && scale.Value is byte s)
                    {
                        return TypeUsage.CreateDecimalTypeUsage(types["numeric"], p, s);
                    }

                    return TypeUsage.CreateDecimalTypeUsage(types["numeric"], 18, 2);
                case PrimitiveTypeKind.String:
                    // The FixedLength facet is not looked at here, so every string becomes varchar
                    // or text, whereas EntityFramework6.Npgsql maps fixed-length strings to
                    // bpchar.
                    if (edmType.Facets.TryGetValue("MaxLength", false, out var maxLength) && maxLength.Value is int length
                        && length <= 10485760)
                    {
                        return TypeUsage.CreateStringTypeUsage(types["varchar"], true, false, length);
                    }

                    return TypeUsage.CreateStringTypeUsage(types["text"], true, false);
                default:
                    throw new NotSupportedException("PostgreSQL has no store type for " + kind + ".");
            }
        }

        /// <summary>
        /// The SQL name of a store type with its facets, as a column declaration needs it.
        /// </summary>
        /// <param name="storeType">The store type usage.</param>
        /// <returns>The type's SQL.</returns>
        internal static string ToSql(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name.ToLowerInvariant();
            if (name == "varchar" && storeType.Facets.TryGetValue("MaxLength", false, out var maxLength) && maxLength.Value is int length)
            {
                return "varchar(" + length + ")";
            }

            if (name == "numeric" && storeType.Facets.TryGetValue("Precision", false, out var precision) && precision.Value is byte p
                && storeType.Facets.TryGetValue("Scale", false, out var scale) && scale.Value is byte s)
            {
                return "numeric(" + p + "," + s + ")";
            }

            return name;
        }
    }
}
