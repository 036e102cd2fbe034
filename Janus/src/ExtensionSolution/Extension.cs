/*
 * Drives a surround-mode control for an amplifier reached over TCP, presented through an extension
 * UI. Initialize readies the UI, creates a MaSeries link, wires its digital, analog and string
 * callbacks, and opens the connection. The UI hooks capture the label and list-button controls and
 * route list taps to the link. A connected report fills the list with the available modes, and
 * surround-mode string feedback updates the label and tile status. OnUICreated must have run
 * before Initialize writes the label, and Initialize must have run before any command or list
 * refresh reaches _instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using Janus.Crestron.JBL.MA_Series;
using Janus.Debug;
using Janus.ExtensionUI;

namespace ExtensionSolution
{
    public class Extension : EUIExtensionDevice, Crestron.RAD.Common.Interfaces.ITcp
    {
        #region Members
        /// <summary>
        /// Shared by every instance, since the field is static and tagged with this class's full
        /// name.
        /// </summary>
        protected static readonly Debug DBG = new Debug(typeof(Extension).FullName);

        private EUIDefinition _ui = null;
        private EUITextDisplay _currentModeLabel = null;
        private EUIListButton _surroundButtons = null;

        private bool _uiCreated = false;
		/// <summary>
		/// Stays null until Initialize runs, so the operations and handlers that use it depend on
		/// Initialize having run first.
		/// </summary>
		public Janus.Crestron.JBL.MA_Series.MaSeries _instance = null;

		#region Surround Choice class
		/// <summary>
		/// Item type for the list-button source, carrying only the mode name shown on each button.
		/// </summary>
		public class SurroundChoice : EUIObject
		{
			public string Name;
			public SurroundChoice(string name)
			{
				Name = name;
			}
		}
		#endregion

		#region Console Command
		/// <summary>
		/// Only a first token containing "debug", case-insensitively, is acted on, and the whole
		/// token array then goes to Debug; any other input is ignored. An empty string still yields
		/// one empty token, so arr[0] exists.
		/// </summary>
		public void ConsoleCommand(string cmd)
		{
			string[] arr = cmd.Split(' ');
			if (arr[0].ToLower().Contains("debug"))
			{
				Debug.ConsoleCommand(arr);
				return;
			}
		}
		#endregion

		protected Dictionary<string, string> _stereoModes = new Dictionary<string, string>();
		protected Dictionary<string, string> _multiChanModes = new Dictionary<string, string>();
		private bool _deviceState = false;

		#endregion


		#region New Init - PoInitialize based
		/// <summary>
		/// Called once the device's address is known; Commit at the end pushes the cleared label
		/// and UI state.
		/// </summary>
		public void Initialize(IPAddress address, int port)
		{
			_deviceState = true;
			if (_uiCreated)
			{
				OnUIExists();
			}
			else
			{
				BindToUI();
			}
			// Relies on OnUICreated having already stored this control, otherwise this throws.
			_currentModeLabel.Line1Label = "";
			_instance = new MaSeries();
			_instance.DigitalOutCallbackFn = new MaSeries.Digital_TwoIntParamDelegate(OnDigitalFeedback);
			_instance.AnalogOutCallbackFn = new MaSeries.Analog_TwoIntParamDelegate(OnAnalogFeedback);
			_instance.StrOutCallbackFn = new MaSeries.StringParamDelegate(OnStringFeedback);
			// The connection always targets port 50000, whatever port value is passed in.
			_instance.CreateTCPConnection(address.ToString(), 50000);
			Commit();
		}
		#endregion

		#region Get Available Surround Modes
		/// <summary>
		/// Named as a string by the DynamicAvailableValues attribute below, so renaming this method
		/// requires updating that attribute too.
		/// </summary>
		public List<string> SurroundSoundModes()
		{
			return _instance.GetAvailableSurroundSoundModes();
		}
		#endregion


		#region Set Surround Modes
		/// <summary>
		/// Passes the chosen mode name straight to the amplifier link.
		/// </summary>
		[ProgrammableOperation("Set Surround Sound Mode")]
		public void PoSetSurroundSoundMode([DynamicAvailableValues("SurroundSoundModes", "SurroundSoundModes", OperationType.Operation)]string id)
		{
			_instance.SetSurroundDecodingMode(id);
		}
		#endregion

		/// <summary>
		/// Clears the source before adding, so repeated connects replace the list rather than
		/// append duplicates.
		/// </summary>
		private void SetSurroundModes()
		{
			List<string> avail = _instance.GetAvailableSurroundSoundModes();

			List<EUIObject> sources = new List<EUIObject>();
			foreach (var mode in avail)
			{
				sources.Add(new SurroundChoice(mode));
			}
			_surroundButtons.Source.Clear();
			_surroundButtons.Source.AddObjects(sources);
			Commit();
		}

		/// <summary>
		/// Returns early until a UI exists, because _ui is still null before then.
		/// </summary>
		private void setTileProperties()
		{
			if (!_uiCreated)
			{
				return;
			}

			_ui.Tile.Icon = _deviceState ? "icRemoteRegular" : "icRemoteRegular";
			_ui.Tile.Status = "";
		}


		/// <summary>
		/// Looks up the controls by their ids in the UI definition; an id missing from the
		/// definition leaves the field null.
		/// </summary>
		protected override void OnUICreated(EUIDefinition ui)
		{
			DBG.d("OnUICreated");
			_ui = ui;
            _currentModeLabel = ui["PresetTextDisplayTitleList"] as EUITextDisplay;
            _surroundButtons = ui["listButtonID"] as EUIListButton;
            // Must match the objects later added in SetSurroundModes, which are SurroundChoice
            // items.
            _surroundButtons.Source.SetMemberType(typeof(SurroundChoice));
		
			_uiCreated = true;
		}

		protected override void OnUIBound(EUIDefinition ui)
		{
			DBG.d("OnUIBound");

			// Each tap on a list button forwards its first parameter as the mode name.
			_surroundButtons.Action.OnCommand += delegate(object sender, EUICommandEventArgs<EUIListButton> e)
			{
				// Null when the command carries no parameters, and that null is passed on
				// unchanged.
				var param = e.Parameters.FirstOrDefault<String>();
				DBG.d(String.Format("_surroundButtons.Action.OnCommand : {0}", param));
				_instance.SetSurroundDecodingMode(param);

			};

			setTileProperties();
			Commit();
		}

		private void OnUIExists()
		{
			_uiCreated = true;
			setTileProperties();
		}
		#region digitial feedback proc
		/// <summary>
		/// Only the CONNECTED join is handled; every other digital type is ignored.
		/// </summary>
		private void OnDigitalFeedback(UInt16 type, UInt16 value)
		{
			switch (type)
			{
				case MaSeries.DigitalJoin.CONNECTED:
					DBG.i(String.Format("MaSeries.DigitalJoin.CONNECTED : {0}", value == 1));
					// A value of 1 means connected; any other value means disconnected. The mode
					// list is refreshed in both cases.
					Connected = value == 1;
					SetSurroundModes();
					break;

				default:
					break;
			}
		}
		#endregion
		#region analog feedback proc
		private void OnAnalogFeedback(UInt16 type, UInt16 value)
		{
		}
		#endregion

		#region string feedback proc
		/// <summary>
		/// Only SURROUND_MODE text is handled; it becomes the label and tile status text.
		/// </summary>
		private void OnStringFeedback(UInt16 type, SimplSharpString value)
		{
			switch (type)
			{
				case MaSeries.SerialJoin.SURROUND_MODE: // current surround mode
					UpdateSurroundLabel(value.ToString());
					break;
				default:
					break;
			}
		}
		#endregion

		#region string Array feedback proc
		private void OnStringArrayFeedback(ushort type, ushort idx, SimplSharpString value)
		{

		}
		#endregion


		/// <summary>
		/// Writes the label and the tile status together, so the home tile matches the detail view.
		/// </summary>
		private void UpdateSurroundLabel(String value)
        {
            DBG.d("_updateSurroundLabel Value :: " + value);

            _currentModeLabel.Line1Label = value;
            _ui.Tile.Status = value;
            Commit();
        }

        /// <summary>
        /// Every driver property write is rejected with Error, whatever the key.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
		{
			return new OperationResult(OperationResultCode.Error);
		}

		protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey,
		                                                              T value)
		{
			return new OperationResult(OperationResultCode.Error);
		}

		public override void Dispose()
		{
			DBG.d("HOME Dispose");
			// The amplifier link, if Initialize made one, is disposed before the base class is torn down.
			if (_instance != null)
			{
				_instance.Dispose();
			}
			base.Dispose();
		}

		#region iTCP
		/// <summary>
		/// Explicit ITcp implementation that returns the class's own Port value.
		/// </summary>
		int Crestron.RAD.Common.Interfaces.ITcp.Port
		{
			get
			{
				return Port;
			}
		}
		#endregion
	}
}
