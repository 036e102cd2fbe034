/*
 * Declares the MA710 as a Model_7_Chan that adds no members beyond the base class.
 */
#region S#

using Janus.Debug;
using Janus.Utils;


using Janus.Comms;
using Janus.Components;

using System.Threading;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;



#endregion

namespace Janus.Crestron.JBL.MA_Series {
    internal class Model_MA710 : Model_7_Chan {
        public Model_MA710() {

        }
    }
}
