/*
 * Checks that dotted-path lookups on a parsed Element give a null element or empty lists when a
 * step is missing. It also checks that GetValueAsUInt16 gives null for values outside 0 to 65535.
 */
using Janus.Xml;
using Xunit;

namespace Janus.Tests
{
    public class ElementTests
    {
        [Fact]
        public void MissingPathsAndOutOfRangeNumbersGiveEmptyOrNull()
        {
            var root = Element.Parse("<r><b>1</b><a><n>70000</n><m>-1</m><u>65535</u></a></r>");
            Assert.True(root.GetElement("x.b").IsNull());  // b under the root is not x.b
            Assert.Empty(root.GetElement("x").GetElementList("b"));
            Assert.Empty(root.GetElement("x").GetElementList());
            // 70000 is above 65535 and -1 is below 0, so both give null, while 65535 itself is
            // accepted.
            Assert.Null(root.GetElement("a.n").GetValueAsUInt16());
            Assert.Null(root.GetElement("a.m").GetValueAsUInt16());
            Assert.Equal((ushort)65535, root.GetElement("a.u").GetValueAsUInt16());
        }
    }
}
