namespace MobotixPlugin
{
    public partial class MobotixVideoViewer
    {
        /// <summary>
        /// Live comes first, so a new viewer is live.
        /// </summary>
        private enum StreamMode
        {
            Live,
            Play
        }

        /// <summary>
        /// Reports whether the player can show live video. With switchToLive it first leaves
        /// player mode for live.
        /// </summary>
        private bool Live(bool switchToLive = false)
        {
            if (switchToLive)
            {
                MxPeg.Player = false;
            }
            return MxPeg.Live;
        }

        /// <summary>
        /// Plays on from the current position.
        /// </summary>
        private void Play()
        {
            MxPeg.navPlay();
        }
    }
}
