/*
 * Confirmation alert model with message and button labels, a proceed action, and navigation
 * details.
 */
namespace Janus.ExtensionUI
{
    public class EUIConfirmation : EUIAlert
    {
        protected EUIAttributeString _messagelabel = new EUIAttributeString();
        public EUIAttributeString MessageLabel { get { return this._messagelabel; } set { this._messagelabel.setValue(value); } }
        protected EUIAttributeString _proceedbuttonlabel = new EUIAttributeString();
        public EUIAttributeString ProceedButtonLabel { get { return this._proceedbuttonlabel; } set { this._proceedbuttonlabel.setValue(value); } }
        protected EUIAttributeString _cancelbuttonlabel = new EUIAttributeString();
        public EUIAttributeString CancelButtonLabel { get { return this._cancelbuttonlabel; } set { this._cancelbuttonlabel.setValue(value); } }
        /// <summary>
        /// Typed to this class, so OnCommand handlers receive this confirmation as Source.
        /// </summary>
        protected EUIAction<EUIConfirmation> _proceedaction = new EUIAction<EUIConfirmation>();
        public EUIAction<EUIConfirmation> ProceedAction { get { return this._proceedaction; } }
        /// <summary>
        /// Navigation and InputParameters are plain strings set internally rather than bound
        /// attributes, so they have no driver property behind them.
        /// </summary>
        public string Navigation { get; internal set; }
        protected EUIAttributeString _navigationparameters = new EUIAttributeString();
        public EUIAttributeString NavigationParameters { get { return this._navigationparameters; } set { this._navigationparameters.setValue(value); } }
        public string InputParameters { get; internal set; }
    }
}
