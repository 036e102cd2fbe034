/*
 * Carries UI commands from the element tree to user handlers. An EUIAction is first attached with
 * bind, which records the owning element and registers the action through owner.bindAction under a
 * command name. When a command arrives, DispatchCommand wraps the untyped arguments in typed ones
 * whose Source is that owner and raises OnCommand.
 */
using System;
using System.Collections.Generic;

namespace Janus.ExtensionUI
{
    public class EUICommandEventArgs : EventArgs
    {
        public string Command { get; internal set; }
        public string[] Parameters { get; internal set; }
        public List<string> ErrorMessages { get; internal set; }
    }

    public class EUICommandEventArgs<EUIT> : EUICommandEventArgs
    {
        public EUIT Source { get; internal set; }
        public EUICommandEventArgs() { }
        /// <summary>
        /// Copies references only, so handlers that add to ErrorMessages write into the same list
        /// as the untyped arguments.
        /// </summary>
        public EUICommandEventArgs(EUIT source, EUICommandEventArgs untyped)
        {
            this.Source = source;
            this.Command = untyped.Command;
            this.Parameters = untyped.Parameters;
            this.ErrorMessages = untyped.ErrorMessages;
        }
    }

    public abstract class IEUIAction
    {
        internal abstract void DispatchCommand(object sender, EUICommandEventArgs e);
    }

    public class EUIAction<EUIT> : IEUIAction where EUIT : EUIElement
    {
        public EventHandler<EUICommandEventArgs<EUIT>> OnCommand;

        protected EUIT _owner;

        internal void bind(EUIT owner, _IEUIBinder binder, string command)
        {
            this._owner = owner;
            owner.bindAction(this, binder, command);
        }

        internal override void DispatchCommand(object sender, EUICommandEventArgs e)
        {
            if (this.OnCommand != null)
            {
                var ev = new EUICommandEventArgs<EUIT>(_owner, e);
                this.OnCommand(sender, ev);
            }
        }
    }
}
