/*
 * Reads a list of layout controls from XML, where the element name picks both the control class
 * and its numeric type, and builds the matching list of UI objects. XmlSerializer fills controls
 * and, through the choice identifier, records in _controlChoices which element name each entry
 * came from. initialise then walks controls in order, initialising each data-side item and the UI
 * object it holds, and collects those UI objects into the UI-side list. bind walks the same array
 * to connect each item to the binder.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Janus.ExtensionUI
{
    public class _EUILayoutControls : _EUIElement
    {
        /// <summary>
        /// Kept out of generated XML schemas, because it serves only as the type of the choice
        /// identifier array.
        /// </summary>
        [XmlTypeAttribute(IncludeInSchema = false)]
        public enum LayoutControlChoice
        {
            /// <summary>
            /// None matches no XmlElement name and, as the first member, is the enum's default
            /// value.
            /// </summary>
            None,
            /// <summary>
            /// Each remaining member name must equal one XmlElement name below, because
            /// XmlSerializer matches choice values to element names by text. Adding a control means
            /// adding both an enum member and an XmlElement with the same name.
            /// </summary>
            controlgroup,
            subheader,
            segmentedslider_short,
            segmentedslider_int,
            segmentedslider_long,
            segmentedslider_ushort,
            segmentedslider_uint,
            segmentedslider_ulong,
            segmentedslider_float,
            segmentedslider_double,
            segmentedslider,
            toggle,
            statusandbutton,
            statusandnavigation,
            toggleslider_short,
            toggleslider_int,
            toggleslider_long,
            toggleslider_ushort,
            toggleslider_uint,
            toggleslider_ulong,
            toggleslider_float,
            toggleslider_double,
            toggleslider,
            raiselowerwithtext_short,
            raiselowerwithtext_int,
            raiselowerwithtext_long,
            raiselowerwithtext_ushort,
            raiselowerwithtext_uint,
            raiselowerwithtext_ulong,
            raiselowerwithtext_float,
            raiselowerwithtext_double,
            raiselowerwithtext,
            radialgauge_short,
            radialgauge_int,
            radialgauge_long,
            radialgauge_ushort,
            radialgauge_uint,
            radialgauge_ulong,
            radialgauge_float,
            radialgauge_double,
            radialgauge,
            buttongroup,
            button,
            selectorbutton_short,
            selectorbutton_int,
            selectorbutton_long,
            selectorbutton_ushort,
            selectorbutton_uint,
            selectorbutton_ulong,
            selectorbutton_float,
            selectorbutton_double,
            selectorbutton_string,
            selectorbutton,
            listbutton,
            dpad,
            keypad,
            thermostat_short,
            thermostat_int,
            thermostat_long,
            thermostat_ushort,
            thermostat_uint,
            thermostat_ulong,
            thermostat_float,
            thermostat_double,
            thermostat,
            textentry,
            textdisplay,
            checkbox,
        }

        /// <summary>
        /// Names with no type suffix map to the int variant, so segmentedslider reads as
        /// _EUISegmentedSlider&lt;int&gt;, and selectorbutton reads as _EUISelectorButtonString.
        /// Because two names can then share one class, the type alone cannot say which name to
        /// write back, and the choice identifier records it. The order of these attributes has no
        /// effect.
        /// </summary>
        [XmlElement("selectorbutton_int", typeof(_EUISelectorButton<int>))]
        [XmlElement("segmentedslider_short", typeof(_EUISegmentedSlider<short>))]
        [XmlElement("segmentedslider_int", typeof(_EUISegmentedSlider<int>))]
        [XmlElement("segmentedslider_long", typeof(_EUISegmentedSlider<long>))]
        [XmlElement("segmentedslider_ushort", typeof(_EUISegmentedSlider<ushort>))]
        [XmlElement("segmentedslider_uint", typeof(_EUISegmentedSlider<uint>))]
        [XmlElement("segmentedslider_ulong", typeof(_EUISegmentedSlider<ulong>))]
        [XmlElement("segmentedslider_float", typeof(_EUISegmentedSlider<float>))]
        [XmlElement("segmentedslider_double", typeof(_EUISegmentedSlider<double>))]
        [XmlElement("segmentedslider", typeof(_EUISegmentedSlider<int>))]
        [XmlElement("toggle", typeof(_EUIToggle))]
        [XmlElement("statusandbutton", typeof(_EUIStatusAndButton))]
        [XmlElement("statusandnavigation", typeof(_EUIStatusAndNavigation))]
        [XmlElement("toggleslider_short", typeof(_EUIToggleSlider<short>))]
        [XmlElement("toggleslider_int", typeof(_EUIToggleSlider<int>))]
        [XmlElement("toggleslider_long", typeof(_EUIToggleSlider<long>))]
        [XmlElement("toggleslider_ushort", typeof(_EUIToggleSlider<ushort>))]
        [XmlElement("toggleslider_uint", typeof(_EUIToggleSlider<uint>))]
        [XmlElement("toggleslider_ulong", typeof(_EUIToggleSlider<ulong>))]
        [XmlElement("toggleslider_float", typeof(_EUIToggleSlider<float>))]
        [XmlElement("toggleslider_double", typeof(_EUIToggleSlider<double>))]
        [XmlElement("toggleslider", typeof(_EUIToggleSlider<int>))]
        [XmlElement("raiselowerwithtext_short", typeof(_EUIRaiseLowerWithText<short>))]
        [XmlElement("raiselowerwithtext_int", typeof(_EUIRaiseLowerWithText<int>))]
        [XmlElement("raiselowerwithtext_long", typeof(_EUIRaiseLowerWithText<long>))]
        [XmlElement("raiselowerwithtext_ushort", typeof(_EUIRaiseLowerWithText<ushort>))]
        [XmlElement("raiselowerwithtext_uint", typeof(_EUIRaiseLowerWithText<uint>))]
        [XmlElement("raiselowerwithtext_ulong", typeof(_EUIRaiseLowerWithText<ulong>))]
        [XmlElement("raiselowerwithtext_float", typeof(_EUIRaiseLowerWithText<float>))]
        [XmlElement("raiselowerwithtext_double", typeof(_EUIRaiseLowerWithText<double>))]
        [XmlElement("raiselowerwithtext", typeof(_EUIRaiseLowerWithText<int>))]
        [XmlElement("radialgauge_short", typeof(_EUIRadialGauge<short>))]
        [XmlElement("radialgauge_int", typeof(_EUIRadialGauge<int>))]
        [XmlElement("radialgauge_long", typeof(_EUIRadialGauge<long>))]
        [XmlElement("radialgauge_ushort", typeof(_EUIRadialGauge<ushort>))]
        [XmlElement("radialgauge_uint", typeof(_EUIRadialGauge<uint>))]
        [XmlElement("radialgauge_ulong", typeof(_EUIRadialGauge<ulong>))]
        [XmlElement("radialgauge_float", typeof(_EUIRadialGauge<float>))]
        [XmlElement("radialgauge_double", typeof(_EUIRadialGauge<double>))]
        [XmlElement("radialgauge", typeof(_EUIRadialGauge<int>))]
        [XmlElement("buttongroup", typeof(_EUIButtonGroup))]
        [XmlElement("button", typeof(_EUIButton))]
        [XmlElement("selectorbutton_short", typeof(_EUISelectorButton<short>))]
        [XmlChoiceIdentifier("_controlChoices")]
        [XmlElement("subheader", typeof(_EUISubHeader))]
        [XmlElement("selectorbutton_ushort", typeof(_EUISelectorButton<ushort>))]
        [XmlElement("selectorbutton_uint", typeof(_EUISelectorButton<uint>))]
        [XmlElement("selectorbutton_ulong", typeof(_EUISelectorButton<ulong>))]
        [XmlElement("selectorbutton_float", typeof(_EUISelectorButton<float>))]
        [XmlElement("selectorbutton_double", typeof(_EUISelectorButton<double>))]
        [XmlElement("selectorbutton_string", typeof(_EUISelectorButtonString))]
        [XmlElement("selectorbutton", typeof(_EUISelectorButtonString))]
        [XmlElement("listbutton", typeof(_EUIListButton))]
        [XmlElement("dpad", typeof(_EUIDPad))]
        [XmlElement("keypad", typeof(_EUIKeypad))]
        [XmlElement("thermostat_short", typeof(_EUIThermostat<short>))]
        [XmlElement("thermostat_int", typeof(_EUIThermostat<int>))]
        [XmlElement("thermostat_long", typeof(_EUIThermostat<long>))]
        [XmlElement("thermostat_ushort", typeof(_EUIThermostat<ushort>))]
        [XmlElement("thermostat_uint", typeof(_EUIThermostat<uint>))]
        [XmlElement("thermostat_ulong", typeof(_EUIThermostat<ulong>))]
        [XmlElement("thermostat_float", typeof(_EUIThermostat<float>))]
        [XmlElement("thermostat_double", typeof(_EUIThermostat<double>))]
        [XmlElement("thermostat", typeof(_EUIThermostat<int>))]
        [XmlElement("textentry", typeof(_EUITextEntry))]
        [XmlElement("textdisplay", typeof(_EUITextDisplay))]
        [XmlElement("checkbox", typeof(_EUICheckbox))]
        [XmlElement("selectorbutton_long", typeof(_EUISelectorButton<long>))]
        [XmlElement("controlgroup", typeof(_EUIControlGroup))]
        public _EUILayoutItem[] controls;
        /// <summary>
        /// Not serialized itself; XmlSerializer fills it alongside controls, one entry per control
        /// at the same index, and reads it when writing. Its element type must be the enum whose
        /// members mirror the XmlElement names.
        /// </summary>
        [XmlIgnore()]
        public LayoutControlChoice[] _controlChoices;

        /// <summary>
        /// Creates the UI object up front, so it exists before initialise fills its Controls.
        /// </summary>
        public _EUILayoutControls() : base()
        {
            _uiObj = new EUILayoutControls();
        }

        internal EUILayoutControls uiObj
        {
            get { return _uiObj as EUILayoutControls; }
        }

        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            // When the XML had no child controls, the array stays null and Controls is left
            // untouched; an empty array instead sets Controls to an empty array.
            if (controls != null)
            {
                // The UI list runs parallel to controls, with index i holding the UI object of
                // controls[i]. With two children, a button then a toggle, newControls[0] is the
                // button's UI object and newControls[1] is the toggle's.
                var newControls = new EUILayoutItem[controls.Length];
                for (int i = 0; i < controls.Length; i++)
                {
                    // The UI object is taken before the child's initialise runs, so each child
                    // must already hold it from construction, as this class does.
                    newControls[i] = controls[i].uiObj;
                    // The data-side item is initialised before its UI object, and both get the
                    // same owner and id map.
                    controls[i].initialise(owner, itemsById);
                    newControls[i].initialise(owner, itemsById);
                }
                // Assigned only after the loop, so if any child throws, Controls keeps its earlier
                // value.
                uiObj.Controls = newControls;
            }
        }
        /// <summary>
        /// Binds this element through the base first, then each child in array order; when controls
        /// is null, no children are bound.
        /// </summary>
        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            if (controls != null)
            {
                foreach (_EUILayoutItem item in controls)
                {
                    item.bind(binder);
                }
            }
        }
    }
}
