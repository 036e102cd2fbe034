/*
 * Layout section holding an array of layout items; initialise sets up the element itself and then
 * each item with the same owner and id map, doing nothing more when the array is null.
 */
namespace Janus.ExtensionUI
{
    public class EUILayoutControls : EUIElement
    {
        public EUILayoutItem[] Controls { get; internal set; }

        internal override void initialise(IEUIExtension owner, System.Collections.Generic.Dictionary<string, EUIElement> itemsById)
        {
            base.initialise(owner, itemsById);
            if (this.Controls != null)
            {
                foreach (var c in this.Controls)
                {
                    c.initialise(owner, itemsById);
                }
            }
        }
    }
}
