using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXLAVO.Integriti.Integration.Interface;
using Xunit;

namespace MobotixPlugin.Tests
{
    /// <summary>
    /// No client ever connects to the listener: a received IP Notify message reaches the hidden
    /// strings and ends the process.
    /// </summary>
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
            description.BeginPersistedConnection(device);
            Assert.True(description.PersistedConnectionEnabled(device.Id));
            Assert.Throws<SocketException>(() => new TcpListener(IPAddress.Any, port).Start());

            description.StopPersistedConnection(device.Id);
            Assert.False(description.PersistedConnectionEnabled(device.Id));
            var rebound = new TcpListener(IPAddress.Any, port);
            rebound.Start();
            rebound.Stop();

            Assert.Single(host.Lines, line => line.Contains("Comms confirmed"));
            Assert.Single(host.Lines, line => line.Contains("Comms stopped"));
            Assert.DoesNotContain(host.Lines, line => line.Contains("Error"));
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

            description.BeginPersistedConnection(device);
            taken.Stop();

            Assert.Contains(host.Lines, line => line.Contains("Error"));
            Assert.True(description.PersistedConnectionEnabled(device.Id));
            Assert.True(SpinWait.SpinUntil(() => host.Lines.Any(line => line.Contains("Comms restored")), 12000));
            description.StopPersistedConnection(device.Id);
        }
    }
}
