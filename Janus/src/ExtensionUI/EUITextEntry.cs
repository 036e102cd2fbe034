/*
 * Text entry control with bound label, value and error text attributes; setters go through
 * setValue, so values assigned before binding are applied on attach.
 */
namespace Janus.ExtensionUI
{
    public class EUITextEntry : EUIEnabledControl
    {
        protected EUIAttributeString _label = new EUIAttributeString();
        public EUIAttributeString Label { get { return this._label; } set { this._label.setValue(value); } }
        protected EUIAttributeString _value = new EUIAttributeString();
        public EUIAttributeString Value { get { return this._value; } set { this._value.setValue(value); } }
        protected EUIAttributeString _errortext = new EUIAttributeString();
        public EUIAttributeString ErrorText { get { return this._errortext; } set { this._errortext.setValue(value); } }
        /// <summary>
        /// Plain flags set internally rather than bound attributes.
        /// </summary>
        public bool ObscureInput { get; internal set; }
        public bool NumericInputOnly { get; internal set; }
    } // class EUITextEntry
} // namespace
