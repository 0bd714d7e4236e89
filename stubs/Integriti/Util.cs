// Stand-in for the integration server's utility library (IXLAVO.Integration.Util): setting
// attributes, enum labels, logging forwarded to the host, and the connection helpers the plug-in
// calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using IXLAVO.Integriti.Integration.Interface;

namespace IXLAVO.Integration.Util
{
    public class NameAttribute : Attribute
    {
        public NameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class IntegritiAttribute : Attribute
    {
        public IntegritiAttribute(string category) { Category = category; }
        public string Category { get; }
    }

    public class EnumListAttribute : Attribute
    {
        public EnumListAttribute(Type enumType) { EnumType = enumType; }
        public Type EnumType { get; }
    }

    public class CommandDataTypeAttribute : Attribute
    {
        public CommandDataTypeAttribute(Type dataType) { DataType = dataType; }
        public Type DataType { get; }
    }

    public class CommandSupportedDeviceTypesAttribute : Attribute
    {
        public CommandSupportedDeviceTypesAttribute(params InterfaceTypes.DeviceType[] deviceTypes) { DeviceTypes = deviceTypes; }
        public InterfaceTypes.DeviceType[] DeviceTypes { get; }
    }

    /// <summary>
    /// Shows each enum value by its Description.
    /// </summary>
    public class CommandTypeConverter : EnumConverter
    {
        public CommandTypeConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum enumValue)
                return enumValue.GetEnumDescription();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The value's Description text, else its name.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            DescriptionAttribute description = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : value.ToString();
        }
    }

    public static class HostInterfaceProvider
    {
        public static IHostInterface HostInterface { get; set; }
    }

    public static class Utilities
    {
        public static void IRLog(IHostInterface hostInterface, int code, bool flag)
        {
            hostInterface.Log(LogLevel.Internal, $"IRLog {code} {flag}");
        }

        public static LoggingOracle CreateLoggingOracle(ISystemInterface systemInterface, IHostInterface hostInterface, string loggingOptions)
        {
            return new LoggingOracle(systemInterface, hostInterface, null);
        }
    }

    /// <summary>
    /// Forwards a device's log lines, monitor point texts and comms states to the host.
    /// </summary>
    public class LoggingOracle
    {
        private readonly ISystemInterface _systemInterface;
        private readonly string _source;

        public LoggingOracle(ISystemInterface systemInterface, IHostInterface hostInterface, string source)
        {
            _systemInterface = systemInterface;
            HostInterface = hostInterface;
            _source = source;
        }

        public LoggingOracle(string className, string methodName, string details)
            : this(null, HostInterfaceProvider.HostInterface, $"{className}.{methodName} {details}") { }

        public IHostInterface HostInterface { get; }

        public void Log(LogLevel level, string text)
        {
            HostInterface.Log(level, string.IsNullOrEmpty(_source) ? text : $"{_source}: {text}");
        }

        public void Log(string text, LogLevel level)
        {
            Log(level, text);
        }

        public void Log(DeviceInfo device, params object[] values)
        {
            Log(LogLevel.Debug, string.Join(" ", new object[] { device.Name }.Concat(values)));
        }

        public void WriteToMonitorPoints(DeviceInfo device, string title, string text)
        {
            _systemInterface.WriteToMonitorPoints(device, title, text);
        }

        public void CommsConfirmed(DeviceInfo device) { Log(LogLevel.Info, $"Comms confirmed {device.Name}"); }

        public void CommsStopped(DeviceInfo device) { Log(LogLevel.Info, $"Comms stopped {device.Name}"); }

        public void CommsRestored(DeviceInfo device) { Log(LogLevel.Info, $"Comms restored {device.Name}"); }

        public void LogError(DeviceInfo device, Exception exception = null)
        {
            Log(LogLevel.Error, $"Error {device.Name}: {exception?.Message}");
        }
    }

    public static class Misc
    {
        public static List<T> ConvertCommaSeparatedStringToEnumList<T>(string text) where T : struct
        {
            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(name => (T)Enum.Parse(typeof(T), name.Trim())).ToList();
        }
    }

    public class ConnectionDetails
    {
        public Guid Id { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public LoggingOracle Logging { get; set; }
    }

    /// <summary>
    /// A timer that first fires after dueTime (after one period when none is given), then every
    /// period.
    /// </summary>
    public class ConnectionTimer
    {
        private readonly Timer _timer;

        public ConnectionTimer(TimerCallback callback, object state, int? dueTime, int period)
        {
            _timer = new Timer(callback, state, dueTime ?? period, period);
        }

        public bool Change(int dueTime, int period)
        {
            return _timer.Change(dueTime, period);
        }
    }
}
