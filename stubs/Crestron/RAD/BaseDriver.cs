// Stand-in for the control system's SDK host (Crestron.RAD): the base of a driver protocol and the
// attributes that mark a driver's programmable operations.
using System;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.Common.BasicDriver
{
    /// <summary>
    /// Received data after the transport has framed and checked it.
    /// </summary>
    public class ValidatedRxData
    {
    }

    /// <summary>
    /// One user attribute set by the host. Only the field matching the attribute's kind is filled.
    /// </summary>
    public class UserAttributesEventArgs : EventArgs
    {
        public string attributeId { get; set; }
        public string stringAttributeValue { get; set; }
        public bool boolAttributeValue { get; set; }
        public ushort intAttributeValue { get; set; }
    }

    /// <summary>
    /// A driver's protocol: bound to the transport and id the host gives it.
    /// </summary>
    public abstract class ABaseDriverProtocol
    {
        protected readonly ISerialTransport Transport;
        protected readonly byte Id;

        protected ABaseDriverProtocol(ISerialTransport transport, byte id)
        {
            Transport = transport;
            Id = id;
        }

        protected abstract void ConnectionChangedEvent(bool connection);

        protected abstract void ChooseDeconstructMethod(ValidatedRxData validatedData);

        public virtual void SetUserAttribute(string attributeId, string attributeValue)
        {
        }

        public virtual void SetUserAttribute(string attributeId, bool attributeValue)
        {
        }

        public virtual void SetUserAttribute(string attributeId, ushort attributeValue)
        {
        }
    }
}

namespace Crestron.RAD.Common.Attributes.Programming
{
    public enum OperationType
    {
        Operation
    }

    /// <summary>
    /// Marks a method the control program may call, under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ProgrammableOperationAttribute : Attribute
    {
        public ProgrammableOperationAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Names the driver method that lists a parameter's allowed values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DynamicAvailableValuesAttribute : Attribute
    {
        public DynamicAvailableValuesAttribute(string name, string methodName, OperationType type)
        {
            Name = name;
            MethodName = methodName;
            Type = type;
        }

        public string Name { get; private set; }
        public string MethodName { get; private set; }
        public OperationType Type { get; private set; }
    }
}
