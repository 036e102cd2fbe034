/*
 * Checkbox control with a label, a secondary label and a boolean value; each setter forwards to
 * setValue, so assignments made before binding are held and pushed once the property is attached.
 */
namespace Janus.ExtensionUI
{
    public class EUICheckbox : EUIEnabledControl
    {
        protected EUIAttributeString _label = new EUIAttributeString();
        public EUIAttributeString Label { get { return this._label; } set { this._label.setValue(value); } }
        protected EUIAttributeString _secondarylabel = new EUIAttributeString();
        public EUIAttributeString SecondaryLabel { get { return this._secondarylabel; } set { this._secondarylabel.setValue(value); } }
        protected EUIAttributeBool _value = new EUIAttributeBool();
        public EUIAttributeBool Value { get { return this._value; } set { this._value.setValue(value); } }
    } // class EUICheckbox
} // namespace
