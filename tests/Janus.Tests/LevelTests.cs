/*
 * Checks Maths.Scale as a plain linear map, and LevelHandler's clamping, percent setting and
 * feedback throttling. Requested levels go out through onOutputLevelChange. Feedback from
 * UpdateLevelToActualValue is held back while the throttle timer runs.
 */
using System.Collections.Generic;
using System.Threading;
using Janus.Components;
using Janus.Utils;
using Xunit;

namespace Janus.Tests
{
    public class LevelTests
    {
        [Theory]
        [InlineData(50, 0, 100, -80, 10, -35)]     // percent to dB
        [InlineData(-35, -80, 10, 0, 100, 50)]     // and back
        [InlineData(150, 0, 100, 0, 10, 15)]       // no clamp
        public void ScaleIsLinear(double v, double inMin, double inMax, double outMin, double outMax, double expected)
        {
            // Compared to 6 decimal places. For example, 50 in 0..100 is halfway, so the result is
            // -80 + 0.5 × 90 = -35, and 150 maps to 15 without clamping.
            Assert.Equal(expected, Maths.Scale(v, inMin, inMax, outMin, outMax), 6);
        }

        [Fact]
        public void LevelClampsToRange()
        {
            var sent = new List<float>();
            // FeedbackExpected is false, so each set goes straight out without waiting for
            // feedback.
            using (var level = new LevelHandler(-80, 10) { FeedbackExpected = false })
            {
                level.onOutputLevelChange = v => sent.Add(v);
                level.Level = 20;
                level.Level = -100;
                level.SetPercentLevel = 50;
                // 20 is clamped to the top of 10, -100 to the bottom of -80, and 50 percent of
                // -80..10 gives -35.
                Assert.Equal(new float[] { 10, -80, -35 }, sent);
                Assert.Equal(50, level.PercentLevel);
            }
        }

        [Fact]
        public void ThrottleHoldsFeedbackUntilTimerFires()
        {
            var feedback = new List<float>();
            using (var level = new LevelHandler(0, 100) { LevelUpdateThrottleTime = 1000 })
            {
                level.onOutputLevelChange = v => { };
                level.onFeedbackLevelChange = v => { lock (feedback) feedback.Add(v); };
                level.Level = 40;
                // Both feedback values arrive inside the 1000 ms throttle, so they are held and
                // the level still shows the request.
                level.UpdateLevelToActualValue(30);
                level.UpdateLevelToActualValue(35);
                Assert.Equal(40, level.Level);             // the request, while throttled
                Assert.Equal(new float[] { 40 }, feedback);
                // Waits up to 3 seconds for the throttle timer to release the last held value.
                for (int i = 0; i < 300 && level.Level != 35; i++) Thread.Sleep(10);
                Assert.Equal(35, level.Level);             // the last held feedback
                lock (feedback) Assert.Equal(new float[] { 40, 35 }, feedback);
            }
        }
    }
}
