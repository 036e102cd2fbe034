/*
 * Parsed D-pad control whose five XML attributes name the commands for up, down, left, right and
 * center.
 */
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
    public class _EUIDPad : _EUIEnabledControl
    {
        [XmlAttribute()] public string buttonpadup;
        [XmlAttribute()] public string buttonpaddown;
        [XmlAttribute()] public string buttonpadleft;
        [XmlAttribute()] public string buttonpadright;
        [XmlAttribute()] public string buttonpadcenter;

        public _EUIDPad()
        {
            this._uiObj = new EUIDPad();
        }

        internal new EUIDPad uiObj { get { return this._uiObj as EUIDPad; } }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            // Each attribute value becomes the command name for the matching action, which records
            // the runtime D-pad as its owner; a missing attribute passes null.
            this.uiObj.ButtonPadUp.bind(this.uiObj, binder, this.buttonpadup);
            this.uiObj.ButtonPadDown.bind(this.uiObj, binder, this.buttonpaddown);
            this.uiObj.ButtonPadLeft.bind(this.uiObj, binder, this.buttonpadleft);
            this.uiObj.ButtonPadRight.bind(this.uiObj, binder, this.buttonpadright);
            this.uiObj.ButtonPadCenter.bind(this.uiObj, binder, this.buttonpadcenter);
        }
    }
}
