// Stand-in for the integration server (the host) that loads this plug-in. It takes the description
// from MobotixPluginHost, initialises it with host and system interfaces that print each call, and
// runs the commands typed on standard input, one a line.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IXLAVO.Integriti.Integration.Interface;
using MobotixPlugin;
using MobotixPlugin.PluginDescription;

namespace Host
{
    public class Program : IHostInterface, ISystemInterface, IViewerNotification
    {
        private IPluginDescription _description;
        private DeviceInfo _device;
        private Form _window;
        private IDeviceViewer _viewer;

        /// <summary>
        /// Host.exe &lt;camera address&gt; [Property=Value …], the properties of MobotixCameraData.
        /// </summary>
        public static void Main(string[] args)
        {
            var data = new MobotixCameraData { IpAddress = args[0] };
            foreach (string[] pair in args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2)))
            {
                var property = typeof(MobotixCameraData).GetProperty(pair[0]);
                property.SetValue(data, Convert.ChangeType(pair[1], property.PropertyType));
            }
            var host = new Program();
            host._device = new DeviceInfo { Id = Guid.NewGuid(), Name = "Camera " + args[0], DeviceData = IntegrationSerializeHelper.SerializeItem(data) };
            host._description = new MobotixPluginHost().GetPluginDescriptors()[0];
            host._description.Initialise(host, host);
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                try
                {
                    Console.WriteLine("result: " + host.Run(line.Split(' ')));
                }
                catch (Exception exception)
                {
                    Exception cause = (exception as TargetInvocationException)?.InnerException ?? exception;
                    Console.WriteLine($"exception: {cause.GetType().Name}: {cause.Message}");
                }
            }
            Environment.Exit(0);
        }

        private object Run(string[] words)
        {
            switch (words[0])
            {
                case "event":
                    return Invoke(MobotixCommandType.SendEvent, new MobotixEventCommand { Message = string.Join(" ", words.Skip(1)) });
                case "output":
                    return Invoke(MobotixCommandType.SetOutputState, new MobotixSetOutputCommand { OutMask = words[1], State = bool.Parse(words[2]), Time = int.Parse(words[3]) });
                case "connect":
                    _description.BeginPersistedConnection(_device);
                    return _description.PersistedConnectionEnabled(_device.Id);
                case "disconnect":
                    _description.StopPersistedConnection(_device.Id);
                    return _description.PersistedConnectionEnabled(_device.Id);
                case "view":
                    return View();
                default:
                    return _window.Invoke(new Func<object>(() => RunOnViewer(words)));
            }
        }

        private bool Invoke(MobotixCommandType commandType, BaseCommand command)
        {
            return _description.InvokeCommand(_device, (int)commandType, IntegrationSerializeHelper.SerializeItem(command));
        }

        /// <summary>
        /// Opens a window holding the viewer, on a UI thread of its own.
        /// </summary>
        private bool View()
        {
            var shown = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                Application.ThreadException += (sender, e) => Console.WriteLine($"exception: {e.Exception.GetType().Name}: {e.Exception.Message}");
                _window = new Form { Text = _device.Name, Width = 640, Height = 480 };
                var panel = new Panel { Dock = DockStyle.Fill };
                _window.Controls.Add(panel);
                _viewer = _description.CreateViewer(_device);
                _viewer.InitialiseUI(panel, this);
                ((IDeviceConnection)_viewer).Connect(false);
                _window.Shown += (sender, e) => shown.Set();
                Application.Run(_window);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.WaitOne();
            return true;
        }

        private object RunOnViewer(string[] words)
        {
            switch (words[0])
            {
                case "live":
                    ((ICCTVVideoViewer)_viewer).SendLiveCommand();
                    return "live";
                case "playback":
                    ((ICCTVPlaybackControl)_viewer).SendPlaybackCommand((PlaybackCommand)Enum.Parse(typeof(PlaybackCommand), words[1]));
                    return ((ICCTVPlaybackControl)_viewer).GetPlaybackMode();
                case "goto":
                    ((ICCTVPlaybackControl)_viewer).GotoPlaybackTime(DateTime.Parse(words[1]), true);
                    return ((ICCTVPlaybackControl)_viewer).GetPlaybackMode();
                case "ptz":
                    ((ICCTVPtzControl)_viewer).SendPtzCommand((PtzCommand)Enum.Parse(typeof(PtzCommand), words[1]), int.Parse(words[2]));
                    return words[1];
                case "preset":
                    ((ICCTVPtzControl)_viewer).GotoPtzPreset(int.Parse(words[1]));
                    return words[1];
                case "audio":
                    ((ICCTVAudioControl)_viewer).SendAudioCommand((AudioCommand)Enum.Parse(typeof(AudioCommand), words[1]), int.Parse(words[2]));
                    return words[1];
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        public void Log(LogLevel level, string text) { Console.WriteLine($"host Log {level}: {text}"); }
        public void RaiseAlarm(Guid deviceId, string detail, string alarmType, string message, Transitions transition, DateTimeOffset time) { Console.WriteLine($"host RaiseAlarm {deviceId} {detail} {alarmType} {message} {transition} {time}"); }
        public void LogIgnoredAlarm(Guid deviceId, string alarmType) { Console.WriteLine($"host LogIgnoredAlarm {deviceId} {alarmType}"); }
        public void LogEvent(LogLevel level, string text, DeviceInfo device, string detail, Transitions transition, Levels eventLevel, DateTimeOffset time) { Console.WriteLine($"host LogEvent {level} {text} {device.Name} {detail} {transition} {eventLevel} {time}"); }
        public void SetDeviceState(Guid deviceId, InterfaceTypes.DeviceState state, string summary) { Console.WriteLine($"host SetDeviceState {deviceId} {state} {summary}"); }
        public void WriteToMonitorPoints(DeviceInfo device, string title, string text) { Console.WriteLine($"system WriteToMonitorPoints {device.Name} {title}: {text}"); }
        public void SendIntegritiCameraSelectedCommand() { Console.WriteLine("viewer: selected"); }
        public void SendIntegritiCameraShowFullscreenCommand() { Console.WriteLine("viewer: fullscreen"); }
    }
}
