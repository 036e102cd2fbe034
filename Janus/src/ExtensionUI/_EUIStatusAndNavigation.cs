/*
 * Parsed status-and-navigation control: initialise copies the navigation target as a plain string,
 * and bind attaches label, status, status icon and navigation parameters as attributes of the
 * runtime object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
    public class _EUIStatusAndNavigation : _EUIEnabledControl
    {
        /// <summary>
        /// Each constant serves as both the XML attribute name and the name passed to bind.
        /// </summary>
        protected const string LABEL_ATTR = "label";
        protected const string STATUS_ATTR = "status";
        protected const string STATUSICON_ATTR = "statusicon";
        protected const string NAVIGATIONPARAMETERS_ATTR = "navigationparameters";

        [XmlAttribute(AttributeName = LABEL_ATTR)]            public string label;
        [XmlAttribute(AttributeName = STATUS_ATTR)]           public string status;
        [XmlAttribute(AttributeName = STATUSICON_ATTR)]       public string statusicon;
        /// <summary>
        /// Has no constant and is not bound; it is only copied once in initialise.
        /// </summary>
        [XmlAttribute()]                                      public string navigation;
        [XmlAttribute(AttributeName = NAVIGATIONPARAMETERS_ATTR)]       public string navigationparameters;

        public _EUIStatusAndNavigation()
        {
            this._uiObj = new EUIStatusAndNavigation();
        }

        internal new EUIStatusAndNavigation uiObj { get { return this._uiObj as EUIStatusAndNavigation; } }

        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            this.uiObj.Navigation = this.navigation;
        }

        /// <summary>
        /// Base binding runs first, then the four attributes, each receiving the raw XML text, or
        /// null when the attribute is absent.
        /// </summary>
        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            this.uiObj.Label.bind(this.uiObj, binder, LABEL_ATTR, this.label);
            this.uiObj.Status.bind(this.uiObj, binder, STATUS_ATTR, this.status);
            this.uiObj.StatusIcon.bind(this.uiObj, binder, STATUSICON_ATTR, this.statusicon);
            this.uiObj.NavigationParameters.bind(this.uiObj, binder, NAVIGATIONPARAMETERS_ATTR, this.navigationparameters);
        }
    }
}
