/*
 * Declares the runtime controls of the extension UI tree: the tile, layouts, groups and each
 * control kind, adding their own attributes and actions to the bases from EUIElement. Every
 * attribute is an EUIAttributeString kept in a protected field created with the object. Its
 * property setter passes the assigned value to setValue on that held wrapper instead of replacing
 * the field, so the instance a binder attached a property and OnChanged handler to stays in use.
 * Actions have getters only, since EUIDefinition dispatches commands to the instances registered
 * while binding.
 */
namespace Janus.ExtensionUI
{
    /// <summary>
    /// The extension's tile on the home and room pages.
    /// </summary>
    public class EUITile : EUIElement
    {
        /// <summary>
        /// The tile derives from EUIElement, not EUIControl, so it has no Id or Visible and never
        /// enters the id map; EUIDefinition exposes it as Tile instead.
        /// </summary>
        protected EUIAttributeString _icon = new EUIAttributeString();
        public EUIAttributeString Icon { get { return this._icon; } set { this._icon.setValue(value); } }
        protected EUIAttributeString _secondaryicon = new EUIAttributeString();
        public EUIAttributeString SecondaryIcon { get { return this._secondaryicon; } set { this._secondaryicon.setValue(value); } }
        protected EUIAttributeString _alticontext = new EUIAttributeString();
        public EUIAttributeString AltIconText { get { return this._alticontext; } set { this._alticontext.setValue(value); } }
        protected EUIAttributeString _status = new EUIAttributeString();
        /// <summary>
        /// A plain string can be assigned through EUIAttributeString's implicit conversion:
        /// tile.Status = "On" builds a temporary wrapper whose value setValue receives.
        /// </summary>
        public EUIAttributeString Status { get { return this._status; } set { this._status.setValue(value); } }
        protected EUIAction<EUITile> _action = new EUIAction<EUITile>();
        public EUIAction<EUITile> Action { get { return this._action; } }
        /// <summary>
        /// Internal setters: code outside this assembly can read these but not change them.
        /// </summary>
        public bool ShowInHomePage { get; internal set; }
        public bool ShowInRoomPage { get; internal set; }
        public string Navigation { get; internal set; }
    }

    /// <summary>
    /// One page of controls.
    /// </summary>
    public class EUILayout : EUIElement
    {
        /// <summary>
        /// A layout is an EUIElement, so this Id is its own and is not added to the id map that
        /// EUIControl.initialise fills.
        /// </summary>
        public string Id { get; internal set; }
        public string InputParameters { get; internal set; }
        public bool IsDefaultLayout { get; internal set; }
        protected EUIAttributeString _title = new EUIAttributeString();
        public EUIAttributeString Title { get { return this._title; } set { this._title.setValue(value); } }
        protected EUIAttributeString _subtitle = new EUIAttributeString();
        public EUIAttributeString Subtitle { get { return this._subtitle; } set { this._subtitle.setValue(value); } }
        public EUILayoutControls[] Controls { get; internal set; }
    }

    public class EUIControlGroup : EUILayoutItem
    {
        /// <summary>
        /// Items are EUILayoutItem, which a group itself is, so groups can nest; a group has
        /// Visible but no Id.
        /// </summary>
        public EUILayoutItem[] Controls { get; internal set; }
    }

    public class EUIButton : EUIEnabledControl
    {
        /// <summary>
        /// Gets Visible, Enabled and Id from its bases; the Id registers it in the definition's id
        /// map when initialised.
        /// </summary>
        protected EUIAttributeString _label = new EUIAttributeString();
        public EUIAttributeString Label { get { return this._label; } set { this._label.setValue(value); } }
        protected EUIAttributeString _icon = new EUIAttributeString();
        public EUIAttributeString Icon { get { return this._icon; } set { this._icon.setValue(value); } }
        protected EUIAction<EUIButton> _action = new EUIAction<EUIButton>();
        /// <summary>
        /// Actions bound to the same command all run in DispatchCommand, and each failure adds its
        /// message to the returned error.
        /// </summary>
        public EUIAction<EUIButton> Action { get { return this._action; } }
        protected EUIAttributeString _actionparameters = new EUIAttributeString();
        public EUIAttributeString ActionParameters { get { return this._actionparameters; } set { this._actionparameters.setValue(value); } }
        protected EUIAttributeString _navigationparameters = new EUIAttributeString();
        public EUIAttributeString NavigationParameters { get { return this._navigationparameters; } set { this._navigationparameters.setValue(value); } }
        public string Navigation { get; internal set; }
    }

    /// <summary>
    /// Direction pad; each of its five buttons has its own command.
    /// </summary>
    public class EUIDPad : EUIEnabledControl
    {
        /// <summary>
        /// Five separate actions, so each pad button can be bound to its own command; one left
        /// without a command is never dispatched.
        /// </summary>
        protected EUIAction<EUIDPad> _up = new EUIAction<EUIDPad>();
        public EUIAction<EUIDPad> ButtonPadUp { get { return this._up; } }
        protected EUIAction<EUIDPad> _down = new EUIAction<EUIDPad>();
        public EUIAction<EUIDPad> ButtonPadDown { get { return this._down; } }
        protected EUIAction<EUIDPad> _left = new EUIAction<EUIDPad>();
        public EUIAction<EUIDPad> ButtonPadLeft { get { return this._left; } }
        protected EUIAction<EUIDPad> _right = new EUIAction<EUIDPad>();
        public EUIAction<EUIDPad> ButtonPadRight { get { return this._right; } }
        protected EUIAction<EUIDPad> _center = new EUIAction<EUIDPad>();
        public EUIAction<EUIDPad> ButtonPadCenter { get { return this._center; } }
    }

    public class EUIStatusAndNavigation : EUIEnabledControl
    {
        protected EUIAttributeString _label = new EUIAttributeString();
        public EUIAttributeString Label { get { return this._label; } set { this._label.setValue(value); } }
        protected EUIAttributeString _status = new EUIAttributeString();
        public EUIAttributeString Status { get { return this._status; } set { this._status.setValue(value); } }
        protected EUIAttributeString _statusicon = new EUIAttributeString();
        public EUIAttributeString StatusIcon { get { return this._statusicon; } set { this._statusicon.setValue(value); } }
        protected EUIAttributeString _navigationparameters = new EUIAttributeString();
        public EUIAttributeString NavigationParameters { get { return this._navigationparameters; } set { this._navigationparameters.setValue(value); } }
        public string Navigation { get; internal set; }
    }

    public class EUITextDisplay : EUIControl
    {
        /// <summary>
        /// Derives from EUIControl, not EUIEnabledControl, so it has Visible and Id but no Enabled.
        /// </summary>
        protected EUIAttributeString _line1label = new EUIAttributeString();
        public EUIAttributeString Line1Label { get { return this._line1label; } set { this._line1label.setValue(value); } }
    }

    #region Controls the definition may hold that carry nothing more yet

    /// <summary>
    /// These add no members; through their bases each has Visible and an Id that registers it in
    /// the id map, and every one but EUISubHeader also has Enabled.
    /// </summary>
    public class EUISubHeader : EUIControl { }
    public class EUIToggle : EUIEnabledControl { }
    public class EUIButtonGroup : EUIEnabledControl { }
    public class EUIKeypad : EUIEnabledControl { }
    public class EUISegmentedSlider<T> : EUIEnabledControl { }
    public class EUIRaiseLowerWithText<T> : EUIEnabledControl { }
    public class EUIRadialGauge<T> : EUIEnabledControl { }
    public class EUIThermostat<T> : EUIEnabledControl { }

    #endregion
} // namespace
