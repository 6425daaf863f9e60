// Fix for Mono's System.ServiceModel, which leaves a contract's [ServiceKnownType] out of the
// serializers of synchronous operations: each operation's serializer gets the operation's own
// known types. Applied on both sides, by ServiceWrapper and by the stand-in server.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class TiposConocidosBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operacion;

        public TiposConocidosBehavior(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operacion.KnownTypes);
        }

        public static void Aplicar(ContractDescription contrato)
        {
            foreach (OperationDescription operacion in contrato.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new TiposConocidosBehavior(operacion));
            }
        }
    }
}
