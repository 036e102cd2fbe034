/*
 * Checks through xUnit how StringHelpers.RangeToList turns comma and dash range text into a list
 * of ints, and how JStrings.FormatSecondsAsHMMSS formats seconds.
 */
using System;
using Janus.Utils;
using Xunit;

namespace Janus.Tests
{
    public class StringHelpersTests
    {
        [Theory]
        [InlineData(null, new int[0])]
        [InlineData("7", new[] { 7 })]
        [InlineData("1-3", new[] { 1, 2, 3 })]
        [InlineData("2,5-7", new[] { 2, 5, 6, 7 })]
        [InlineData("1, 10", new[] { 1, 10 })]
        [InlineData("5-2", new int[0])]           // reversed range adds nothing
        [InlineData("-3,1--2,4", new[] { 4 })]    // malformed ranges are skipped
        [InlineData("3,3,4,3", new[] { 3, 4 })]   // duplicates are dropped
        public void RangeToList(string text, int[] expected)
        {
            Assert.Equal(expected, StringHelpers.RangeToList(text));
        }

        [Fact]
        public void HoursIncludeWholeDays()
        {
            // 90004 seconds is 25 × 3600 plus 4, so the hours field keeps counting past 24 and
            // does not roll over into days.
            Assert.Equal("25:00:04", JStrings.FormatSecondsAsHMMSS(90004));
        }

        [Fact]
        public void RangeToListRejectsText()
        {
            // A non-numeric entry throws, where a malformed range is only skipped.
            Assert.Throws<FormatException>(() => StringHelpers.RangeToList("1,a"));
        }
    }
}
