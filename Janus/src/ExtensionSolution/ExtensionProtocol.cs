/*
 * Supplies the driver protocol object for the extension, but with empty connection and receive
 * handlers, so no device traffic is parsed here. Its only working path is the set of
 * SetUserAttribute overloads. Each one packs the attribute id and the value into a
 * UserAttributesEventArgs, fills only the field matching the value's type, and raises
 * UserAttributeChanged for any subscribers.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using System;
using Janus.Crestron.JBL.MA_Series;

namespace ExtensionSolution{
	public class ExtensionProtocol : ABaseDriverProtocol{
		public event EventHandler<UserAttributesEventArgs> UserAttributeChanged;
		#region initialize functions
		public ExtensionProtocol(ISerialTransport transport, byte id) : base(transport, id) { 
		}
		/// <summary>
		/// Left empty, so connection changes have no effect at the protocol level.
		/// </summary>
		protected override void ConnectionChangedEvent (bool connection){
		}

		/// <summary>
		/// Left empty, so validated incoming data is dropped.
		/// </summary>
		protected override void ChooseDeconstructMethod(ValidatedRxData validatedData){
		}
		#endregion

        #region User Attributes Functions (Not using in this case)
        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            var eventArgs = new UserAttributesEventArgs();
            eventArgs.attributeId = attributeId;
            eventArgs.stringAttributeValue = attributeValue;
            // Copies the handler to a local first, so a subscriber removed after the null check
            // cannot cause a null call.
            var handler = UserAttributeChanged;
            if (handler != null)
                handler(this, eventArgs);
        }

        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            var eventArgs = new UserAttributesEventArgs();
            eventArgs.attributeId = attributeId;
            eventArgs.boolAttributeValue = attributeValue;
            var handler = UserAttributeChanged;
            if (handler != null)
                handler(this, eventArgs);
        }

        public override void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            var eventArgs = new UserAttributesEventArgs();
            eventArgs.attributeId = attributeId;
            // The ushort value is stored in the int field; the string and bool fields keep their
            // defaults.
            eventArgs.intAttributeValue = attributeValue;
            var handler = UserAttributeChanged;
            if (handler != null)
                handler(this, eventArgs);
        }
        #endregion
    }
}
