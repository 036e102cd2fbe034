/*
 * Control pairing a boolean toggle with a numeric slider value, plus a label and a secondary
 * label, all held in attribute wrappers whose setters go through setValue.
 */
using System;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// T carries the same constraints as EUIAttribute&lt;T&gt;, which SliderValue needs.
    /// </summary>
    public class EUIToggleSlider<T> : EUIEnabledControl where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
    {
        protected EUIAttributeString _label = new EUIAttributeString();
        public EUIAttributeString Label { get { return this._label; } set { this._label.setValue(value); } }
        protected EUIAttributeString _secondarylabel = new EUIAttributeString();
        public EUIAttributeString SecondaryLabel { get { return this._secondarylabel; } set { this._secondarylabel.setValue(value); } }
        protected EUIAttributeBool _togglevalue = new EUIAttributeBool();
        public EUIAttributeBool ToggleValue { get { return this._togglevalue; } set { this._togglevalue.setValue(value); } }
        protected EUIAttribute<T> _slidervalue = new EUIAttribute<T>();
        public EUIAttribute<T> SliderValue { get { return this._slidervalue; } set { this._slidervalue.setValue(value); } }
    }
} // namespace
