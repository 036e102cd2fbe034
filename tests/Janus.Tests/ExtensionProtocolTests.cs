/*
 * Checks that each SetUserAttribute overload raises UserAttributeChanged with the id and only the
 * value field of its own type filled. The other fields stay at null, false or 0.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using ExtensionSolution;
using Xunit;

namespace Janus.Tests
{
    public class ExtensionProtocolTests
    {
        [Fact]
        public void SetUserAttribute_EachOverloadRaisedWithItsOwnField()
        {
            var protocol = new ExtensionProtocol(new TcpTransport(), 1);
            UserAttributesEventArgs got = null;
            protocol.UserAttributeChanged += (s, e) => got = e;

            protocol.SetUserAttribute("s", "debug on");
            // The tuple compares all four fields at once, so a value left in the wrong field would
            // fail the test.
            Assert.Equal(("s", "debug on", false, (ushort)0), (got.attributeId, got.stringAttributeValue, got.boolAttributeValue, got.intAttributeValue));
            protocol.SetUserAttribute("b", true);
            Assert.Equal(("b", null, true, (ushort)0), (got.attributeId, got.stringAttributeValue, got.boolAttributeValue, got.intAttributeValue));
            protocol.SetUserAttribute("u", (ushort)7);
            Assert.Equal(("u", null, false, (ushort)7), (got.attributeId, got.stringAttributeValue, got.boolAttributeValue, got.intAttributeValue));
        }
    }
}
