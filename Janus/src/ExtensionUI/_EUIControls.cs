/*
 * Describes extension UI controls as they are read from XML, and pairs each one with the runtime
 * control it builds. Every class here stores a new runtime control in _uiObj in its constructor,
 * and the larger classes hide uiObj with a property that casts it back to their own control type.
 * In these larger classes, initialise copies settings that are fixed as plain values. Their bind
 * runs the base binding first, then hands each attribute string, with its attribute name, to the
 * matching runtime member to bind through the binder.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
    /// <summary>
    /// XML form of a list button: source is the key of the object list it shows, action the command
    /// sent when an object is chosen.
    /// </summary>
    public class _EUIListButton : _EUIEnabledControl
    {
        /// <summary>
        /// Passed on as attrName, which the list binding uses only in the warning it logs when it
        /// cannot bind.
        /// </summary>
        protected const string SOURCE_ATTR = "source";

        /// <summary>
        /// A missing or empty source leaves the list unbound with a warning rather than an
        /// exception. So does a Source whose SetMemberType was never called.
        /// </summary>
        [XmlAttribute(SOURCE_ATTR)] public string source;
        /// <summary>
        /// With no name given, the XML attribute name is the field name, so this reads the
        /// attribute action.
        /// </summary>
        [XmlAttribute] public string action;

        public _EUIListButton()
        {
            // The runtime control exists from construction, so its Source can be given a member
            // type and objects before bind. Objects added before bind are published when bind
            // runs, and later ones are published at once.
            _uiObj = new EUIListButton();
        }

        /// <summary>
        /// The new keyword hides the base's uiObj for code typed as this class. The as cast yields
        /// null if _uiObj held another type, so bind depends on the constructor's assignment.
        /// </summary>
        internal new EUIListButton uiObj { get { return _uiObj as EUIListButton; } }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            // Creates the list's class, or reuses one of the member type's name from knownClasses.
            // It then creates an object list property under the source key and publishes the
            // objects held so far.
            uiObj.bindSource(binder, SOURCE_ATTR, source);
            // The action is bound with no attribute name, unlike the value members.
            uiObj.Action.bind(uiObj, binder, action);
        }
    }

    public class _EUITextDisplay : _EUIControl
    {
        protected const string LINE1LABEL_ATTR = "line1label";

        [XmlAttribute(LINE1LABEL_ATTR)] public string line1label;

        public _EUITextDisplay()
        {
            _uiObj = new EUITextDisplay();
        }

        internal new EUITextDisplay uiObj { get { return _uiObj as EUITextDisplay; } }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Line1Label.bind(uiObj, binder, LINE1LABEL_ATTR, line1label);
        }
    }

    public class _EUIStatusAndButton : _EUIEnabledControl
    {
        protected const string LABEL_ATTR = "label";
        protected const string STATUS_ATTR = "status";
        protected const string BUTTONLABEL_ATTR = "buttonlabel";
        protected const string ACTIONPARAMETERS_ATTR = "actionparameters";
        protected const string NAVIGATIONPARAMETERS_ATTR = "navigationparameters";
        protected const string STATUSICON_ATTR = "statusicon";

        [XmlAttribute(LABEL_ATTR)] public string label;
        [XmlAttribute(STATUS_ATTR)] public string status;
        [XmlAttribute(BUTTONLABEL_ATTR)] public string buttonlabel;
        /// <summary>
        /// buttonaction and navigation have no name constant, so their XML names are the field
        /// names.
        /// </summary>
        [XmlAttribute] public string buttonaction;
        [XmlAttribute(ACTIONPARAMETERS_ATTR)] public string actionparameters;
        [XmlAttribute] public string navigation;
        [XmlAttribute(NAVIGATIONPARAMETERS_ATTR)] public string navigationparameters;
        [XmlAttribute(STATUSICON_ATTR)] public string statusicon;

        public _EUIStatusAndButton()
        {
            _uiObj = new EUIStatusAndButton();
        }

        internal new EUIStatusAndButton uiObj { get { return _uiObj as EUIStatusAndButton; } }

        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            // Navigation is copied once as a plain string and is not among the members bound
            // below, so later changes are not sent through the binder.
            uiObj.Navigation = navigation;
        }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
            uiObj.Status.bind(uiObj, binder, STATUS_ATTR, status);
            uiObj.ButtonLabel.bind(uiObj, binder, BUTTONLABEL_ATTR, buttonlabel);
            // Like the list button's action, the button action binds without an attribute name.
            uiObj.ButtonAction.bind(uiObj, binder, buttonaction);
            uiObj.ActionParameters.bind(uiObj, binder, ACTIONPARAMETERS_ATTR, actionparameters);
            uiObj.NavigationParameters.bind(uiObj, binder, NAVIGATIONPARAMETERS_ATTR, navigationparameters);
            uiObj.StatusIcon.bind(uiObj, binder, STATUSICON_ATTR, statusicon);
        }
    }

    public class _EUITextEntry : _EUIEnabledControl
    {
        protected const string LABEL_ATTR = "label";
        protected const string VALUE_ATTR = "value";
        protected const string ERRORTEXT_ATTR = "errortext";

        [XmlAttribute(LABEL_ATTR)] public string label;
        [XmlAttribute(VALUE_ATTR)] public string value;
        [XmlAttribute(ERRORTEXT_ATTR)] public string errortext;
        /// <summary>
        /// These flags are kept as raw text here; initialise turns them into booleans on the
        /// control.
        /// </summary>
        [XmlAttribute("obscureinput")] public string _obscureInputText;
        [XmlAttribute("numericinputonly")] public string _numericInputOnlyText;

        public _EUITextEntry()
        {
            _uiObj = new EUITextEntry();
        }

        internal new EUITextEntry uiObj { get { return _uiObj as EUITextEntry; } }

        /// <summary>
        /// The input flags are fixed; only "#true" sets them.
        /// </summary>
        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            // This is an exact, case-sensitive comparison: "#TRUE", "true" or an absent attribute
            // (null) all leave the flag false.
            uiObj.ObscureInput = _obscureInputText == "#true";
            uiObj.NumericInputOnly = _numericInputOnlyText == "#true";
        }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
            uiObj.Value.bind(uiObj, binder, VALUE_ATTR, value);
            uiObj.ErrorText.bind(uiObj, binder, ERRORTEXT_ATTR, errortext);
        }
    }

    /// <summary>
    /// T must be a value type with the comparison, conversion and formatting interfaces; int and
    /// double meet this, but bool does not, since it lacks IFormattable. The runtime control takes
    /// the same T.
    /// </summary>
    public class _EUIToggleSlider<T> : _EUIEnabledControl
        where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
    {
        protected const string LABEL_ATTR = "label";
        protected const string SECONDARYLABEL_ATTR = "secondarylabel";
        protected const string TOGGLEVALUE_ATTR = "togglevalue";
        protected const string SLIDERVALUE_ATTR = "slidervalue";

        [XmlAttribute(LABEL_ATTR)] public string label;
        [XmlAttribute(SECONDARYLABEL_ATTR)] public string secondarylabel;
        [XmlAttribute(TOGGLEVALUE_ATTR)] public string togglevalue;
        [XmlAttribute(SLIDERVALUE_ATTR)] public string slidervalue;

        public _EUIToggleSlider()
        {
            _uiObj = new EUIToggleSlider<T>();
        }

        internal new EUIToggleSlider<T> uiObj { get { return _uiObj as EUIToggleSlider<T>; } }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
            uiObj.SecondaryLabel.bind(uiObj, binder, SECONDARYLABEL_ATTR, secondarylabel);
            uiObj.ToggleValue.bind(uiObj, binder, TOGGLEVALUE_ATTR, togglevalue);
            uiObj.SliderValue.bind(uiObj, binder, SLIDERVALUE_ATTR, slidervalue);
        }
    }

    /// <summary>
    /// Covers string values, since string is not a struct and cannot be the T of
    /// _EUISelectorButton&lt;T&gt;.
    /// </summary>
    public class _EUISelectorButtonString : _EUIEnabledControl
    {
        protected const string LABEL_ATTR = "label";
        protected const string VALUE_ATTR = "value";

        [XmlAttribute(LABEL_ATTR)] public string label;
        [XmlAttribute(VALUE_ATTR)] public string value;

        public _EUISelectorButtonString()
        {
            _uiObj = new EUISelectorButtonString();
        }

        internal new EUISelectorButtonString uiObj { get { return _uiObj as EUISelectorButtonString; } }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
            uiObj.Value.bind(uiObj, binder, VALUE_ATTR, value);
        }
    }

    /// <summary>
    /// Carries the same constraint on T as _EUIToggleSlider&lt;T&gt;, and binds only a label and a
    /// value.
    /// </summary>
    public class _EUISelectorButton<T> : _EUIEnabledControl
        where T : struct, IComparable, IComparable<T>, IConvertible, IEquatable<T>, IFormattable
    {
        protected const string LABEL_ATTR = "label";
        protected const string VALUE_ATTR = "value";

        [XmlAttribute(LABEL_ATTR)] public string label;
        [XmlAttribute(VALUE_ATTR)] public string value;

        public _EUISelectorButton()
        {
            _uiObj = new EUISelectorButton<T>();
        }

        internal new EUISelectorButton<T> uiObj { get { return _uiObj as EUISelectorButton<T>; } }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
            uiObj.Value.bind(uiObj, binder, VALUE_ATTR, value);
        }
    }

    #region Controls that hold nothing more than id, visible and enabled

    /// <summary>
    /// These classes override neither initialise nor bind, so only the inherited handling runs for
    /// them.
    /// </summary>
    public class _EUISubHeader : _EUIControl { public _EUISubHeader() { _uiObj = new EUISubHeader(); } }
    public class _EUIToggle : _EUIEnabledControl { public _EUIToggle() { _uiObj = new EUIToggle(); } }
    public class _EUIButtonGroup : _EUIEnabledControl { public _EUIButtonGroup() { _uiObj = new EUIButtonGroup(); } }
    public class _EUIKeypad : _EUIEnabledControl { public _EUIKeypad() { _uiObj = new EUIKeypad(); } }
    /// <summary>
    /// Unlike _EUIToggleSlider&lt;T&gt; and _EUISelectorButton&lt;T&gt;, these generic classes put
    /// no constraint on T.
    /// </summary>
    public class _EUISegmentedSlider<T> : _EUIEnabledControl { public _EUISegmentedSlider() { _uiObj = new EUISegmentedSlider<T>(); } }
    public class _EUIRaiseLowerWithText<T> : _EUIEnabledControl { public _EUIRaiseLowerWithText() { _uiObj = new EUIRaiseLowerWithText<T>(); } }
    public class _EUIRadialGauge<T> : _EUIEnabledControl { public _EUIRadialGauge() { _uiObj = new EUIRadialGauge<T>(); } }
    public class _EUIThermostat<T> : _EUIEnabledControl { public _EUIThermostat() { _uiObj = new EUIThermostat<T>(); } }

    #endregion
} // namespace
