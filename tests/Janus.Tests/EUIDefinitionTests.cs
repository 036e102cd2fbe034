/*
 * Loads a UI definition from a temporary driver folder through a test extension device, then
 * checks the controls it builds, the commits it raises and how commands and property sets are
 * routed. The XML names host properties (Status, Items, Level) and command actions (go, pick) that
 * the tests then drive through ExecuteCommand and SetPropertyValue. OnUICreated runs before
 * binding, so changes made there show up in the first commit. Each test loads its own copy, so
 * commits never carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Janus.ExtensionUI;
using Xunit;

namespace Janus.Tests
{
    public class EUIDefinitionTests
    {
        /// <summary>
        /// A leading '#' on the icon, title and label attributes is read as literal text with the
        /// '#' dropped, so '#Go' becomes the label "Go".
        /// </summary>
        private const string XML = @"<uidefinition>
  <tile icon='#icon' status='Status' />
  <layout id='main' title='#Main'><controls>
    <controlgroup><button id='btn' label='#Go' action='go' /></controlgroup>
    <listbutton id='list' source='Items' action='pick' />
    <toggleslider_ushort id='ts' slidervalue='Level' />
  </controls></layout>
</uidefinition>";

        /// <summary>
        /// The list's member type, set in OnUICreated; the first commit describes it as a class
        /// with a single String field, Name.
        /// </summary>
        public class Item : EUIObject
        {
            public string Name;
            public Item(string name) { Name = name; }
        }

        private class TestExtension : EUIExtensionDevice
        {
            public List<ExtensionCommitEventArgs> Commits = new List<ExtensionCommitEventArgs>();
            public EUIDefinition Ui { get { return UI; } }

            public TestExtension(string folder)
            {
                // Subscribed in the constructor so the commit raised during Load is recorded too.
                Committed += (s, e) => Commits.Add(e);
                DriverPath = folder;
            }

            public TestExtension Load() { BindToUI(); return this; }

            protected override void OnUICreated(EUIDefinition ui)
            {
                ((EUIListButton)ui["list"]).Source.SetMemberType(typeof(Item));
                ui.Tile.Status = "Ready";  // before Bind: goes into the property Bind makes
            }
        }

        /// <summary>
        /// Each call gets its own GUID-named folder, so tests never read each other's files.
        /// </summary>
        private static TestExtension Load(string xml)
        {
            var dir = Path.Combine(Path.GetTempPath(), "euitest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "uidefinitions"));
            File.WriteAllText(Path.Combine(dir, "uidefinitions", "ui.xml"), xml);
            // The folder is deleted as soon as Load returns, so the definition must be read
            // completely during BindToUI.
            try { return new TestExtension(dir).Load(); }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void DefinitionLoadsBindsAndDispatchesCommands()
        {
            var ext = Load(XML);
            var list = (EUIListButton)ext.Ui["list"];
            var button = Assert.IsType<EUIButton>(ext.Ui["btn"]);
            Assert.Equal("Go", (string)button.Label);
            Assert.Equal("icon", (string)ext.Ui.Tile.Icon);
            // Loading raises exactly one commit, which carries both the Item schema and the Status
            // value written in OnUICreated.
            Assert.Contains("class Item { Name: String }", ext.Commits.Single().ToString());
            Assert.Contains("Status = \"Ready\"", ext.Commits.Single().ToString());

            EUIListButton source = null;
            string[] got = null;
            list.Action.OnCommand += (s, e) => { source = e.Source; got = e.Parameters; };
            list.Source.AddObjects(new List<EUIObject> { new Item("A"), new Item("B") });
            // "pick" is the list button's action, so its handler gets the list as the source and
            // the extra argument "B" as its parameters.
            Assert.Equal(OperationResultCode.Success, ext.ExecuteCommand("pick", "B").Code);
            Assert.Same(list, source);
            Assert.Equal(new[] { "B" }, got);
            // The handled command commits, and the list goes to the host with its objects.
            Assert.Contains("Items = [obj1 { Name = \"A\" }, obj2 { Name = \"B\" }]", ext.Commits.Last().ToString());

            // A handler's error message makes the command fail.
            button.Action.OnCommand += (s, e) => e.ErrorMessages.Add("refused");
            // The button's action "go" takes no parameters; one error message in the handler turns
            // the result into Error, with that text as its message.
            var r = ext.ExecuteCommand("go");
            Assert.Equal(OperationResultCode.Error, r.Code);
            Assert.Equal("refused", r.Message);
        }

        [Fact]
        public void UnknownCommandGivesNull()
        {
            var ext = Load(XML);
            // No control declares the action "nope", so the definition has nothing to dispatch it
            // to.
            Assert.Null(ext.Ui.DispatchCommand("nope", new string[0]));
            // The device reports success for it and commits nothing.
            Assert.Equal(OperationResultCode.Success, ext.ExecuteCommand("nope").Code);
            // The only commit is the one from loading.
            Assert.Single(ext.Commits);
        }

        [Fact]
        public void PropertySetReachesAttributeAndOnChanged()
        {
            var ext = Load(XML);
            var slider = (EUIToggleSlider<ushort>)ext.Ui["ts"];
            string changed = null;
            ext.Ui.Tile.Status.OnChanged += (s, e) => changed = e.Value;

            // The host key "Status" comes from the tile's status attribute; setting it fires
            // OnChanged with the new text and commits.
            Assert.Equal(OperationResultCode.Success, ext.SetPropertyValue("Status", "Online").Code);
            Assert.Equal("Online", changed);
            Assert.Equal("Online", (string)ext.Ui.Tile.Status);
            Assert.Contains("Status = \"Online\"", ext.Commits.Last().ToString());

            // The host's int reaches the ushort slider; text that is no number is an error.
            Assert.Equal(OperationResultCode.Success, ext.SetPropertyValue("Level", 42).Code);
            Assert.Equal((ushort)42, (ushort)slider.SliderValue);
            // "loud" cannot be read as a ushort, so the set is refused.
            Assert.Equal(OperationResultCode.Error, ext.SetPropertyValue("Level", "loud").Code);
            // A key that no control binds has no handler, so the definition returns null.
            Assert.Null(ext.Ui.OnPropertySet("nokey", 1));

            // Code writing a bound attribute changes its property.
            ext.Ui.Tile.Status = "Away";
            Assert.Equal("Away", (string)ext.Ui.Tile.Status);
        }

    }
}
