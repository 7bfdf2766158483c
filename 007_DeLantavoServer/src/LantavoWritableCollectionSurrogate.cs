namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.CodeDom;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Reflection;
	using System.Runtime.Serialization;

	#endregion namespaces

	/// <summary>
	/// Hands the service a collection it can change where a client sent one for a member or parameter of an interface type
	/// (such as <c>ICollection&lt;T&gt;</c>): the data contract serializer reads those as arrays, which are read-only, and the
	/// server changes some of them in place (a user's roles, a role's features). Every other object is left as it is read.
	/// </summary>
	internal sealed class LantavoWritableCollectionSurrogate : IDataContractSurrogate
	{
		public object GetDeserializedObject(object obj, Type targetType)
		{
			return obj is Array array && targetType.IsInterface ? Activator.CreateInstance(typeof(List<>).MakeGenericType(array.GetType().GetElementType()), array) : obj;
		}

		public Type GetDataContractType(Type type) => type;

		public object GetObjectToSerialize(object obj, Type targetType) => obj;

		public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType) => null;

		public object GetCustomDataToExport(Type clrType, Type dataContractType) => null;

		public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
		{
		}

		public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData) => null;

		public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit) => typeDeclaration;
	}
}
