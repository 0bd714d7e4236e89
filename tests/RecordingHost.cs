using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using IXLAVO.Integriti.Integration.Interface;
using Xunit;

// The plug-in keeps its host interface in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobotixPlugin.Tests
{
    /// <summary>
    /// The host's part in the tests: records each call the plug-in makes on it as one line.
    /// </summary>
    public class RecordingHost : IHostInterface, ISystemInterface, IViewerNotification
    {
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        public void Log(LogLevel level, string text) { Lines.Enqueue($"Log {level} {text}"); }
        public void RaiseAlarm(Guid deviceId, string detail, string alarmType, string message, Transitions transition, DateTimeOffset time) { Lines.Enqueue($"RaiseAlarm {alarmType} {message}"); }
        public void LogIgnoredAlarm(Guid deviceId, string alarmType) { Lines.Enqueue($"LogIgnoredAlarm {alarmType}"); }
        public void LogEvent(LogLevel level, string text, DeviceInfo device, string detail, Transitions transition, Levels eventLevel, DateTimeOffset time) { Lines.Enqueue($"LogEvent {text}"); }
        public void SetDeviceState(Guid deviceId, InterfaceTypes.DeviceState state, string summary) { Lines.Enqueue($"SetDeviceState {state} {summary}"); }
        public void WriteToMonitorPoints(DeviceInfo device, string title, string text) { Lines.Enqueue($"WriteToMonitorPoints {title} {text}"); }
        public void SendIntegritiCameraSelectedCommand() { Lines.Enqueue("selected"); }
        public void SendIntegritiCameraShowFullscreenCommand() { Lines.Enqueue("fullscreen"); }

        /// <summary>
        /// The description as the host gets it from MobotixPluginHost, initialised with this host.
        /// </summary>
        public IPluginDescription Describe()
        {
            IPluginDescription description = new MobotixPluginHost().GetPluginDescriptors()[0];
            description.Initialise(this, this);
            return description;
        }

        public static DeviceInfo Device(MobotixCameraData data)
        {
            data.IpAddress = "127.0.0.1";
            return new DeviceInfo { Id = Guid.NewGuid(), Name = "Camera", DeviceData = IntegrationSerializeHelper.SerializeItem(data) };
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
