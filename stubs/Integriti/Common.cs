// Stand-in for the integration server's shared video controls (Integration.Common): an error shown
// over the video, and a digital PTZ that zooms and pans the shown picture.
using System;
using System.Drawing;
using System.Windows.Forms;
using IXLAVO.Integriti.Integration.Interface;

namespace Integration.Common
{
    public class VideoErrorControl
    {
        private readonly Label _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Visible = false };
        private string _error;

        public void Init(Control video)
        {
            video.Controls.Add(_label);
        }

        public void SetError(string error)
        {
            _error = error;
            _label.Text = error;
            _label.Visible = true;
            _label.BringToFront();
        }

        /// <summary>
        /// Once an error is set, every later call throws it.
        /// </summary>
        public void ThrowExceptionIfCritical()
        {
            if (_error != null)
                throw new Exception(_error);
        }
    }

    /// <summary>
    /// Zooms and pans by sizing and moving the video control inside its parent.
    /// </summary>
    public class DigitalPtzController
    {
        private readonly Control _video;
        private float _zoom = 1;
        private Point _offset;

        public DigitalPtzController(Control video)
        {
            _video = video;
        }

        public void SendDigitalPtzCommmand(PtzCommand command, int argument)
        {
            int dx = 0, dy = 0;
            switch (command)
            {
                case PtzCommand.ZoomIn: _zoom *= 1.25f; break;
                case PtzCommand.ZoomOut: _zoom = Math.Max(1, _zoom / 1.25f); break;
                case PtzCommand.Left: dx = 1; break;
                case PtzCommand.Right: dx = -1; break;
                case PtzCommand.Up: dy = 1; break;
                case PtzCommand.Down: dy = -1; break;
                case PtzCommand.DiagonalUpLeft: dx = 1; dy = 1; break;
                case PtzCommand.DiagonalUpRight: dx = -1; dy = 1; break;
                case PtzCommand.DiagonalDownLeft: dx = 1; dy = -1; break;
                case PtzCommand.DiagonalDownRight: dx = -1; dy = -1; break;
                default: Reset(); return;
            }
            Size parent = _video.Parent.ClientSize;
            _offset.Offset(dx * parent.Width / 10, dy * parent.Height / 10);
            _video.Dock = DockStyle.None;
            _video.Bounds = new Rectangle(_offset, new Size((int)(parent.Width * _zoom), (int)(parent.Height * _zoom)));
        }

        public void Reset()
        {
            _zoom = 1;
            _offset = Point.Empty;
            _video.Dock = DockStyle.Fill;
        }

        public void ShutDown()
        {
            Reset();
        }
    }
}
