/*
 * Parsed layout page that builds a runtime EUILayout: initialise copies the id, the input
 * parameters and the default flag and sets up each controls section, and bind attaches title,
 * subtitle and then every section.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Janus.ExtensionUI
{
    public class _EUILayout : _EUIElement
    {
        /// <summary>
        /// Used both as XML attribute names and as the names passed to bind, so the two stay the
        /// same.
        /// </summary>
        protected const string TITLE_ATTR = "title";
        protected const string SUBTITLE_ATTR = "subtitle";

        [XmlAttribute()]                                  public string id;
        [XmlAttribute(AttributeName = TITLE_ATTR)]        public string title;
        [XmlAttribute(AttributeName = SUBTITLE_ATTR)]     public string subtitle;
        [XmlAttribute()]                                  public string inputparameters;
        [XmlAttribute(AttributeName = "isdefaultlayout")] public string _isDefaultLayoutText;

        [XmlElement("controls", typeof(_EUILayoutControls))]
        public _EUILayoutControls[] controls;

        /// <summary>
        /// True only for the exact text "#true"; "true", "#TRUE" or a missing attribute give false.
        /// </summary>
        [XmlIgnore]
        public bool isdefaultlayout { get { return this._isDefaultLayoutText == "#true"; } }

        public _EUILayout()
        {
            this._uiObj = new EUILayout();
        }

        internal new EUILayout uiObj { get { return this._uiObj as EUILayout; } }

        internal override void initialise(IEUIExtension owner, Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            this.uiObj.Id = this.id;
            this.uiObj.InputParameters = this.inputparameters;
            this.uiObj.IsDefaultLayout = this.isdefaultlayout;
            if (this.controls != null)
            {
                // Sections keep XML order; each parsed section is initialised before its runtime
                // object, and Controls is assigned only when the XML had sections.
                var items = new EUILayoutControls[this.controls.Length];
                for (int i = 0; i < this.controls.Length; i++)
                {
                    items[i] = this.controls[i].uiObj;
                    this.controls[i].initialise(owner, itemsById);
                    items[i].initialise(owner, itemsById);
                }
                this.uiObj.Controls = items;
            }
        }

        internal override void bind(_IEUIBinder binder)
        {
            base.bind(binder);
            // The layout's own text attributes are bound before any section.
            this.uiObj.Title.bind(this.uiObj, binder, TITLE_ATTR, this.title);
            this.uiObj.Subtitle.bind(this.uiObj, binder, SUBTITLE_ATTR, this.subtitle);
            if (this.controls != null)
            {
                foreach (var c in this.controls)
                {
                    c.bind(binder);
                }
            }
        }
    }
} // namespace
