/*
 * Attribute wrappers that hold a control value either locally or in a bound driver PropertyValue.
 * A value assigned before binding is stored in _value and flagged; setProperty later attaches the
 * property and pushes that held value into it. Reads through the implicit conversion prefer the
 * property once it reports a value. _propDefParams holds either a list of available options or a
 * min/max/step range, and getPropDefParams exposes whichever is there.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System;
using System.Collections.Generic;

namespace Janus.ExtensionUI
{
    public class EUIValueChangeEventArgs<T> : EventArgs
    {
        public T Value { get; internal set; }
        public List<string> ErrorMessages { get; internal set; }
    }

    public class EUIAttributeBase<T>
    {
        public EventHandler<EUIValueChangeEventArgs<T>> OnChanged;

        protected PropertyValue<T> _prop;
        protected object _propDefParams;
        protected T _value;
        private bool _setBeforeBind;

        protected EUIAttributeBase() { }

        /// <summary>
        /// Reads the bound property only when it exists and reports a value; otherwise falls back
        /// to the locally held _value, which is the type default if nothing was set.
        /// </summary>
        public static implicit operator T(EUIAttributeBase<T> n)
        {
            if (n._prop == null || !n._prop.IsValueAvailable)
            {
                return n._value;
            }
            return n._prop.Value;
        }

        /// <summary>
        /// Creates an unbound wrapper; the controls' property setters pass it to setValue, which
        /// copies only its _value.
        /// </summary>
        public static implicit operator EUIAttributeBase<T>(T other)
        {
            return new EUIAttributeBase<T> { _value = other };
        }

        public override string ToString()
        {
            var val = (T)this;
            if (val != null)
            {
                return val.ToString();
            }
            return "null";
        }

        /// <summary>
        /// Reuses the list already stored in _propDefParams, clearing it first; if the slot holds
        /// nothing or a min/max/step range, that is replaced by a new list, so options and a range
        /// never coexist.
        /// </summary>
        public void SetAvailableOptions(IEnumerable<IPropertyAvailableValue> available)
        {
            List<IPropertyAvailableValue> set = this._propDefParams as List<IPropertyAvailableValue>;
            if (set != null)
            {
                set.Clear();
            }
            else
            {
            set = new List<IPropertyAvailableValue>();
                this._propDefParams = set;
            }
            set.AddRange(available);
        }

        public List<IPropertyAvailableValue> GetAvailableOptions()
        {
            return this._propDefParams as List<IPropertyAvailableValue>;
        }

        internal virtual void bind(EUIElement owner, _IEUIBinder binder, string attrName, string attrValue)
        {
            // noop
        }

        /// <summary>
        /// Only a value written through setValue before this call is pushed; otherwise the property
        /// keeps its own value.
        /// </summary>
        internal void setProperty(PropertyValue<T> prop)
        {
            this._prop = prop;
            if (this._setBeforeBind)
            {
                prop.Value = this._value;
            }
        }

        /// <summary>
        /// Writes to the bound property; before one is bound the value is held locally and goes
        /// into the property when Bind attaches it.
        /// </summary>
        internal void setValue(EUIAttributeBase<T> value)
        {
            if (this._prop != null)
            {
                this._prop.Value = value._value;
            }
            else
            {
                this._value = value._value;
                this._setBeforeBind = true;
            }
        }

        internal object getPropDefParams()
        {
            return this._propDefParams;
        }
    }

    public class EUIAttributeBool : EUIAttributeBase<bool>
    {
        public static implicit operator EUIAttributeBool(bool other)
        {
            return new EUIAttributeBool { _value = other };
        }
        internal override void bind(EUIElement owner, _IEUIBinder binder, string attrName, string attrValue)
        {
            this._value = owner.bindAttribute(this, binder, attrName, attrValue);
        }
    }

    public class EUIAttribute<T> : EUIAttributeBase<T>
        where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
    {
        public static implicit operator EUIAttribute<T>(T other)
        {
            return new EUIAttribute<T> { _value = other };
        }

        /// <summary>
        /// Step defaults to 1: SetMinMax(0, 100) stores 0, 100, 1 and GetMinMaxStep then returns
        /// [0, 100, 1]. Replaces any options list held in the same slot.
        /// </summary>
        public void SetMinMax(double min, double max)
        {
            this.SetMinMaxStep(min, max, 1);
        }
        public void SetMinMaxStep(double min, double max, double step)
        {
            this._propDefParams = new EUIElement.MinMaxStep(min, max, step);
        }
        /// <summary>
        /// Returns null when no range was set, including when the slot holds an options list.
        /// </summary>
        public double[] GetMinMaxStep()
        {
            var mms = this._propDefParams as EUIElement.MinMaxStep;
            if (mms == null)
                return null;
            return new double[] { mms.Min, mms.Max, mms.Step };
        }

        internal override void bind(EUIElement owner, _IEUIBinder binder, string attrName, string attrValue)
        {
            this._value = owner.bindAttribute<T>(this, binder, attrName, attrValue);
        }
    }
}
