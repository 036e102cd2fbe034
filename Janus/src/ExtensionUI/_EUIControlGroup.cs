/*
 * XML-parsed form of a group of controls that builds the matching runtime EUIControlGroup.
 * XmlSerializer fills controls from child elements, mapping each element name to a parsed control
 * type, and records in _controlChoices which name each item came from. initialise then collects
 * each child's runtime object into the group's Controls array in document order and initialises
 * both the parsed and the runtime child. bind later walks the parsed children in the same order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
    public class _EUIControlGroup : _EUILayoutItem
    {
        /// <summary>
        /// Choice-identifier values: XmlSerializer matches each member name to an XmlElement name
        /// below, so adding a control needs both a member here and an element attribute with
        /// exactly the same name. IncludeInSchema = false keeps the enum out of generated schemas.
        /// </summary>
        [XmlTypeAttribute(IncludeInSchema = false)]
        public enum GroupControlChoice
        {
            /// <summary>
            /// No element below carries this name.
            /// </summary>
            None,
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
        /// Each element name maps to one parsed type, but several names share a type
        /// (segmentedslider and segmentedslider_int both produce _EUISegmentedSlider&lt;int&gt;),
        /// so the type alone does not tell which name was used; the choice identifier records it.
        /// Unsuffixed names default to the int variant, except selectorbutton, which maps to the
        /// string selector.
        /// </summary>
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
        [XmlElement("selectorbutton_int", typeof(_EUISelectorButton<int>))]
        [XmlElement("selectorbutton_long", typeof(_EUISelectorButton<long>))]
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
        [XmlChoiceIdentifier("_controlChoices")]
        public _EUILayoutItem[] controls;

        /// <summary>
        /// Filled by XmlSerializer in parallel with controls: entry i names the element that
        /// produced controls[i]. XmlIgnore keeps it from being read as its own element or
        /// attribute.
        /// </summary>
        [XmlIgnore]
        public GroupControlChoice[] _controlChoices;

        /// <summary>
        /// The runtime group exists from construction; initialise only fills it in.
        /// </summary>
        public _EUIControlGroup()
        {
            this._uiObj = new EUIControlGroup();
        }

        /// <summary>
        /// Hides the base uiObj with the runtime group type; the as cast yields null if _uiObj
        /// holds another type.
        /// </summary>
        internal new EUIControlGroup uiObj { get { return this._uiObj as EUIControlGroup; } }

        /// <summary>
        /// With no child elements, Controls on the runtime group is left untouched.
        /// </summary>
        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            if (this.controls != null)
            {
                // Runtime array built in XML order: items[i] is the runtime object of controls[i],
                // so a parsed group with three children yields a Controls array of three in the
                // same order.
                var items = new EUILayoutItem[this.controls.Length];
                for (int i = 0; i < this.controls.Length; i++)
                {
                    items[i] = this.controls[i].uiObj;
                    // The parsed child is initialised before its runtime object, both with the
                    // same owner and id map.
                    this.controls[i].initialise(owner, itemsById);
                    items[i].initialise(owner, itemsById);
                }
                // Controls is set only after the loop completes.
                this.uiObj.Controls = items;
            }
        }

        /// <summary>
        /// Binds the group's own attributes through the base, then each parsed child in document
        /// order; with no children only the base binding runs.
        /// </summary>
        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            if (this.controls != null)
            {
                foreach (var c in this.controls)
                {
                    c.bind(binder);
                }
            }
        }
    }
}
