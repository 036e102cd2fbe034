/*
 * Holds the bindable state of a selector button: a label on the base class, plus a value that is
 * text in one subclass and a struct of type T in the generic one. Setters pass the value to
 * setValue on the attribute object already held instead of replacing it, so a reference taken from
 * a getter stays the one the control uses.
 */
using Crestron.SimplSharp;
using System;
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
    public class EUISelectorButton : EUIEnabledControl
    {
        protected EUIAttributeString _label = new EUIAttributeString();
        public EUIAttributeString Label
        {
            get { return _label; }
            set { _label.setValue(value); }
        }
    }

    public class EUISelectorButtonString : EUISelectorButton
    {
        protected EUIAttributeString _value = new EUIAttributeString();
        public EUIAttributeString Value
        {
            get { return _value; }
            set { _value.setValue(value); }
        }
    }

    public class EUISelectorButton<T>: EUISelectorButton where T : struct, IComparable<T>, IComparable, IConvertible, IEquatable<T>, IFormattable
    {
        protected EUIAttribute<T> _value = new EUIAttribute<T>();
        public EUIAttribute<T> Value
        {
            get { return _value; }
            set { _value.setValue(value); }
        }
    }
}
