/*
 * Drives a camera viewer end to end against a recording host and a plain panel. The viewer is set
 * up and connected first, and then its audio, playback and pan-tilt-zoom interfaces are used. Each
 * command is checked by the state it leaves on the embedded player control.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AxMXPEG_ACTIVEXLib;
using IXLAVO.Integriti.Integration.Interface;
using Xunit;

namespace MobotixPlugin.Tests
{
    /// <summary>
    /// Needs a display (xvfb-run). No message loop runs, so no finished frame replays a playback
    /// command: the replay reaches the hidden strings.
    /// </summary>
    public class ViewerTests
    {
        [Fact]
        public void ViewerShowsThePlayerAndRunsItsCommands()
        {
            var host = new RecordingHost();
            IDeviceViewer viewer = host.Describe().CreateViewer(RecordingHost.Device(new MobotixCameraData { Port = RecordingHost.FreePort() }));
            var panel = new Panel { Size = new Size(320, 240) };

            // The viewer places its video control in the panel, where the test later takes it as
            // the first child.
            Assert.True(viewer.InitialiseUI(panel, host));
            Assert.True(((IDeviceConnection)viewer).Connect(false));
            Control video = panel.Controls[0];
            AxMxPEG_ActiveX player = video.Controls.OfType<AxMxPEG_ActiveX>().Single();
            Assert.Equal("127.0.0.1", player.IP);
            Assert.True(player.Live);

            var audio = (ICCTVAudioControl)viewer;
            // The same command toggles two-way audio, so the first call sets AudioToCam to 1 and
            // the second returns it to 0.
            audio.SendAudioCommand(AudioCommand.EnableTwoWayAudio, 0);
            Assert.Equal(1, player.AudioToCam);
            audio.SendAudioCommand(AudioCommand.EnableTwoWayAudio, 0);
            Assert.Equal(0, player.AudioToCam);

            var playback = (ICCTVPlaybackControl)viewer;
            // Pause sets the player's Player flag, and the viewer then reports Pause as its
            // playback mode.
            playback.SendPlaybackCommand(PlaybackCommand.Pause);
            Assert.True(player.Player);
            Assert.Equal(PlaybackCommand.Pause, playback.GetPlaybackMode());

            ((ICCTVPtzControl)viewer).SendPtzCommand(PtzCommand.ZoomIn, 1);
            // One zoom-in step shows up as the video control growing wider than the panel's
            // 320-pixel client area.
            Assert.True(video.Width > panel.ClientSize.Width);
        }
    }
}
