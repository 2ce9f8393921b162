/*
 * Describes a playback request: either a recorded position, Anchor, advancing at Speed from the
 * wall-clock time AnchorWallClockTime, or live playback running LiveBuffer behind now. Setters are
 * private, so an existing instance changes only through Update, which copies every field from
 * another instance.
 */
using System;
using NodaTime;

namespace Dranetia.Phoenix.DataTypes.Streaming
{
    public class PlayParameter
    {
        public PlayParameter(Instant anchor, double speed, Instant anchorWallClockTime)
        {
            Anchor = anchor;
            Speed = speed;
            AnchorWallClockTime = anchorWallClockTime;
        }

        /// <summary>
        /// Used only by CreateLivePlayParameter, so a live instance keeps Anchor and
        /// AnchorWallClockTime at the default Instant.
        /// </summary>
        private PlayParameter()
        {
        }

        public static PlayParameter CreateLivePlayParameter(TimeSpan liveBuffer)
        {
            // Speed 1 keeps a live parameter from ever reading as paused.
            return new PlayParameter { Live = true, Speed = 1, LiveBuffer = liveBuffer };
        }

        public Instant Anchor { get; private set; }

        public double Speed { get; private set; }

        internal Instant AnchorWallClockTime { get; private set; }

        internal bool Live { get; private set; }

        internal TimeSpan LiveBuffer { get; private set; }

        /// <summary>
        /// A shallow MemberwiseClone gives an independent copy because every property holds a value
        /// type.
        /// </summary>
        public PlayParameter MakeCopy()
        {
            return (PlayParameter)MemberwiseClone();
        }

        public void Update(PlayParameter other)
        {
            Anchor = other.Anchor;
            Speed = other.Speed;
            AnchorWallClockTime = other.AnchorWallClockTime;
            Live = other.Live;
            LiveBuffer = other.LiveBuffer;
        }
    }
}
