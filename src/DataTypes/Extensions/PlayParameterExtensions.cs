/*
 * Reads a PlayParameter's playback state and computes from a clock where playback currently is.
 */
using NodaTime;
using Dranetia.Phoenix.DataTypes.Streaming;

namespace Dranetia.Phoenix.DataTypes.Extensions
{
    public static class PlayParameterExtensions
    {
        public static bool IsLive(this PlayParameter param) => param.Live;

        /// <summary>
        /// Paused means not live and at speed zero, so live playback never counts as paused.
        /// </summary>
        public static bool IsPaused(this PlayParameter param) => !param.Live && param.Speed == 0;

        public static Instant GetCurrentPlaybackTime(this PlayParameter param, IClock clock)
        {
            var now = clock.GetCurrentInstant();
            if (param.Live)
            {
                return now - Duration.FromTimeSpan(param.LiveBuffer);
            }

            // Playback advances Speed times as fast as wall time from the anchor: with speed 2,
            // ten seconds after AnchorWallClockTime the result is the anchor plus twenty seconds.
            return param.Anchor + (now - param.AnchorWallClockTime) * param.Speed;
        }
    }
}
