using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            // Must come before CreateChannel, because the contract's behaviors are read when the
            // channel is built.
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    // Mono's formatter leaves out the ServiceKnownType of synchronous operations (object[] inside an object):
    // this behavior hands them to the serializer, as .NET does.
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        private KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (var operation in contract.Operations)
            {
                // Taking out the stock behavior first means the operation's serializer comes from
                // this subclass alone.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // Union merges the types passed in with the operation's declared ones and drops
            // duplicates.
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operation.KnownTypes).ToList());
        }
    }
}
