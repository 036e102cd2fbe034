/*
 * Reads a button from XML attributes and hands the values to an EUIButton created in the
 * constructor. initialise copies the navigation target onto it, and bind then ties each of its
 * attribute objects to the binder with the raw XML value.
 */
using System;
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
    public class _EUIButton : _EUIEnabledControl
    {
        /// <summary>
        /// These names are passed both to XmlAttribute and to bind, so the XML attribute name and
        /// the binder's key always match.
        /// </summary>
        protected const string LABEL_ATTR = "label";
        protected const string ICON_ATTR = "icon";
        protected const string ACTIONPARAMETERS_ATTR = "actionparameters";
        protected const string NAVIGATIONPARAMETERS_ATTR = "navigationparameters";

        [XmlAttribute(LABEL_ATTR)]
        public string label;

        [XmlAttribute(ICON_ATTR)]
        public string icon;

        /// <summary>
        /// With no name argument, the XML attribute takes the field's name, here action.
        /// </summary>
        [XmlAttribute]
        public string action;

        [XmlAttribute(ACTIONPARAMETERS_ATTR)]
        public string actionparameters;

        [XmlAttribute]
        public string navigation;

        [XmlAttribute(NAVIGATIONPARAMETERS_ATTR)]
        public string navigationparameters;

        public _EUIButton() : base()
        {
            _uiObj = new EUIButton();
        }

        internal EUIButton uiObj
        {
            get { return _uiObj as EUIButton; }
        }

        internal override void initialise(IEUIExtension owner, System.Collections.Generic.Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            uiObj.Navigation = navigation;
        }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
            uiObj.Icon.bind(uiObj, binder, ICON_ATTR, icon);
            uiObj.Action.bind(uiObj, binder, action);
            uiObj.ActionParameters.bind(uiObj, binder, ACTIONPARAMETERS_ATTR, actionparameters);
            uiObj.NavigationParameters.bind(uiObj, binder, NAVIGATIONPARAMETERS_ATTR, navigationparameters);
        }
    }
}
