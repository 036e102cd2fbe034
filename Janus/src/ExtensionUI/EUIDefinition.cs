using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// XML root of a UI definition file:
    /// <code>
    /// &lt;uidefinition&gt;
    ///   &lt;tile icon="TileIcon" status="TileStatus" showinhomepage="#true" /&gt;
    ///   &lt;layout id="main" title="#Title"&gt; &lt;controls&gt; ...controls... &lt;/controls&gt; &lt;/layout&gt;
    /// &lt;/uidefinition&gt;
    /// </code>
    /// One tile and any number of layouts. See EUIElement for what attribute values mean.
    /// </summary>
    [XmlRoot(ROOT_ELEMENT)]
    public class _EUIDefinition : _EUIElement
    {
        public const string ROOT_ELEMENT = "uidefinition";

        [XmlElement("tile")]
        public _EUITile tile;

        [XmlElement("layout")]
        public _EUILayout[] layouts;
    }

    /// <summary>
    /// The runtime UI tree built from a definition, with the id map, and the dispatch of the host's
    /// commands and property sets to the actions and attributes bound to them.
    /// </summary>
    public class EUIDefinition
    {
        private static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(EUIDefinition).FullName);
        private static readonly object _serializerLock = new object();
        private static XmlSerializer _serializer;

        private readonly IEUIExtension _owner;
        private readonly _EUIDefinition _xml;
        private readonly Dictionary<string, EUIElement> _itemsById = new Dictionary<string, EUIElement>();
        private Binder _binder;

        private EUIDefinition(IEUIExtension owner, _EUIDefinition xml)
        {
            this._owner = owner;
            this._xml = xml;
        }

        public EUITile Tile { get; private set; }

        /// <summary>
        /// The control with that id, or null.
        /// </summary>
        public EUIElement this[string id]
        {
            get
            {
                EUIElement item;
                return this._itemsById.TryGetValue(id, out item) ? item : null;
            }
        }

        /// <summary>
        /// Reads the definition and builds the runtime tree, unbound. Throws on XML that does not
        /// fit the schema.
        /// </summary>
        public static EUIDefinition BuildFromXML(IEUIExtension owner, string xml)
        {
            XmlSerializer serializer;
            lock (_serializerLock)
            {
                // Building the serializer is slow, so one is kept for every definition.
                if (_serializer == null)
                {
                    _serializer = new XmlSerializer(typeof(_EUIDefinition));
                }
                serializer = _serializer;
            }
            _EUIDefinition root;
            using (var reader = new StringReader(xml))
            {
                root = (_EUIDefinition)serializer.Deserialize(reader);
            }

            var ui = new EUIDefinition(owner, root);
            if (root.tile != null)
            {
                root.tile.initialise(owner, ui._itemsById);
                root.tile.uiObj.initialise(owner, ui._itemsById);
                ui.Tile = root.tile.uiObj;
            }
            if (root.layouts != null)
            {
                foreach (var layout in root.layouts)
                {
                    layout.initialise(owner, ui._itemsById);
                    layout.uiObj.initialise(owner, ui._itemsById);
                }
            }
            DBG.d(String.Format("UI built: {0} layouts, {1} ids", root.layouts == null ? 0 : root.layouts.Length, ui._itemsById.Count));
            return ui;
        }

        /// <summary>
        /// Makes the properties, classes and lists the tree is bound to and records the actions.
        /// Runs once.
        /// </summary>
        public void Bind()
        {
            if (this._binder != null)
            {
                DBG.w("UI already bound");
                return;
            }
            this._binder = new Binder(this._owner);
            if (this._xml.tile != null)
            {
                this._xml.tile.bind(this._binder);
            }
            if (this._xml.layouts != null)
            {
                foreach (var layout in this._xml.layouts)
                {
                    layout.bind(this._binder);
                }
            }
        }

        /// <summary>
        /// Runs every action bound to the command. Null when none is; Error when a handler reported
        /// or threw an error.
        /// </summary>
        public IOperationResult DispatchCommand(string command, string[] parameters)
        {
            List<IEUIAction> actions;
            if (this._binder == null || command == null || !this._binder.Actions.TryGetValue(command, out actions))
            {
                DBG.w("No action for command " + command);
                return null;
            }
            var e = new EUICommandEventArgs
            {
                Command = command,
                Parameters = parameters ?? new string[0],
                ErrorMessages = new List<string>()
            };
            foreach (var action in actions)
            {
                try
                {
                    action.DispatchCommand(this, e);
                }
                catch (Exception ex)
                {
                    Janus.Debug.Debug.LogException(ex);
                    e.ErrorMessages.Add(ex.Message);
                }
            }
            return result(e.ErrorMessages);
        }

        /// <summary>
        /// Sets the property and raises OnChanged of every attribute bound to it. Null when no
        /// attribute is bound to the key.
        /// </summary>
        public IOperationResult OnPropertySet<T>(string key, T value)
        {
            List<Action<object, List<string>>> setters;
            if (this._binder == null || key == null || !this._binder.Setters.TryGetValue(key, out setters))
            {
                DBG.w("No attribute bound to " + key);
                return null;
            }
            var errors = new List<string>();
            foreach (var setter in setters)
            {
                try
                {
                    setter(value, errors);
                }
                catch (Exception ex)
                {
                    DBG.e(String.Format("Setting {0}: {1}", key, ex.Message));
                    errors.Add(ex.Message);
                }
            }
            return result(errors);
        }

        /// <summary>
        /// Sets a member of a list object and raises the object's OnChanged. Null when no list holds
        /// the object or its class has no such member.
        /// </summary>
        public IOperationResult OnObjectPropertySet<T>(string objectId, string key, T value)
        {
            if (this._binder != null)
            {
                foreach (var list in this._binder.Lists)
                {
                    var obj = list.find(objectId);
                    if (obj != null)
                    {
                        var errors = new List<string>();
                        if (!list.setMember(obj, key, value, errors))
                        {
                            break;
                        }
                        return result(errors);
                    }
                }
            }
            DBG.w(String.Format("No object member {0}.{1}", objectId, key));
            return null;
        }

        private static IOperationResult result(List<string> errors)
        {
            if (errors.Count == 0)
            {
                return new OperationResult(OperationResultCode.Success);
            }
            return new OperationResult(OperationResultCode.Error, string.Join("; ", errors));
        }

        /// <summary>
        /// Converts a value the host sent to the type an attribute or member holds.
        /// </summary>
        internal static object convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private class Binder : _IEUIBinder
        {
            private readonly IEUIExtension _owner;
            private readonly Dictionary<string, PropertyValue> _props = new Dictionary<string, PropertyValue>();

            public Binder(IEUIExtension owner)
            {
                this._owner = owner;
                this.Classes = new Dictionary<string, ClassDefinition>();
                this.Actions = new Dictionary<string, List<IEUIAction>>();
                this.Setters = new Dictionary<string, List<Action<object, List<string>>>>();
                this.Lists = new List<EUIObjectList>();
            }

            public Dictionary<string, ClassDefinition> Classes { get; private set; }
            public Dictionary<string, List<IEUIAction>> Actions { get; private set; }
            public Dictionary<string, List<Action<object, List<string>>>> Setters { get; private set; }
            public List<EUIObjectList> Lists { get; private set; }

            public ClassDefinition CreateClassDefinition(string className)
            {
                var cls = this._owner.CreateClassDefinition(className);
                this.Classes[className] = cls;
                return cls;
            }

            public ObjectList CreateList(PropertyDefinition listDefinition)
            {
                return this._owner.CreateList(listDefinition);
            }

            public ObjectValue CreateObject(ClassDefinition classDefinition)
            {
                return this._owner.CreateObject(classDefinition);
            }

            public PropertyValue<T> CreateProperty<T>(PropertyDefinition propertyDefinition)
            {
                var prop = this._owner.CreateProperty<T>(propertyDefinition);
                this._props[propertyDefinition.Key] = prop;
                return prop;
            }

            /// <summary>
            /// Attributes bound to the same key share one property, which must hold their type.
            /// </summary>
            public void BindProperty<T>(EUIElement owner, EUIAttributeBase<T> attr, string attrName, string key)
            {
                PropertyValue held;
                PropertyValue<T> prop;
                if (this._props.TryGetValue(key, out held))
                {
                    prop = held as PropertyValue<T>;
                    if (prop == null)
                    {
                        DBG.e(String.Format("{0}: property {1} holds {2}, not {3}", attrName, key, held.Definition.ValueType.Name, typeof(T).Name));
                        return;
                    }
                }
                else
                {
                    var def = new PropertyDefinition(key, typeof(T));
                    object parameters = attr.getPropDefParams();
                    var mms = parameters as EUIElement.MinMaxStep;
                    if (mms != null)
                    {
                        def.MinMaxStep = new double[] { mms.Min, mms.Max, mms.Step };
                    }
                    def.AvailableValues = parameters as List<IPropertyAvailableValue>;
                    prop = this.CreateProperty<T>(def);
                }
                attr.setProperty(prop);

                List<Action<object, List<string>>> setters;
                if (!this.Setters.TryGetValue(key, out setters))
                {
                    setters = new List<Action<object, List<string>>>();
                    this.Setters[key] = setters;
                }
                setters.Add(delegate(object value, List<string> errors)
                {
                    T v = (T)convert(value, typeof(T));
                    prop.Value = v;
                    var handler = attr.OnChanged;
                    if (handler != null)
                    {
                        handler(owner, new EUIValueChangeEventArgs<T> { Value = v, ErrorMessages = errors });
                    }
                });
            }

            public void AddAction(string command, IEUIAction action)
            {
                List<IEUIAction> actions;
                if (!this.Actions.TryGetValue(command, out actions))
                {
                    actions = new List<IEUIAction>();
                    this.Actions[command] = actions;
                }
                actions.Add(action);
            }

            public void AddList(EUIObjectList list)
            {
                this.Lists.Add(list);
            }
        }
    }
}
