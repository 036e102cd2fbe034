using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// Passed to an object's OnChanged when the host sets one of its members.
    /// </summary>
    public class EUIObjectChangeEventArgs : EUIValueChangeEventArgs<object>
    {
        public string Key { get; internal set; }
    }

    /// <summary>
    /// Base of the objects shown in a list. Their public fields and properties become the members of
    /// the list's class.
    /// </summary>
    public abstract class EUIObject
    {
        public EventHandler<EUIObjectChangeEventArgs> OnChanged;

        internal ObjectValue _objectValue;

        /// <summary>
        /// The id the host gave the object; null until the object is in a bound list.
        /// </summary>
        public string Id { get { return this._objectValue == null ? null : this._objectValue.Id; } }
    }

    /// <summary>
    /// The objects a list control shows, bound as an object list property whose class is made from
    /// the member type.
    /// </summary>
    public class EUIObjectList
    {
        private static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(EUIObjectList).FullName);

        private readonly List<EUIObject> _objects = new List<EUIObject>();
        private Type _memberType;
        private List<MemberInfo> _members;
        private ClassDefinition _class;
        private ObjectList _list;
        private _IEUIBinder _binder;

        /// <summary>
        /// Must be called before the list is bound.
        /// </summary>
        public void SetMemberType(Type type)
        {
            if (!typeof(EUIObject).IsAssignableFrom(type))
            {
                throw new ArgumentException(type.FullName + " is not an EUIObject");
            }
            this._memberType = type;
            this._members = new List<MemberInfo>();
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.DeclaringType != typeof(EUIObject))
                {
                    this._members.Add(f);
                }
            }
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.DeclaringType != typeof(EUIObject) && p.CanRead && p.GetIndexParameters().Length == 0)
                {
                    this._members.Add(p);
                }
            }
        }

        public void Clear()
        {
            this._objects.Clear();
            if (this._list != null)
            {
                this._list.Clear();
            }
        }

        /// <summary>
        /// Objects not of the member type are skipped.
        /// </summary>
        public void AddObjects(List<EUIObject> objects)
        {
            foreach (var obj in objects)
            {
                if (this._memberType == null || !this._memberType.IsInstanceOfType(obj))
                {
                    DBG.e("Object is not of the list's member type: " + obj.GetType().Name);
                    continue;
                }
                this._objects.Add(obj);
                if (this._list != null)
                {
                    this.publish(obj);
                }
            }
        }

        /// <summary>
        /// Makes (or reuses, by the member type's name) the class, then the list property of that key,
        /// and puts in the objects added so far.
        /// </summary>
        internal void bind(EUIElement owner, _IEUIBinder binder, Dictionary<string, ClassDefinition> knownClasses, string attrName, string key)
        {
            if (string.IsNullOrEmpty(key) || this._memberType == null)
            {
                DBG.w(String.Format("{0} not bound: {1}", attrName, this._memberType == null ? "no member type" : "no property key"));
                return;
            }
            this._binder = binder;
            string className = this._memberType.Name;
            if (knownClasses == null || !knownClasses.TryGetValue(className, out this._class))
            {
                this._class = binder.CreateClassDefinition(className);
                foreach (var m in this._members)
                {
                    this._class.AddProperty(new PropertyDefinition(m.Name, memberType(m)));
                }
            }
            var def = new PropertyDefinition(key, typeof(ObjectList)) { ObjectClass = this._class };
            this._list = binder.CreateList(def);
            binder.CreateProperty<ObjectList>(def).Value = this._list;
            binder.AddList(this);
            foreach (var obj in this._objects)
            {
                this.publish(obj);
            }
        }

        internal EUIObject find(string objectId)
        {
            return this._objects.Find(o => o.Id != null && o.Id == objectId);
        }

        /// <summary>
        /// False when the object has no member of that name.
        /// </summary>
        internal bool setMember(EUIObject obj, string key, object value, List<string> errors)
        {
            var m = this._members.Find(x => x.Name == key);
            if (m == null)
            {
                return false;
            }
            try
            {
                object v = EUIDefinition.convert(value, memberType(m));
                if (m is FieldInfo)
                {
                    ((FieldInfo)m).SetValue(obj, v);
                }
                else
                {
                    ((PropertyInfo)m).SetValue(obj, v);
                }
                obj._objectValue.SetValue(key, v);
                var handler = obj.OnChanged;
                if (handler != null)
                {
                    handler(obj, new EUIObjectChangeEventArgs { Key = key, Value = v, ErrorMessages = errors });
                }
            }
            catch (Exception ex)
            {
                DBG.e(String.Format("Setting {0}.{1}: {2}", obj.Id, key, ex.Message));
                errors.Add(ex.Message);
            }
            return true;
        }

        private void publish(EUIObject obj)
        {
            obj._objectValue = this._binder.CreateObject(this._class);
            foreach (var m in this._members)
            {
                object v = m is FieldInfo ? ((FieldInfo)m).GetValue(obj) : ((PropertyInfo)m).GetValue(obj);
                obj._objectValue.SetValue(m.Name, v);
            }
            this._list.Add(obj._objectValue);
        }

        private static Type memberType(MemberInfo m)
        {
            return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
        }
    }

    /// <summary>
    /// A button that opens a list of objects; choosing one sends Action's command with the choice.
    /// </summary>
    public class EUIListButton : EUIEnabledControl, IEUIClassHolder
    {
        protected EUIObjectList _source = new EUIObjectList();
        public EUIObjectList Source { get { return this._source; } }
        protected EUIAction<EUIListButton> _action = new EUIAction<EUIListButton>();
        public EUIAction<EUIListButton> Action { get { return this._action; } }

        Dictionary<string, ClassDefinition> IEUIClassHolder.knownClasses { get; set; }

        internal void bindSource(_IEUIBinder binder, string attrName, string key)
        {
            this._source.bind(this, binder, ((IEUIClassHolder)this).knownClasses, attrName, key);
        }
    }
}
