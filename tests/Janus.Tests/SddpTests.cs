using System;
using System.Threading;
using System.Threading.Tasks;
using Janus.Discovery;
using ReceiverStandIn;
using Xunit;

namespace Janus.Tests
{
    /// <summary>
    /// SDDP discovery against the receiver stand-in's responder on 127.0.0.2:1902.
    /// </summary>
    [Collection("Sddp")]
    public class SddpTests
    {
        private const string ADDRESS = "127.0.0.2";

        /// <summary>
        /// TrySetResult keeps only the first device reported, so later or repeated events cannot
        /// throw.
        /// </summary>
        private static void _run(Action<SddpResponder, SDDPDiscoverer, TaskCompletionSource<SDDPDevice>, TaskCompletionSource<SDDPDevice>> body, params string[] types)
        {
            var found = new TaskCompletionSource<SDDPDevice>();
            var offline = new TaskCompletionSource<SDDPDevice>();
            using (var responder = new SddpResponder(ADDRESS))
            {
                responder.Start();
                // Searches the loopback address only, so no other device on the network can
                // answer.
                var discoverer = new SDDPDiscoverer { SearchAddress = ADDRESS };
                discoverer.DeviceDiscovered += (d, device) => found.TrySetResult(device);
                discoverer.DeviceOffline += (d, device) => offline.TrySetResult(device);
                discoverer.StartDiscovery(types);
                try
                {
                    body(responder, discoverer, found, offline);
                }
                finally
                {
                    discoverer.StopDiscovery();
                }
            }
        }

        [Fact]
        public void SearchFindsTheStandInAndParsesItsHeaders()
        {
            _run((responder, discoverer, found, offline) =>
            {
                Assert.True(found.Task.Wait(10000));
                SDDPDevice device = found.Task.Result;
                Assert.Equal(ADDRESS, device.Ip);
                // The header value is quoted with escaped inner quotes; the parsed name has the
                // outer quotes removed and the inner ones unescaped.
                Assert.Equal("receiver \"stand-in\"", device.HostName);  // quoted, with escaped quotes
                Assert.Equal(1800u, device.MaxAge);
                Assert.Equal("standin:receiver", device.ProductType);
                Assert.Equal("receiver_standin", device.Driver);
                Assert.Equal("http://127.0.0.2/", device.ConfigURL);
            }, "standin");
        }

        [Fact]
        public void TypeFilterDropsOtherDevicesAndNewTypesRestartTheSearch()
        {
            _run((responder, discoverer, found, offline) =>
            {
                // The responder has answered, but its type matches neither "other" nor "more", so
                // nothing may be reported.
                Assert.True(SpinWait.SpinUntil(() => responder.Answered > 0, 10000));
                Assert.False(found.Task.Wait(500));
                discoverer.StartDiscovery("standin");  // fewer types than the search has stepped through
                Assert.True(found.Task.Wait(10000));
            }, "other", "more");
        }

        [Fact]
        public void NotifyOfflineRaisesDeviceOffline()
        {
            _run((responder, discoverer, found, offline) =>
            {
                Assert.True(found.Task.Wait(10000));
                responder.Stop();
                // Stopping the responder must lead to DeviceOffline for the same product type that
                // was found.
                Assert.True(offline.Task.Wait(10000));
                Assert.Equal("standin:receiver", offline.Task.Result.ProductType);
            });  // no types: StartDiscovery() searches for all
        }
    }
}
