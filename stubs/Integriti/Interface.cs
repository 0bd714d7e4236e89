// Stand-in for the integration server's plug-in SDK (IXLAVO.Integriti.Integration.Interface): the
// server that loads this plug-in is not here, so this holds only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace IXLAVO.Integriti.Integration.Interface
{
    public enum LogLevel { Debug, Internal, Info, ConnectionOpenResult, Warning, Error }

    public interface IPluginHost
    {
        List<IPluginDescription> GetPluginDescriptors();
    }

    public interface IPluginDescription
    {
        void Initialise(IHostInterface hostInterface, ISystemInterface systemInterface);
        bool InvokeCommand(DeviceInfo deviceInfo, int commandType, string commandData);
        void BeginPersistedConnection(DeviceInfo deviceInfo);
        void StopPersistedConnection(Guid deviceId);
        bool PersistedConnectionEnabled(Guid deviceId);
        IDeviceViewer CreateViewer(DeviceInfo deviceInfo);
    }

    /// <summary>
    /// What the host offers the plug-in: its log, alarms, events and device states.
    /// </summary>
    public interface IHostInterface
    {
        void Log(LogLevel level, string text);
        void RaiseAlarm(Guid deviceId, string detail, string alarmType, string message, Transitions transition, DateTimeOffset time);
        void LogIgnoredAlarm(Guid deviceId, string alarmType);
        void LogEvent(LogLevel level, string text, DeviceInfo device, string detail, Transitions transition, Levels eventLevel, DateTimeOffset time);
        void SetDeviceState(Guid deviceId, InterfaceTypes.DeviceState state, string summary);
    }

    /// <summary>
    /// The host's system, which shows command results on its monitor points.
    /// </summary>
    public interface ISystemInterface
    {
        void WriteToMonitorPoints(DeviceInfo device, string title, string text);
    }

    public class DeviceInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The device's settings as XML.
        /// </summary>
        public string DeviceData { get; set; }
    }

    public class ServerConnectionDetailsBase
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public string IpAddress { get; set; }
        public string LoggingOptions { get; set; }
    }

    public static class IntegrationSerializeHelper
    {
        public static string SerializeItem<T>(T item)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, item);
            return writer.ToString();
        }

        public static T DeserializeItem<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }

    public class InterfaceTypes
    {
        public enum DeviceType { Camera }

        public enum DeviceState { Met }
    }

    public enum Transitions { DeviceStateChanged }

    public enum Levels { Warning }

    public interface IViewerNotification
    {
        void SendIntegritiCameraSelectedCommand();
        void SendIntegritiCameraShowFullscreenCommand();
    }

    public interface IDeviceViewer
    {
        bool InitialiseUI(Control parentPanel, IViewerNotification notifier);
    }

    public interface IDeviceConnection
    {
        bool Connect(bool wait);
        bool IsConnected();
        void DestroyConnection();
    }

    public interface ICCTVVideoViewer
    {
        void SendLiveCommand();
    }

    public interface ICCTVPlaybackControl
    {
        void GotoPlaybackTime(DateTime time, bool startPlayback);
        void SendPlaybackCommand(PlaybackCommand command);
        PlaybackCommand GetPlaybackMode();
    }

    public interface ICCTVPtzControl
    {
        void SendPtzCommand(PtzCommand command, int argument);
        void GotoPtzPreset(int preset);
    }

    public interface ICCTVAudioControl
    {
        void SendAudioCommand(AudioCommand command, int argument);
    }

    public enum PlaybackCommand { Stop, Show, Pause, Rewind, FastForward, FastRewind, Previous, Next, FireEventMotion }

    public enum PtzCommand { Left, Right, Up, Down, DiagonalUpLeft, DiagonalUpRight, DiagonalDownLeft, DiagonalDownRight, ZoomIn, ZoomOut, HomePosition }

    public enum AudioCommand { EnableAmbientAudio, DisableAmbientAudio, EnableTwoWayAudio }
}
