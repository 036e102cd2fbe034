/*
 * Holds the XML-deserialised descriptions of extension UI elements and turns them into runtime EUI
 * objects. Each wrapper keeps its runtime element in _uiObj, created by the constructor of a
 * concrete subclass. initialise copies fixed values such as ids and page flags onto that element.
 * bind connects each bindable property through the binder, using an attribute name and the raw XML
 * text. Every override calls its base first, so the properties set by base classes are handled
 * before those of derived classes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Janus.Debug;

namespace Janus.ExtensionUI
{
    public class _EUIElement
    {
        protected readonly Janus.Debug.Debug DBG;
        /// <summary>
        /// Left null by the abstract-style middle classes; only _EUITile and _EUICheckbox create
        /// it.
        /// </summary>
        protected EUIElement _uiObj;

        public _EUIElement()
        {
            DBG = new Janus.Debug.Debug(this, true);
        }

        public EUIElement uiObj
        {
            get
            {
                return _uiObj;
            }
        }

        /// <summary>
        /// Does nothing at this level; subclasses override it to copy their non-bindable values.
        /// </summary>
        internal virtual void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {

        }
        /// <summary>
        /// Hands the binder's known classes to any element that can hold classes, before subclasses
        /// bind their own properties.
        /// </summary>
        internal virtual void bind(_IEUIBinder binder)
        {
            if (_uiObj is IEUIClassHolder)
            {
                ((IEUIClassHolder)_uiObj).knownClasses = binder.Classes;
            }
        }
    }

    public class _EUITile : _EUIElement
    {
        #region Raw XML values

        [XmlAttribute("icon")]
        public string icon; // Name of icon to display

        [XmlAttribute("secondaryicon")]
        public string secondaryicon; // Name of overlay icon to display

        [XmlAttribute("alticontext")]
        public string alticontext;  // Text to display in icon overlay

        [XmlAttribute("status")]
        public string status;       // Text to display beneath tile name on Home page

        [XmlAttribute]
        public string action; // Action to take when tile is activated

        [XmlAttribute("showinhomepage")]
        public string _showInHomePageText;

        [XmlAttribute("showinroompage")]
        public string _showInRoomPageText;

        /// <summary>
        /// True only for the exact text "#true"; "true", a null value or any other text gives
        /// false.
        /// </summary>
        [XmlIgnore]
        public bool showinhomepage { get { return _showInHomePageText == "#true"; } }

        [XmlIgnore]
        public bool showinroompage { get { return _showInRoomPageText == "#true"; } }

        [XmlAttribute]
        public string navigation;

        #endregion
        #region Binding attribute names

        /// <summary>
        /// Attribute names passed to bind, kept alongside the raw values read from the same XML
        /// attributes.
        /// </summary>
        protected const string ICON_ATTR = "icon";
        protected const string SECONDARYICON_ATTR = "secondaryicon";
        protected const string ALTICONTEXT_ATTR = "alticontext";
        protected const string STATUS_ATTR = "status";

        #endregion

        /// <summary>
        /// Creates the runtime tile that initialise and bind then fill.
        /// </summary>
        public _EUITile()
        {
            _uiObj = new EUITile();
        }

        /// <summary>
        /// Typed view of _uiObj; the as cast yields null if the stored object is not an EUITile.
        /// </summary>
        internal EUITile uiObj { get { return _uiObj as EUITile; } }

        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            // Page visibility and navigation are copied once here rather than bound, so they do
            // not change afterwards.
            uiObj.ShowInHomePage = showinhomepage;
            uiObj.ShowInRoomPage = showinroompage;
            uiObj.Navigation = navigation;
        }
        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);

            uiObj.Icon.bind(uiObj, binder, ICON_ATTR, icon);
            uiObj.SecondaryIcon.bind(uiObj, binder, SECONDARYICON_ATTR, secondaryicon);
            uiObj.AltIconText.bind(uiObj, binder, ALTICONTEXT_ATTR, alticontext);
            uiObj.Status.bind(uiObj, binder, STATUS_ATTR, status);
            // The action is bound without an attribute name, unlike the four properties above.
            uiObj.Action.bind(uiObj, binder, action);
        }

    }
    public class _EUILayoutItem : _EUIElement
    {
        #region Raw XML values

        [XmlAttribute("visible")]
        public string visible;

        #endregion
        #region Binding attribute names

        protected const string VISIBLE_ATTR = "visible";

        #endregion

        /// <summary>
        /// Each level redeclares uiObj with its own type, so the property a call reaches depends on
        /// the static type of the wrapper.
        /// </summary>
        internal EUILayoutItem uiObj { get { return _uiObj as EUILayoutItem; } }
        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Visible.bind(uiObj, binder, VISIBLE_ATTR, visible);
        }
    }
    public class _EUIControl : _EUILayoutItem
    {
        #region Raw XML values

        [XmlAttribute]
        public string id;
        #endregion

        internal EUIControl uiObj { get { return _uiObj as EUIControl; } }

        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            // Sets the control id once during initialise.
            uiObj.Id = id;
        }
    }
    public class _EUIEnabledControl : _EUIControl
    {
        #region Raw XML values

        [XmlAttribute("enabled")]
        public string enabled;

        #endregion
        #region Binding attribute names

        protected const string ENABLED_ATTR = "enabled";

        #endregion

        internal EUIEnabledControl uiObj { get { return _uiObj as EUIEnabledControl; } }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            // Binds the enabled state after the visibility bound by the base classes.
            uiObj.Enabled.bind(uiObj, binder, ENABLED_ATTR, enabled);
        }
    }

    public class _EUICheckbox : _EUIEnabledControl
    {
        #region Raw XML values

        [XmlAttribute("label")]
        public string label;

        [XmlAttribute("secondarylabel")]
        public string secondarylabel;

        [XmlAttribute("value")]
        public string value;

        #endregion
        #region Binding attribute names

        protected const string LABEL_ATTR = "label";
        protected const string SECONDARYLABEL_ATTR = "secondarylabel";
        protected const string VALUE_ATTR = "value";

        #endregion

        /// <summary>
        /// Creates the runtime checkbox, so the inherited binds operate on an EUICheckbox.
        /// </summary>
        public _EUICheckbox()
        {
            _uiObj = new EUICheckbox();
        }

        internal EUICheckbox uiObj { get { return _uiObj as EUICheckbox; } }

        /// <summary>
        /// The label, secondary label and value are bound last, after the visibility and enabled
        /// state.
        /// </summary>
        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            uiObj.Label.bind(uiObj, binder, LABEL_ATTR, label);
            uiObj.SecondaryLabel.bind(uiObj, binder, SECONDARYLABEL_ATTR, secondarylabel);
            uiObj.Value.bind(uiObj, binder, VALUE_ATTR, value);
        }
    }
}
