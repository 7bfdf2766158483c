namespace De.Lantavo.Server
{
	#region namespaces

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.ServiceModel.Description;

	#endregion namespaces

	/// <summary>
	/// Serializes the parameters of an operation with the operation's known types (its <c>ServiceKnownType</c>
	/// attributes), which Mono's WCF leaves out of the serializers of a synchronous operation. Where WCF gives every
	/// operation a serializer behavior of its own, none is added.
	/// </summary>
	public sealed class LantavoKnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
	{
		private readonly OperationDescription _operation;

		private LantavoKnownTypesSerializerBehavior(OperationDescription operation)
			: base(operation)
		{
			_operation = operation;
		}

		/// <summary>
		/// Adds the behavior to every operation of the endpoint that has known types and no serializer behavior.
		/// </summary>
		/// <param name="endpoint">The endpoint of a service host or of a client's channel factory.</param>
		public static void Apply(ServiceEndpoint endpoint)
		{
			foreach (var operation in endpoint.Contract.Operations.Where(x => x.KnownTypes.Count > 0 && x.Behaviors.Find<DataContractSerializerOperationBehavior>() == null))
			{
				operation.Behaviors.Add(new LantavoKnownTypesSerializerBehavior(operation));
			}
		}

		/// <inheritdoc />
		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			return base.CreateSerializer(type, name, ns, (knownTypes ?? new List<Type>()).Union(_operation.KnownTypes).ToList());
		}
	}
}
