/*
 * Wraps an MxPEG ActiveX player so that one camera can be viewed live, played back from
 * recordings, steered and given audio inside a host panel. The constructor decodes the camera
 * settings. InitialiseUI must build the player and the digital PTZ controller before Connect, the
 * command methods or DestroyConnection use them. Playback starts lazily: the first playback
 * command switches the player into player mode, and the finished-frame event later replays that
 * command. In live mode, seeks, presets and PTZ moves go to the camera as HTTP control requests;
 * in playback mode, PTZ is routed to the digital controller instead.
 */
using IXLAVO.Integriti.Integration.Interface;
using static IXLAVO.Integriti.Integration.Interface.InterfaceTypes;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXLAVO.Integration.Util;
using Integration.Common;
using DataCodec;

namespace MobotixPlugin
{
    public partial class MobotixVideoViewer : ICCTVAudioControl, ICCTVPlaybackControl, ICCTVPtzControl, ICCTVVideoViewer, IDeviceConnection, IDeviceViewer
    {
        /// <summary>
        /// Camera settings decoded in the constructor; they supply the IP, port and credentials for
        /// the player and for every HTTP control request.
        /// </summary>
        private MobotixCameraData _deviceData;
        private DeviceInfo _deviceInfo;
        private AxMXPEG_ACTIVEXLib.AxMxPEG_ActiveX MxPeg;
        private LoggingOracle _logger;
        private Control _control;
        private VideoErrorControl _videoErrorControl;
        /// <summary>
        /// Starts at the enum default; SendLiveCommand sets it to Live, and the first switch into
        /// player mode sets it to Play.
        /// </summary>
        private StreamMode _streamMode;
        private IViewerNotification _notifier;
        DigitalPtzController _ptzController;
        /// <summary>
        /// Set when a playback command arrives just as the player is switched into player mode;
        /// MxPeg_FinishedFrame clears it and re-sends the remembered command.
        /// </summary>
        bool _playbackCommandSent = false;

        private DateTime _lastGotoTime = DateTime.Now;
        /// <summary>
        /// Starts true, so the first playback command always seeks, and until GotoPlaybackTime is
        /// called that seek targets the construction time.
        /// </summary>
        private bool _gotoTimeChanged = true;
        /// <summary>
        /// Last command passed to SendPlaybackCommand; GetPlaybackMode returns it, and the deferred
        /// replay after the player-mode switch re-sends it.
        /// </summary>
        PlaybackCommand _currentPlaybackMode;
        /// <summary>
        /// Flipped by each EnableTwoWayAudio call whose argument is not 1, so those calls alternate
        /// camera-bound audio on and off.
        /// </summary>
        private bool _audioFromViewer;

        public MobotixVideoViewer(DeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
            _deviceData = IntegrationSerializeHelper.DeserializeItem<MobotixCameraData>(deviceInfo.DeviceData);
            // Uses the decoded settings, so the deserialisation on the previous line must succeed
            // first.
            _logger = new LoggingOracle(GetType().Name, MethodBase.GetCurrentMethod().Name, _deviceData.ToString());
            _videoErrorControl = new VideoErrorControl();
        }

        public bool InitialiseUI(Control parentPanel, IViewerNotification notifier)
        {
            _logger.Log(MethodBase.GetCurrentMethod().Name, LogLevel.Internal);

            _notifier = notifier;

            MxPeg = new AxMXPEG_ACTIVEXLib.AxMxPEG_ActiveX();
            // BeginInit and EndInit bracket the ActiveX property setup; layout of the parent stays
            // suspended until the player is fully attached.
            MxPeg.BeginInit();
            parentPanel.SuspendLayout();

            MxPeg.ConnectionLost += MxPeg_ConnectionLost;
            MxPeg.FinishedFrame += MxPeg_FinishedFrame;

            // A plain wrapper control hosts the player; the error overlay, the click handlers and
            // the digital PTZ controller all attach to this wrapper.
            _control = new Control();
            _control.Anchor = AnchorStyles.None;
            _control.Dock = DockStyle.Fill;
            _control.Controls.Add(MxPeg);

            MxPeg.Dock = DockStyle.Fill;

            parentPanel.Controls.Add(_control);

            _videoErrorControl.Init(_control);

            _logger.Log(_deviceInfo);

            MxPeg.FireEventsOnMouseClicks = true;

            _control.Click += _control_Click;
            _control.DoubleClick += _control_DoubleClick;

            MxPeg.FireEventOnFinishedFrame = true;
            MxPeg.EndInit();
            // Creates the ActiveX window now rather than when the panel is first shown.
            MxPeg.CreateControl();

            parentPanel.ResumeLayout();

            _ptzController = new DigitalPtzController(_control);

            return true;
        }

        private void _control_DoubleClick(object sender, EventArgs e)
        {
            _notifier.SendIntegritiCameraShowFullscreenCommand();
        }

        private void _control_Click(object sender, EventArgs e)
        {
            _notifier.SendIntegritiCameraSelectedCommand();
        }

        private void MxPeg_FinishedFrame(object sender, AxMXPEG_ACTIVEXLib._DMxPEG_ActiveXEvents_FinishedFrameEvent e)
        {
            // The first frame after the switch to player mode triggers the replay. The flag is
            // cleared first, so the replayed SendPlaybackCommand skips its early return and goes
            // on to seek and navigate.
            if (_playbackCommandSent)
            {
                _playbackCommandSent = false;
                SendPlaybackCommand(_currentPlaybackMode);
            }
        }

        private void MxPeg_ConnectionLost(object sender, EventArgs e)
        {
            _videoErrorControl.SetError("Connection to camera lost");
        }

        public bool Connect(bool wait)
        {
            // Points the player at the camera with stored credentials, with the login prompt off,
            // and starts the live stream with full-duplex audio; the method always returns true.
            MxPeg.IP = _deviceData.IpAddress;
            MxPeg.Port = _deviceData.Port;

            MxPeg.Username = _deviceData.Username;
            MxPeg.Password = _deviceData.Password;
            MxPeg.LoginPrompt = 0;

            MxPeg.Live = true;
            MxPeg.AudioFullduplex = true;
            _logger.Log(_deviceInfo);
            return true;
        }

        public bool IsConnected()
        {
            return true;
        }

        public void DestroyConnection()
        {
            // Frame events and both handlers are switched off before the player and wrapper are
            // disposed, since those handlers touch the state being torn down.
            _ptzController.ShutDown();
            MxPeg.FireEventOnFinishedFrame = false;
            MxPeg.ConnectionLost -= MxPeg_ConnectionLost;
            MxPeg.FinishedFrame -= MxPeg_FinishedFrame;
            MxPeg.Dispose();
            _control.Dispose();
            _logger.Log(_deviceInfo);
        }

        public void SendLiveCommand()
        {
            // Throws when the error control holds a critical error. The digital PTZ reset runs
            // even when the method returns early.
            _videoErrorControl.ThrowExceptionIfCritical();

            _ptzController.Reset();
            // Returns without changes when already live, when the player is not in player mode, or
            // when Live() reports false.
            if (_streamMode == StreamMode.Live || !MxPeg.Player || !Live())
                return;

            _logger.Log(_deviceInfo);

            Live(true);
            _streamMode = StreamMode.Live;
        }

        public void GotoPlaybackTime(DateTime time, bool startPlayback)
        {
            // Only records the target and marks it pending; the next playback command performs the
            // seek, and startPlayback issues that command immediately as Show.
            _lastGotoTime = time;
            _gotoTimeChanged = true;
            if (startPlayback)
            {
                SendPlaybackCommand(PlaybackCommand.Show);
            }
        }

        public void SendPlaybackCommand(PlaybackCommand command)
        {
            _videoErrorControl.ThrowExceptionIfCritical();
            _logger.Log(_deviceInfo, command);

            _currentPlaybackMode = command;

            // FireEventMotion bypasses the mode switch, the seek and the navigation switch
            // entirely.
            if (command == PlaybackCommand.FireEventMotion)
            {
                Play();
                return;
            }

            if (_streamMode != StreamMode.Play)
            {
                // Only switches to player mode when the player is not already in it; if Player is
                // already true, the command proceeds directly.
                if (!MxPeg.Player)
                {
                    _ptzController.Reset();
                    _playbackCommandSent = true;

                    MxPeg.Player = true;
                    MxPeg.StoryMode = 1;
                    _streamMode = StreamMode.Play;
                }
            }

            // Right after the switch, the command is not run here; MxPeg_FinishedFrame runs it
            // again once a frame arrives.
            if (_playbackCommandSent)
            {
                _logger.Log(LogLevel.Internal, string.Format("Camera is not capable of playback", _deviceInfo.Name));
                return;
            }

            // Seeks once per new target: GotoPlaybackTime(t, false) followed by Rewind seeks to t
            // and plays in reverse, and a later Pause does not seek again.
            if (_gotoTimeChanged)
            {
                _logger.Log(_deviceInfo, _lastGotoTime);
                int sec = search(_lastGotoTime);
                MxPeg.navGotoEventNo(sec, 0);
                _gotoTimeChanged = false;
            }

            switch (command)
            {
                case PlaybackCommand.Pause:
                    MxPeg.navStop();
                    break;

                case PlaybackCommand.Stop:
                    MxPeg.navStop();
                    break;

                case PlaybackCommand.Show:
                    MxPeg.navPlay();
                    break;

                case PlaybackCommand.Rewind:
                    MxPeg.navPlayRev();
                    break;


                case PlaybackCommand.FastForward:
                    MxPeg.navPlayFF();
                    break;

                case PlaybackCommand.FastRewind:
                    MxPeg.navPlayREW();
                    break;

                case PlaybackCommand.Previous:
                    MxPeg.navGotoPrev();
                    break;

                case PlaybackCommand.Next:
                    MxPeg.navGotoNext();
                    break;

                // Any playback command without a case here, such as an unlisted enum value,
                // throws.
                default:
                    throw new Exception(string.Format("Command {0} is not supported on device {1}", command, _deviceInfo.Name));
            }
        }

        private int search(DateTime dt)
        {
            // Seconds since the Unix epoch of the pending target in UTC; for example, 1970-01-01
            // 00:01:40 UTC gives 100.
            TimeSpan unixTime = _lastGotoTime.ToUniversalTime() - new DateTime(1970, 1, 1);

            string url = "http://" + _deviceData.IpAddress + "/control?settime=";
            string url2 = "/control?gettime" + (int)unixTime.TotalSeconds;

            string res = MobotixHelpers.SendWebRequest(url, url2, _deviceData.Username, _deviceData.Password);
            // Scans the response line by line. For "cam.0.sec=1234", the index after '=' is 10, so
            // the method returns 1234; non-numeric text makes Convert.ToInt32 throw, and no
            // matching line gives 0.
            foreach (string record in res.Split('\n'))
            {
                if (record.Contains("cam.0.sec="))
                {
                    var i = record.IndexOf('=') + 1;
                    return Convert.ToInt32(record.Substring(i));
                }
            }

            return 0;
        }

        public PlaybackCommand GetPlaybackMode()
        {
            return _currentPlaybackMode;
        }

        public void SendPtzCommand(PtzCommand command, int argument)
        {
            _logger.Log(_deviceInfo, command, argument);

            // In playback, PTZ is applied digitally to the video and the argument is passed
            // through unchanged, including 0.
            if (_streamMode == StreamMode.Play)
            {
                _ptzController.SendDigitalPtzCommmand(command, argument);
                return;
            }

            // In live mode an argument of 0 sends nothing; beyond that, the argument's value does
            // not reach the request.
            if (argument == 0)
                return;

            string url = "http://" + _deviceData.IpAddress + "/control?ptz=";
            string url2 = "";
            // Each direction or zoom maps to a short code appended to the camera's ptz control
            // request; any other command throws before a request is sent.
            switch (command)
            {
                case PtzCommand.Left:
                    url2 = "l";
                    break;
                case PtzCommand.Right:
                    url2 = "r";
                    break;
                case PtzCommand.Down:
                    url2 = "d";
                    break;
                case PtzCommand.Up:
                    url2 = "u";
                    break;
                case PtzCommand.ZoomOut:
                    url2 = "zo";
                    break;
                case PtzCommand.ZoomIn:
                    url2 = "zi";
                    break;
                case PtzCommand.DiagonalDownLeft:
                    url2 = "dl";
                    break;
                case PtzCommand.DiagonalDownRight:
                    url2 = "dr";
                    break;
                case PtzCommand.DiagonalUpLeft:
                    url2 = "ul";
                    break;
                case PtzCommand.DiagonalUpRight:
                    url2 = "ur";
                    break;
                default:
                    throw new Exception(string.Format("Command {0} is not supported on device {1}", command, _deviceInfo.Name));
            }

            MobotixHelpers.SendWebRequest(url, url2, _deviceData.Username, _deviceData.Password);
        }

        public void GotoPtzPreset(int preset)
        {
            _logger.Log(_deviceInfo, preset);
            string url = "http://" + _deviceData.IpAddress + "/control?ptz=";
            // Sent whatever the stream mode, with the preset number inserted as given.
            string url2 = "cam.0.loadposition=" + preset;

            MobotixHelpers.SendWebRequest(url, url2, _deviceData.Username, _deviceData.Password);
        }

        public void SendAudioCommand(AudioCommand command, int argument)
        {
            _logger.Log(_deviceInfo, command, argument);

            switch (command)
            {
                case AudioCommand.EnableAmbientAudio:
                    MxPeg.Audio = true;
                    break;
                case AudioCommand.DisableAmbientAudio:
                    MxPeg.Audio = false;
                    break;
                case AudioCommand.EnableTwoWayAudio:
                    // An argument of 1 sets AudioToCam to 2 and leaves the toggle untouched. Other
                    // arguments toggle between 1 and 0, so calls with 0, 1, 0 yield 1, 2, 0.
                    if (argument == 1)
                    {
                        MxPeg.AudioToCam = 2;
                        break;
                    }
                    if (!_audioFromViewer)
                    {
                        MxPeg.AudioToCam = 1;
                        _audioFromViewer = true;
                        _logger.Log(LogLevel.ConnectionOpenResult, string.Format("Camera audio active {0}", _deviceInfo.Name));
                        break;
                    }
                    MxPeg.AudioToCam = 0;
                    _audioFromViewer = false;
                    _logger.Log(LogLevel.ConnectionOpenResult, string.Format("Camera audio active {0}", _deviceInfo.Name));
                    break;
                default:
                    // Only the three listed audio commands are handled; every other command
                    // throws.
                    throw new Exception(string.Format("Command {0} is not supported on device {1}", command, _deviceInfo.Name));
            }
        }
    }
}
