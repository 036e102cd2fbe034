using System;
using System.Collections.Generic;
using System.Globalization;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// What the UI tree needs from the extension device it belongs to; EUIExtensionDevice provides it.
    /// </summary>
    public interface IEUIExtension
    {
        ClassDefinition GetClassDefinition(string className);
        ClassDefinition CreateClassDefinition(string className);
        ObjectList CreateList(PropertyDefinition listDefinition);
        ObjectValue CreateObject(ClassDefinition classDefinition);
        PropertyValue<T> CreateProperty<T>(PropertyDefinition propertyDefinition);
    }

    /// <summary>
    /// Used while binding: makes the extension's classes, lists, objects and properties and records
    /// which attribute and action answer which property key and command.
    /// </summary>
    internal interface _IEUIBinder
    {
        /// <summary>
        /// Classes made so far, by name.
        /// </summary>
        Dictionary<string, ClassDefinition> Classes { get; }
        ClassDefinition CreateClassDefinition(string className);
        ObjectList CreateList(PropertyDefinition listDefinition);
        ObjectValue CreateObject(ClassDefinition classDefinition);
        PropertyValue<T> CreateProperty<T>(PropertyDefinition propertyDefinition);
        /// <summary>
        /// Binds the attribute to the property of that key, making the property on first use.
        /// </summary>
        void BindProperty<T>(EUIElement owner, EUIAttributeBase<T> attr, string attrName, string key);
        void AddAction(string command, IEUIAction action);
        void AddList(EUIObjectList list);
    }

    /// <summary>
    /// An element that defines classes (a list's member class) and is handed the binder's table.
    /// </summary>
    internal interface IEUIClassHolder
    {
        Dictionary<string, ClassDefinition> knownClasses { get; set; }
    }

    /// <summary>
    /// Base of the runtime UI tree.
    /// Attribute values in the definition: null leaves the attribute at its default; "#text" is the
    /// fixed value text; any other text is the key of a driver property the attribute is bound to.
    /// </summary>
    public class EUIElement
    {
        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(EUIElement).FullName);

        public const string LITERAL_PREFIX = "#";

        public class MinMaxStep
        {
            public MinMaxStep(double min, double max, double step)
            {
                Min = min;
                Max = max;
                Step = step;
            }

            public double Min { get; private set; }
            public double Max { get; private set; }
            public double Step { get; private set; }
        }

        internal virtual void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
        }

        internal string bindAttribute(EUIAttributeString attr, _IEUIBinder binder, string attrName, string attrValue)
        {
            return bindValue<string>(attr, binder, attrName, attrValue);
        }

        internal bool bindAttribute(EUIAttributeBool attr, _IEUIBinder binder, string attrName, string attrValue)
        {
            return bindValue<bool>(attr, binder, attrName, attrValue);
        }

        internal T bindAttribute<T>(EUIAttribute<T> attr, _IEUIBinder binder, string attrName, string attrValue)
            where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
        {
            return bindValue<T>(attr, binder, attrName, attrValue);
        }

        /// <summary>
        /// Returns the attribute's local value: the literal when one is given, else what it held.
        /// </summary>
        private T bindValue<T>(EUIAttributeBase<T> attr, _IEUIBinder binder, string attrName, string attrValue)
        {
            if (string.IsNullOrEmpty(attrValue))
            {
                return attr;
            }
            if (attrValue.StartsWith(LITERAL_PREFIX))
            {
                string text = attrValue.Substring(LITERAL_PREFIX.Length);
                try
                {
                    return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    DBG.w(String.Format("{0}: '{1}' is not a {2}", attrName, text, typeof(T).Name));
                    return attr;
                }
            }
            DBG.v(String.Format("binding {0} to property {1}", attrName, attrValue));
            binder.BindProperty<T>(this, attr, attrName, attrValue);
            return attr;
        }

        /// <summary>
        /// An action without a command is never dispatched.
        /// </summary>
        internal void bindAction(IEUIAction action, _IEUIBinder binder, string command)
        {
            if (!string.IsNullOrEmpty(command))
            {
                binder.AddAction(command, action);
            }
        }
    }

    public class EUILayoutItem : EUIElement
    {
        protected EUIAttributeBool _visible = true;
        public EUIAttributeBool Visible { get { return this._visible; } set { this._visible.setValue(value); } }
    }

    /// <summary>
    /// A control with an id, by which the definition finds it (ui["id"]).
    /// </summary>
    public class EUIControl : EUILayoutItem
    {
        public string Id { get; internal set; }

        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            if (!string.IsNullOrEmpty(this.Id))
            {
                EUIElement held;
                if (itemsById.TryGetValue(this.Id, out held) && held != this)
                {
                    DBG.e("Duplicate control id " + this.Id);
                }
                itemsById[this.Id] = this;
            }
        }
    }

    public class EUIEnabledControl : EUIControl
    {
        protected EUIAttributeBool _enabled = true;
        public EUIAttributeBool Enabled { get { return this._enabled; } set { this._enabled.setValue(value); } }
    }

    public class EUIAttributeString : EUIAttributeBase<string>
    {
        public static implicit operator EUIAttributeString(string other)
        {
            return new EUIAttributeString { _value = other };
        }

        internal override void bind(EUIElement owner, _IEUIBinder binder, string attrName, string attrValue)
        {
            this._value = owner.bindAttribute(this, binder, attrName, attrValue);
        }
    }

    /// <summary>
    /// Base of pop-up messages.
    /// </summary>
    public class EUIAlert : EUIElement
    {
    }
}
