using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Mono's WCF does not hand an operation's [ServiceKnownType] types to the serializer of a synchronous
    // operation; this behaviour does. On .NET Framework every operation already has its own, so it is not added there.
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// The knownTypes passed in are ignored; operation.KnownTypes holds the operation's
        /// [ServiceKnownType] types.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.KnownTypes);
        }

        /// <summary>
        /// Call before the channel or host opens; the contract description is read then.
        /// </summary>
        public static void ApplyTo(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                if (operation.Behaviors.Find<DataContractSerializerOperationBehavior>() == null)
                {
                    operation.Behaviors.Add(new KnownTypesBehavior(operation));
                }
            }
        }
    }
}
