using System;
using System.Collections.Generic;
using IXLAVO.Integration.Util;
using IXLAVO.Integriti.Integration.Interface;
using MobotixPlugin;
using MobotixPlugin.PluginDescription;
using static MobotixPlugin.PluginDescription.MobotixPersistedConnection;
namespace DataCodec {
    internal static class SingletonHolder44 { internal static MobotixCameraData Invoke(MobotixConnectionDetails details) { return details.LoginDetails; } }
    internal static class SingletonHolder01 { internal static List<MobotixAlarmType> Invoke(MobotixConnectionDetails details) { return details.ValidAlarmTypes; } }
    internal static class AddressGetter { internal static string Invoke(MobotixCameraData camera) { return camera.IpAddress; } }
    internal static class UsernameGetter { internal static string Invoke(MobotixCameraData camera) { return camera.Username; } }
    internal static class SingletonHolder26 { internal static string Invoke(MobotixCameraData camera) { return camera.Password; } }
    internal static class SingletonHolder31 { internal static bool Invoke(MobotixCameraData camera) { return camera.SetStatusOnIPNotify; } }
    internal static class NotifyPortAccessor { internal static int Invoke(MobotixCameraData camera) { return camera.ReceivePort; } }
    internal static class DeviceIdGetter { internal static Guid Invoke(MobotixConnectionDetails details) { return details.Id; } }
    internal static class DeviceAccessor { internal static DeviceInfo Invoke(MobotixConnectionDetails details) { return details.DeviceInfo; } }
    internal static class NameAccessor { internal static string Invoke(DeviceInfo device) { return device.Name; } }
    internal static class IdAccessor { internal static Guid Invoke(DeviceInfo device) { return device.Id; } }
    internal static class PluginGetter { internal static IHostInterface Invoke(MobotixConnectionDetails details) { return details.Logging.HostInterface; } }
    internal static class HostAccessor { internal static IHostInterface Invoke(MobotixConnectionDetails details) { return details.Logging.HostInterface; } }
    internal static class AlarmRaiser { internal static void Invoke(IHostInterface host, Guid deviceId, string detail, string alarmType, string message, Transitions transition, DateTimeOffset time) { host.RaiseAlarm(deviceId, detail, alarmType, message, transition, time); } }
    internal static class IgnoredAlarmLogger { internal static void Invoke(IHostInterface host, Guid deviceId, string alarmType) { host.LogIgnoredAlarm(deviceId, alarmType); } }
    internal static class EventLogger { internal static void Invoke(IHostInterface host, LogLevel level, string text, DeviceInfo device, string detail, Transitions transition, Levels eventLevel, DateTimeOffset time) { host.LogEvent(level, text, device, detail, transition, eventLevel, time); } }
    internal static class SingletonHolder11 { internal static void Invoke(IHostInterface host, Guid deviceId, InterfaceTypes.DeviceState state, string summary) { host.SetDeviceState(deviceId, state, summary); } }
    internal static class SingletonHolder15 { internal static void Invoke(LoggingOracle logging, LogLevel level, string text) { logging.Log(level, text); } }
    internal static class Formatter { internal static string Format(string format, object[] args) { return string.Format(format, args); } }
    internal static class EnumText { internal static string GetDescription(Enum value) { return value.GetEnumDescription(); } }
    internal static class TextResources { internal static string Translate(string text) { return text; } }
    internal static class DescriptionFactory { internal static IPluginDescription Create() { return new Plugin(); } }
}
