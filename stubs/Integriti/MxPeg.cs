// Stand-in for the camera maker's MxPEG player control (AxMXPEG_ACTIVEXLib). It decodes no video:
// it paints its state (address, live or player, event number, play direction, audio) as text,
// raises FinishedFrame for each painted frame while FireEventOnFinishedFrame is on, and raises
// ConnectionLost when the camera's port cannot be reached or closes.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AxMXPEG_ACTIVEXLib
{
    public class _DMxPEG_ActiveXEvents_FinishedFrameEvent : EventArgs { }

    public class AxMxPEG_ActiveX : Control, ISupportInitialize
    {
        private bool _live, _player, _audio;
        private int _audioToCam, _eventNo;
        private string _direction = "stopped";

        public event EventHandler ConnectionLost;
        public event EventHandler<_DMxPEG_ActiveXEvents_FinishedFrameEvent> FinishedFrame;

        public bool FireEventsOnMouseClicks { get; set; }
        public bool FireEventOnFinishedFrame { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int LoginPrompt { get; set; }
        public bool AudioFullduplex { get; set; }
        public int StoryMode { get; set; }

        /// <summary>
        /// Turning live on connects to the camera's port and watches it until it closes.
        /// </summary>
        public bool Live
        {
            get { return _live; }
            set { _live = value; Invalidate(); if (value) new Thread(WatchConnection) { IsBackground = true }.Start(); }
        }

        public bool Player { get { return _player; } set { _player = value; Invalidate(); } }
        public bool Audio { get { return _audio; } set { _audio = value; Invalidate(); } }
        public int AudioToCam { get { return _audioToCam; } set { _audioToCam = value; Invalidate(); } }

        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, unlike an ActiveX wrapper derived from
        /// AxHost, where they defer creating the underlying control during initialisation and
        /// EndInit then creates it once the control has a parent.
        /// </summary>
        public void BeginInit() { }

        public void EndInit() { }

        public int navGotoEventNo(int eventNo, int mode) { return Navigate(eventNo, _direction); }
        public int navGotoPrev() { return Navigate(_eventNo - 1, _direction); }
        public int navGotoNext() { return Navigate(_eventNo + 1, _direction); }
        public int navPlay() { return Navigate(_eventNo, "playing"); }
        public int navPlayRev() { return Navigate(_eventNo, "playing backwards"); }
        public int navPlayFF() { return Navigate(_eventNo, "fast forward"); }
        public int navPlayREW() { return Navigate(_eventNo, "fast rewind"); }
        public int navStop() { return Navigate(_eventNo, "stopped"); }

        private int Navigate(int eventNo, string direction)
        {
            _eventNo = eventNo;
            _direction = direction;
            Invalidate();
            return _eventNo;
        }

        private void WatchConnection()
        {
            try
            {
                var buffer = new byte[4096];
                using (var client = new TcpClient(IP, Port))
                    while (client.GetStream().Read(buffer, 0, buffer.Length) > 0) { }
            }
            catch (Exception) { }
            if (IsHandleCreated)
                BeginInvoke(new Action(() => ConnectionLost?.Invoke(this, EventArgs.Empty)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string mode = _player ? $"player, event {_eventNo}, {_direction}" : _live ? "live" : "stopped";
            e.Graphics.DrawString($"{IP}:{Port} {mode}, audio {(_audio ? "on" : "off")}, to camera {_audioToCam}", Font, SystemBrushes.ControlText, 0, 0);
            if (FireEventOnFinishedFrame)
                FinishedFrame?.Invoke(this, new _DMxPEG_ActiveXEvents_FinishedFrameEvent());
        }

        protected override void OnClick(EventArgs e) { base.OnClick(e); PassToParent("OnClick", e); }

        protected override void OnDoubleClick(EventArgs e) { base.OnDoubleClick(e); PassToParent("OnDoubleClick", e); }

        /// <summary>
        /// With FireEventsOnMouseClicks on, clicks on the video reach the control that holds it.
        /// </summary>
        private void PassToParent(string handler, EventArgs e)
        {
            if (FireEventsOnMouseClicks && Parent != null)
                typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Parent, new object[] { e });
        }
    }
}
