#region S#
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.Net.Http;

using Janus.Debug;
using Crestron.SimplSharp.Cryptography.X509Certificates;
using Crestron.SimplSharp.Net.Https;
using Janus.Utils;


using Janus.Comms;
using Janus.Components;

using Crestron.SimplSharp.Reflection;
using System.Threading;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using Crestron.SimplSharpPro;                       	// For Basic SIMPL# Classes
using Crestron.SimplSharpPro.CrestronThread;       		// For Threading
using Crestron.SimplSharpPro.Diagnostics;		    	// For System Monitor Access
using Crestron.SimplSharpPro.DeviceSupport;         	// For Generic Device Support
using Crestron.SimplSharpPro.UI;                    	// For Basic SIMPL#Pro classes
using Crestron.SimplSharpPro.Fusion;                   // For Fusion API
using Crestron.SimplSharpPro.Keypads;               	// For Basic SIMPL#Pro classes
using Crestron.SimplSharpPro.GeneralIO;             	// For Analog Devices, I/O, and Relays

using JBL_MA_Series;

#endregion

namespace Janus.Crestron.JBL.MA_Series {
    /// <summary>
    /// Declares no members of its own, so everything comes from Model_7_Chan.
    /// </summary>
    internal class Model_MA7100HP : Model_7_Chan {
        /// <summary>
        /// The constructor is empty, so construction runs only the base constructor.
        /// </summary>
        public Model_MA7100HP() {

        }
    }
}
