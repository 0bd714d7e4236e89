/*
 * Tests the persisted connection's listener on a free loopback port with alarm updates off. It
 * must open once for repeated begins and free its port on stop, keep accepting after clients that
 * stall, reset or send data, and retry when its port is taken at start. Results are read from the
 * lines RecordingHost records.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXLAVO.Integriti.Integration.Interface;
using Xunit;

namespace MobotixPlugin.Tests
{
    public class PersistedConnectionTests
    {
        [Fact]
        public void ListenerOpensOnceAndStopFreesItsPort()
        {
            var host = new RecordingHost();
            IPluginDescription description = host.Describe();
            int port = RecordingHost.FreePort();
            DeviceInfo device = RecordingHost.Device(new MobotixCameraData { ReceivePort = port, EnableAlarmUpdate = false });

            description.BeginPersistedConnection(device);
            // A second begin for the same device must not open another listener, and the single
            // Comms confirmed line checked below proves that.
            description.BeginPersistedConnection(device);
            Assert.True(description.PersistedConnectionEnabled(device.Id));
            // Binding the same port fails while the plug-in's listener still holds it.
            Assert.Throws<SocketException>(() => new TcpListener(IPAddress.Any, port).Start());

            description.StopPersistedConnection(device.Id);
            Assert.False(description.PersistedConnectionEnabled(device.Id));
            // Binding succeeds only once stop has released the port.
            var rebound = new TcpListener(IPAddress.Any, port);
            rebound.Start();
            rebound.Stop();

            Assert.Single(host.Lines, line => line.Contains("Comms confirmed"));
            Assert.Single(host.Lines, line => line.Contains("Comms stopped"));
            Assert.DoesNotContain(host.Lines, line => line.Contains("Error"));
        }

        [Fact]
        public void ListenerGoesOnAfterAClientThatStallsOrResets()
        {
            var host = new RecordingHost();
            IPluginDescription description = host.Describe();
            int port = RecordingHost.FreePort();
            DeviceInfo device = RecordingHost.Device(new MobotixCameraData { ReceivePort = port, EnableAlarmUpdate = false });
            description.BeginPersistedConnection(device);

            using (var stalled = new TcpClient("127.0.0.1", port))
            {
                // Linger on with a zero timeout makes Close reset the connection instead of ending
                // it normally.
                new TcpClient("127.0.0.1", port) { LingerState = new LingerOption(true, 0) }.Close();
                using (var message = new TcpClient("127.0.0.1", port))
                    message.GetStream().Write(new byte[] { 65 }, 0, 1);

                // Each client ends in a logged error; the message's comes from the hidden strings.
                Assert.True(SpinWait.SpinUntil(() => host.Lines.Count(line => line.Contains("Error")) == 3, 15000));
                // TypeInitializationException messages contain the words type initializer, so this
                // finds the error logged for the one-byte message.
                Assert.Contains(host.Lines, line => line.Contains("type initializer"));
            }
            // The stalled client's error was counted while that client was still open, so the
            // listener ends such a client on its own. Stop runs after the using block has closed
            // it.
            description.StopPersistedConnection(device.Id);
        }

        [Fact]
        public void ListenerThatCannotStartIsRetried()
        {
            var host = new RecordingHost();
            IPluginDescription description = host.Describe();
            int port = RecordingHost.FreePort();
            DeviceInfo device = RecordingHost.Device(new MobotixCameraData { ReceivePort = port, EnableAlarmUpdate = false });
            var taken = new TcpListener(IPAddress.Any, port);
            taken.Start();

            // Begin runs while another listener holds the port, so its first start fails and logs
            // an error.
            description.BeginPersistedConnection(device);
            taken.Stop();

            Assert.Contains(host.Lines, line => line.Contains("Error"));
            Assert.True(description.PersistedConnectionEnabled(device.Id));
            // Freeing the port lets a later retry start the listener, which must log Comms
            // restored within 12 seconds.
            Assert.True(SpinWait.SpinUntil(() => host.Lines.Any(line => line.Contains("Comms restored")), 12000));
            description.StopPersistedConnection(device.Id);
        }
    }
}
