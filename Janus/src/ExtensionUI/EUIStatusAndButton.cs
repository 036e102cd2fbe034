/*
 * Holds the bindable state of a control that shows a label, status text and a status icon next to
 * a button that has its own label, action, parameters and a navigation target. Each attribute
 * field is created once and never reassigned, and setters pass the new value to setValue on the
 * held object.
 */
namespace Janus.ExtensionUI
{
    public class EUIStatusAndButton : EUIEnabledControl
    {
        protected EUIAttributeString _label = new EUIAttributeString();
        public EUIAttributeString Label
        {
            get { return _label; }
            set { _label.setValue(value); }
        }

        protected EUIAttributeString _status = new EUIAttributeString();
        public EUIAttributeString Status
        {
            get { return _status; }
            set { _status.setValue(value); }
        }

        protected EUIAttributeString _buttonlabel = new EUIAttributeString();
        public EUIAttributeString ButtonLabel
        {
            get { return _buttonlabel; }
            set { _buttonlabel.setValue(value); }
        }

        /// <summary>
        /// It has no setter, so the action object stays fixed for the control's lifetime.
        /// </summary>
        protected EUIAction<EUIStatusAndButton> _buttonaction = new EUIAction<EUIStatusAndButton>();
        public EUIAction<EUIStatusAndButton> ButtonAction
        {
            get { return _buttonaction; }
        }

        protected EUIAttributeString _actionparameters = new EUIAttributeString();
        public EUIAttributeString ActionParameters
        {
            get { return _actionparameters; }
            set { _actionparameters.setValue(value); }
        }

        /// <summary>
        /// A plain string, not a bindable attribute, and only code in this assembly can set it.
        /// </summary>
        public string Navigation { get; internal set; }

        protected EUIAttributeString _navigationparameters = new EUIAttributeString();
        public EUIAttributeString NavigationParameters
        {
            get { return _navigationparameters; }
            set { _navigationparameters.setValue(value); }
        }

        protected EUIAttributeString _statusicon = new EUIAttributeString();
        public EUIAttributeString StatusIcon
        {
            get { return _statusicon; }
            set { _statusicon.setValue(value); }
        }
    }
}
