/*
 * Extension device base that builds its UI from an XML definition and routes driver callbacks into
 * that tree. BindToUI drops previously created properties, rebuilds the tree, binds it and
 * commits. Afterwards, DoCommand and the two SetDriverPropertyValue overrides forward to the tree
 * and commit only when it returns a result. CreateProperty records every property it makes so the
 * next BindToUI can delete them, and CreateClassDefinition caches definitions by name for
 * GetClassDefinition.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System.Collections.Generic;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// Simple wrapper around <see cref="AExtensionDevice"/>
    /// </summary>
    public abstract class EUIExtensionDevice
        : AExtensionDevice, IEUIExtension
    {
        private static Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(EUIExtensionDevice).FullName);


        /// <summary>
        /// Null until BindToUI runs; the command and property callbacks use it without a null
        /// check.
        /// </summary>
        private EUIDefinition _ui;

        /// <summary>
        /// The runtime ui tree. You can use this if you want to change any behavior in ways not possible with the xml definitions
        /// If you change something, you'll need to call Commit to push the change to EISC
        /// Can be null
        /// </summary>
        protected EUIDefinition UI { get { return this._ui; } }

        private Dictionary<string, ClassDefinition> _classes = new Dictionary<string, ClassDefinition>();
        /// <summary>
        /// Every property created through CreateProperty, deleted and cleared at the start of each
        /// BindToUI.
        /// </summary>
        private List<PropertyValue> _props = new List<PropertyValue>();

        public EUIExtensionDevice()
        {
        }

        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public ClassDefinition GetClassDefinition(string className)
        {
            ClassDefinition cls;
            if (!_classes.TryGetValue(className, out cls))
            {
                cls = null;
            }
            return cls;
        }

        /// <summary>
        /// A duplicate name is logged as an error but still creates a new definition that replaces
        /// the cached one.
        /// </summary>
        public ClassDefinition CreateClassDefinition(string className)
        {
            if (this._classes.ContainsKey(className)) 
            {
                DBG.e("Creating already existing class " + className);
            }
            ClassDefinition cls = base.CreateClassDefinition(className);
            this._classes[className] = cls;
            return cls;
        }

        public ObjectList CreateList(PropertyDefinition listDefinition)
        {
            return base.CreateList(listDefinition);
        }

        public ObjectValue CreateObject(ClassDefinition classDefinition)
        {
            return base.CreateObject(classDefinition);
        }

        public PropertyValue<T> CreateProperty<T>(PropertyDefinition propertyDefinition)
        {
            PropertyValue<T> prop = base.CreateProperty<T>(propertyDefinition);
            this._props.Add(prop);
            return prop;
        }

        /// <summary>
        /// Order matters: OnUICreated sees the built tree before Bind, OnUIBound sees it after, and
        /// Commit runs last to push the result.
        /// </summary>
        protected void BindToUI()
        {
            // remove the bound properties so they can be added again without causing EISC to freak out about duplicate property "keys"
            foreach(var prop in this._props)
            {
                base.DeleteProperty(prop);
            }
            this._props.Clear();

            this._ui = EUIDefinition.BuildFromXML(this, GetUiDefinition(DriverPath + "/uidefinitions"));
            this.OnUICreated(_ui);
            this._ui.Bind();
            this.OnUIBound(_ui);
            this.Commit();
        }

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // A null result is reported as Success without a Commit; any non-null result, success
            // or not, is committed and returned unchanged.
            var result = this._ui.DispatchCommand(command, parameters);
            if (result == null)
            {
                result = new OperationResult(OperationResultCode.Success);
            }
            else
            {
                this.Commit();
            }
            return result;
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            // Same null-versus-commit handling as DoCommand, for a top-level property key.
            var result = this._ui.OnPropertySet<T>(propertyKey, value);
            if (result == null)
            {
                result = new OperationResult(OperationResultCode.Success);
            }
            else
            {
                this.Commit();
            }
            return result;
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            // Same handling again, for a property on the object with the given id.
            var result = this._ui.OnObjectPropertySet<T>(objectId, propertyKey, value);
            if (result == null)
            {
                result = new OperationResult(OperationResultCode.Success);
            }
            else
            {
                this.Commit();
            }
            return result;
        }

        protected virtual void OnUICreated(EUIDefinition ui)
        {
            // noop
        }
        protected virtual void OnUIBound(EUIDefinition ui)
        {
            // noop
        }
    }
}
