/*
 * Streams alarm lines from a camera over a long-lived HTTP POST and turns each line into a host
 * alarm. Start sends the request on the caller's thread and hands the open response to a
 * background thread running AlarmUpdate, which reads lines until the stream ends or stopRequested
 * is set. ProcessAlarmLine splits each line on ';', builds a message and an alarm type, and drops
 * types not in ValidAlarmTypes. For the rest it raises a host alarm with a transition from
 * GetTransition. MobotixCameraData carries a camera's settings, and BaseCommand names the command
 * types XML serialization can meet.
 */
using IXLAVO.Integration.Util;
using IXLAVO.Integriti.Integration.Interface;
using System.ComponentModel;
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
namespace MobotixPlugin { public class MobotixAlarmUpdateListener
    { private MobotixPlugin.PluginDescription.MobotixPersistedConnection.MobotixConnectionDetails connectionDetails; private Thread listenerThread; private volatile bool stopRequested; public MobotixAlarmUpdateListener(MobotixPlugin.PluginDescription.MobotixPersistedConnection.MobotixConnectionDetails details) { connectionDetails = details; }

        /// <summary>
        /// A Timeout and ReadWriteTimeout of -1 mean no timeout, so the response stream can stay open
        /// indefinitely for the alarm feed. The request and response happen on the caller's thread,
        /// so connection or auth failures throw from Start. Only the open response is handed to the
        /// background thread, which will not keep the process alive.
        /// </summary>
        public void Start() { string url = DataCodec.StringTable.ReadString(1) + connectionDetails.LoginDetails.IpAddress + DataCodec.StringTable.ReadString(16); string body = DataCodec.StringTable.ReadString(53); var bodyBytes = Encoding.UTF8.GetBytes(body); HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url); request.Method = DataCodec.StringTable.ReadString(90); request.KeepAlive = true; request.Timeout = -1; request.ReadWriteTimeout = -1; request.ContentType = DataCodec.StringTable.ReadString(99); request.ContentLength = bodyBytes.Length; CredentialCache credentials = new CredentialCache(); credentials.Add(new Uri(url), DataCodec.StringTable.ReadString(166), new NetworkCredential(connectionDetails.LoginDetails.Username, connectionDetails.LoginDetails.Password)); request.Credentials = credentials; using (var requestStream = request.GetRequestStream()) { requestStream.Write(bodyBytes, 0, bodyBytes.Length); } HttpWebResponse response = (HttpWebResponse)request.GetResponse(); listenerThread = new Thread(new ParameterizedThreadStart(AlarmUpdate)); listenerThread.IsBackground = true; stopRequested = false; listenerThread.Start(response); }

        /// <summary>
        /// Stop only sets the flag and drops the thread reference. The reader thread checks the
        /// flag after its current ReadLine returns, so on a quiet stream it stays blocked until the
        /// next line arrives or the camera closes the stream. The thread is not joined, and its
        /// finally block closes the response.
        /// </summary>
        public void Stop() { stopRequested = true; listenerThread = null; }

        /// <summary>
        /// ReadLine returning null means the camera closed the stream, which ends the loop. Blank
        /// lines carry nothing and are skipped. A failed read or line is logged and ends the feed.
        /// </summary>
        public void AlarmUpdate(Object data) { HttpWebResponse response = (HttpWebResponse)data; Stream responseStream = response.GetResponseStream(); StreamReader reader = new StreamReader(responseStream); try { while (!stopRequested) { string line = reader.ReadLine(); if (line == null) { break; } if (!line.Equals("")) { ProcessAlarmLine(line); } } } catch (Exception ex) { connectionDetails.Logging.LogError(connectionDetails.DeviceInfo, ex); } finally { reader.Close(); responseStream.Close(); response.Close(); } }

        /// <summary>
        /// Each part is matched with Contains, and its value is the part with the first
        /// marker-length characters removed. Two kinds of part append a translated label plus that
        /// value to the message. A third kind sets the alarm type, and a later match overwrites an
        /// earlier one. When the message is empty or whitespace, the raw line is sent in its place.
        /// </summary>
        private void ProcessAlarmLine(String line) { string[] parts = line.Split(new char[] { ';' }); MobotixAlarmType alarmType = MobotixAlarmType.Unknown; string message = ""; foreach (var part in parts) { if (part.Contains(DataCodec.StringTable.ReadString(177))) { message += DataCodec.TextResources.Translate(DataCodec.StringTable.ReadString(188)) + part.Substring(DataCodec.StringTable.ReadString(177).Length); } else if (part.Contains(DataCodec.StringTable.ReadString(203))) { message += DataCodec.TextResources.Translate(DataCodec.StringTable.ReadString(214)) + part.Substring(DataCodec.StringTable.ReadString(203).Length); } else if (part.Contains(DataCodec.StringTable.ReadString(229))) { alarmType = ParseAlarmType(part.Substring(DataCodec.StringTable.ReadString(229).Length)); } } if (!connectionDetails.ValidAlarmTypes.Contains(alarmType)) { connectionDetails.Logging.HostInterface.LogIgnoredAlarm(connectionDetails.Id, alarmType.GetEnumDescription()); return; } connectionDetails.Logging.HostInterface.RaiseAlarm(connectionDetails.Id, null, alarmType.GetEnumDescription(), string.IsNullOrWhiteSpace(message) ? line : message, GetTransition(alarmType), DateTimeOffset.Now);
        }

        /// <summary>
        /// Compares the value exactly and case-sensitively against nine table entries.
        /// VideoMotionWindow and VideoMotionWindow2 are separate results. Any other value,
        /// including an empty string, gives Unknown, which ProcessAlarmLine then checks against
        /// ValidAlarmTypes like any other type.
        /// </summary>
        private MobotixAlarmType ParseAlarmType(String value) { if (value == DataCodec.StringTable.ReadString(244)) { return MobotixAlarmType.PassiveIRDetector; } if (value == DataCodec.StringTable.ReadString(249)) { return MobotixAlarmType.VideoMotionWindow; } if (value == DataCodec.StringTable.ReadString(254)) { return MobotixAlarmType.VideoMotionWindow2; } if (value == DataCodec.StringTable.ReadString(261)) { return MobotixAlarmType.MicrophoneNoiseDetection; } if (value == DataCodec.StringTable.ReadString(266)) { return MobotixAlarmType.PeriodicEvent; } if (value == DataCodec.StringTable.ReadString(271)) { return MobotixAlarmType.UserClick; } if (value == DataCodec.StringTable.ReadString(276)) { return MobotixAlarmType.RecordingBegin; } if (value == DataCodec.StringTable.ReadString(281)) { return MobotixAlarmType.RecordingEnd; } if (value == DataCodec.StringTable.ReadString(286)) { return MobotixAlarmType.RecordingHistoryImage; } return MobotixAlarmType.Unknown;
        }

        /// <summary>
        /// Both video motion window types share one Transitions value. PeriodicEvent, UserClick,
        /// RecordingHistoryImage and Unknown have no case and fall to the default.
        /// </summary>
        private Transitions GetTransition(MobotixAlarmType alarmType) { switch (alarmType) { case MobotixAlarmType.MicrophoneNoiseDetection: return (Transitions)4031; case MobotixAlarmType.PassiveIRDetector: return (Transitions)4029; case MobotixAlarmType.RecordingBegin: return (Transitions)4017; case MobotixAlarmType.RecordingEnd: return (Transitions)4018; case MobotixAlarmType.VideoMotionWindow: case MobotixAlarmType.VideoMotionWindow2: return (Transitions)4007; default: return (Transitions)4002; } }
    }

    /// <summary>
    /// New cameras default to port 80 for viewing and 8000 for sending and receiving, with all
    /// three feature flags on. ValidAlarms starts as every MobotixAlarmType name joined by commas,
    /// so every type begins selected.
    /// </summary>
    public class MobotixCameraData : ServerConnectionDetailsBase
    { public MobotixCameraData() : base() { Port = 80; SendPort = 8000; ReceivePort = 8000; EnableIPNotify = true; SetStatusOnIPNotify = true; EnableAlarmUpdate = true; ValidAlarms = String.Join(",", Enum.GetNames(typeof(MobotixAlarmType))); }

        [Integriti("Connection")]
        [Name("Connection Port")]
        [Description("The Port used to connect to the Camera for viewing footage. This is 80 by default.\r\nThis port should be configured in the Integriti Integration Server and any Integriti Client Machine's firewalls to allow it to be used.")] public int Port { get; set; }

        /// <summary>
        /// Username has no storage of its own. Reads and writes go to the base class's Name, so
        /// changing either one changes both.
        /// </summary>
        public string Username { get { return base.Name; } set { base.Name = value; } }

        [Description("The Port used to connect to the Camera for sending commands. This is 8000 by default.\r\nThis port should be configured in the Integriti Integration Server's firewall to allow it to be used.")]
        [Name("Send Port")]
        [Integriti("Monitoring")] public int SendPort { get; set; }

        [Integriti("Monitoring")]
        [Name("IP Notify Receive Port")]
        [Description("The Port used to connect to the Camera for receiving IP notify events. This is 8000 by default.\r\nThis port should be configured in the Integriti Integration Server's firewall to allow it to be used.")] public int ReceivePort { get; set; }

        [Name("Enable Alarm Update")]
        [Integriti("Monitoring")]
        [Description("Set to true to enable receiving of alarms from the camera's Alarm Update feature.\r\nAlarms will only be received when 'Maintain Persisted Connection' is selected.")] public bool EnableAlarmUpdate { get; set; }

        /// <summary>
        /// ValidAlarms is kept as a comma-separated string of enum names, the same format the
        /// constructor writes.
        /// </summary>
        [Description("Allows the types of Alarms received from the Server to be filtered based on event type.\r\nSelect the alarm types to be monitored from the dropdown list.")]
        [Name("Valid Alarms")]
        [EnumList(typeof(MobotixAlarmType))]
        [Integriti("Monitoring")] public string ValidAlarms { get; set; }

        [Name("Enable IP Notify")]
        [Description("Set to true to enable receiving of events from the camera's IP Notify feature.\r\nEvents will only be received when 'Maintain Persisted Connection' is selected.")]
        [Integriti("Monitoring")] public bool EnableIPNotify { get; set; }

        [Integriti("Monitoring")]
        [Name("Set Summary Text On IP Notify")]
        [Description("Set to true to update the camera's status and summary text when an IP Notify message is received from the camera.")] public bool SetStatusOnIPNotify { get; set; } }

    /// <summary>
    /// XmlInclude lets XmlSerializer handle a BaseCommand-typed value that holds either listed
    /// subclass. Any further command subclass needs its own XmlInclude here to serialize through
    /// that base type.
    /// </summary>
    [XmlInclude(typeof(MobotixSetOutputCommand))]
    [XmlInclude(typeof(MobotixEventCommand))]
    public class BaseCommand
    { }
}
