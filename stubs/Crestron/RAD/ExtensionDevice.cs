// Stand-in for the control system's SDK host (Crestron.RAD) for extension devices: it keeps the
// properties, classes, lists and objects a driver makes, hands what changed to the host on Commit, and
// gives the host entry points to run a command or set a property on the driver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public enum OperationResultCode
    {
        Success,
        Error
    }

    public interface IOperationResult
    {
        OperationResultCode Code { get; }
        string Message { get; }
    }

    public class OperationResult : IOperationResult
    {
        public OperationResult(OperationResultCode code)
            : this(code, null)
        {
        }

        public OperationResult(OperationResultCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public OperationResultCode Code { get; private set; }
        public string Message { get; private set; }

        public override string ToString()
        {
            return Message == null ? Code.ToString() : Code + ": " + Message;
        }
    }

    /// <summary>
    /// One allowed value of a property.
    /// </summary>
    public interface IPropertyAvailableValue
    {
    }

    /// <summary>
    /// Key and value type of a property, or of a member of a class. A list property names the class of
    /// its objects.
    /// </summary>
    public class PropertyDefinition
    {
        public PropertyDefinition(string key, Type valueType)
        {
            Key = key;
            ValueType = valueType;
        }

        public string Key { get; private set; }
        public Type ValueType { get; private set; }
        public ClassDefinition ObjectClass { get; set; }
        public double[] MinMaxStep { get; set; }
        public List<IPropertyAvailableValue> AvailableValues { get; set; }
    }

    public class ClassDefinition
    {
        private readonly List<PropertyDefinition> _properties = new List<PropertyDefinition>();

        public ClassDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IList<PropertyDefinition> Properties
        {
            get { return _properties.AsReadOnly(); }
        }

        public void AddProperty(PropertyDefinition property)
        {
            _properties.Add(property);
        }

        public override string ToString()
        {
            return "class " + Name + " { " + string.Join(", ", _properties.Select(p => p.Key + ": " + p.ValueType.Name)) + " }";
        }
    }

    public abstract class PropertyValue
    {
        internal bool Changed;

        protected PropertyValue(PropertyDefinition definition)
        {
            Definition = definition;
        }

        public PropertyDefinition Definition { get; private set; }
        public string Key { get { return Definition.Key; } }
        public bool IsValueAvailable { get; protected set; }
        public abstract object ValueObject { get; }

        public override string ToString()
        {
            return Key + " = " + (IsValueAvailable ? ObjectValue.Describe(ValueObject) : "(no value)");
        }
    }

    /// <summary>
    /// A property's value; it has none until first set.
    /// </summary>
    public class PropertyValue<T> : PropertyValue
    {
        private T _value;

        public PropertyValue(PropertyDefinition definition)
            : base(definition)
        {
        }

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                IsValueAvailable = true;
                Changed = true;
            }
        }

        public override object ValueObject
        {
            get { return _value; }
        }
    }

    /// <summary>
    /// An object of a driver-made class, named by the id the host gave it.
    /// </summary>
    public class ObjectValue
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        internal bool Changed;

        public ObjectValue(string id, ClassDefinition objectClass)
        {
            Id = id;
            Class = objectClass;
        }

        public string Id { get; private set; }
        public ClassDefinition Class { get; private set; }

        public void SetValue(string key, object value)
        {
            _values[key] = value;
            Changed = true;
        }

        public object GetValue(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        public override string ToString()
        {
            return Id + " { " + string.Join(", ", _values.Select(kv => kv.Key + " = " + Describe(kv.Value))) + " }";
        }

        internal static string Describe(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string)
            {
                return "\"" + value + "\"";
            }
            return value.ToString();
        }
    }

    /// <summary>
    /// The objects of a list property, in order.
    /// </summary>
    public class ObjectList
    {
        private readonly List<ObjectValue> _objects = new List<ObjectValue>();
        private bool _changed;

        public ObjectList(PropertyDefinition definition)
        {
            Definition = definition;
        }

        public PropertyDefinition Definition { get; private set; }

        public IList<ObjectValue> Objects
        {
            get { return _objects.AsReadOnly(); }
        }

        public void Add(ObjectValue value)
        {
            _objects.Add(value);
            _changed = true;
        }

        public void Clear()
        {
            _objects.Clear();
            _changed = true;
        }

        internal bool IsChanged
        {
            get { return _changed || _objects.Any(o => o.Changed); }
        }

        internal void ClearChanged()
        {
            _changed = false;
            foreach (var o in _objects)
            {
                o.Changed = false;
            }
        }

        public override string ToString()
        {
            return "[" + string.Join(", ", _objects.Select(o => o.ToString())) + "]";
        }
    }
}

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    /// <summary>
    /// What a driver's Commit hands to the host: classes made, properties made or changed (a list
    /// property with its objects), properties deleted, and whether the driver is connected.
    /// </summary>
    public class ExtensionCommitEventArgs : EventArgs
    {
        public IList<ClassDefinition> NewClasses { get; internal set; }
        public IList<PropertyValue> ChangedProperties { get; internal set; }
        public IList<string> DeletedKeys { get; internal set; }
        public bool Connected { get; internal set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("connected = ").Append(Connected);
            foreach (var c in NewClasses)
            {
                sb.AppendLine().Append(c);
            }
            foreach (var p in ChangedProperties)
            {
                sb.AppendLine().Append(p);
            }
            foreach (var k in DeletedKeys)
            {
                sb.AppendLine().Append(k).Append(" deleted");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// An extension driver as the host holds it. The host runs commands and sets properties through
    /// ExecuteCommand / SetPropertyValue / SetObjectPropertyValue and sees the driver's changes through
    /// Committed.
    /// </summary>
    public abstract class AExtensionDevice : IDisposable
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, PropertyValue> _properties = new Dictionary<string, PropertyValue>();
        private readonly List<ClassDefinition> _classes = new List<ClassDefinition>();
        private readonly List<ObjectList> _lists = new List<ObjectList>();
        private readonly Dictionary<string, ObjectValue> _objects = new Dictionary<string, ObjectValue>();
        private readonly List<ClassDefinition> _newClasses = new List<ClassDefinition>();
        private readonly List<PropertyValue> _newProperties = new List<PropertyValue>();
        private readonly List<string> _deletedKeys = new List<string>();
        private int _nextObjectId = 1;

        protected AExtensionDevice()
        {
            DriverPath = Path.GetDirectoryName(GetType().Assembly.Location);
        }

        /// <summary>
        /// Raised by Commit when anything changed since the last one.
        /// </summary>
        public event EventHandler<ExtensionCommitEventArgs> Committed;

        /// <summary>
        /// The folder the driver's assembly was loaded from; a host may point it elsewhere.
        /// </summary>
        public string DriverPath { get; set; }

        public bool Connected { get; protected set; }

        public int Port { get; set; }

        #region host entry points
        public IOperationResult ExecuteCommand(string command, params string[] parameters)
        {
            return DoCommand(command, parameters ?? new string[0]);
        }

        public IOperationResult SetPropertyValue<T>(string propertyKey, T value)
        {
            return SetDriverPropertyValue<T>(propertyKey, value);
        }

        public IOperationResult SetObjectPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return SetDriverPropertyValue<T>(objectId, propertyKey, value);
        }

        /// <summary>
        /// The property of that key, or null.
        /// </summary>
        public PropertyValue GetProperty(string key)
        {
            lock (_sync)
            {
                PropertyValue prop;
                return _properties.TryGetValue(key, out prop) ? prop : null;
            }
        }
        #endregion

        #region driver API
        protected ClassDefinition CreateClassDefinition(string className)
        {
            lock (_sync)
            {
                var cls = new ClassDefinition(className);
                _classes.Add(cls);
                _newClasses.Add(cls);
                return cls;
            }
        }

        protected ObjectList CreateList(PropertyDefinition listDefinition)
        {
            lock (_sync)
            {
                var list = new ObjectList(listDefinition);
                _lists.Add(list);
                return list;
            }
        }

        protected ObjectValue CreateObject(ClassDefinition classDefinition)
        {
            lock (_sync)
            {
                var obj = new ObjectValue("obj" + _nextObjectId++, classDefinition);
                _objects[obj.Id] = obj;
                return obj;
            }
        }

        /// <summary>
        /// Keys are unique: making a second property of a key still held throws.
        /// </summary>
        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition propertyDefinition)
        {
            lock (_sync)
            {
                if (_properties.ContainsKey(propertyDefinition.Key))
                {
                    throw new InvalidOperationException("Duplicate property key " + propertyDefinition.Key);
                }
                var prop = new PropertyValue<T>(propertyDefinition);
                _properties[prop.Key] = prop;
                _newProperties.Add(prop);
                _deletedKeys.Remove(prop.Key);
                return prop;
            }
        }

        protected void DeleteProperty(PropertyValue property)
        {
            lock (_sync)
            {
                PropertyValue held;
                if (_properties.TryGetValue(property.Key, out held) && held == property)
                {
                    _properties.Remove(property.Key);
                    _newProperties.Remove(property);
                    _deletedKeys.Add(property.Key);
                }
            }
        }

        /// <summary>
        /// Hands the host everything made or changed since the last Commit.
        /// </summary>
        protected void Commit()
        {
            ExtensionCommitEventArgs args;
            lock (_sync)
            {
                var changed = new List<PropertyValue>();
                foreach (var prop in _properties.Values)
                {
                    var list = prop.ValueObject as ObjectList;
                    if (prop.Changed || _newProperties.Contains(prop) || (list != null && list.IsChanged))
                    {
                        changed.Add(prop);
                    }
                    prop.Changed = false;
                    if (list != null)
                    {
                        list.ClearChanged();
                    }
                }
                if (changed.Count == 0 && _newClasses.Count == 0 && _deletedKeys.Count == 0)
                {
                    return;
                }
                args = new ExtensionCommitEventArgs
                {
                    NewClasses = _newClasses.ToList(),
                    ChangedProperties = changed,
                    DeletedKeys = _deletedKeys.ToList(),
                    Connected = Connected
                };
                _newClasses.Clear();
                _newProperties.Clear();
                _deletedKeys.Clear();
            }
            var handler = Committed;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The text of the first .xml file (by name) in the folder.
        /// </summary>
        protected string GetUiDefinition(string folder)
        {
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml") : new string[0];
            if (files.Length == 0)
            {
                throw new FileNotFoundException("No UI definition (.xml) in " + folder);
            }
            Array.Sort(files, StringComparer.Ordinal);
            return File.ReadAllText(files[0]);
        }

        protected abstract IOperationResult DoCommand(string command, string[] parameters);

        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);

        protected abstract IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value);
        #endregion

        public virtual void Dispose()
        {
        }
    }
}
