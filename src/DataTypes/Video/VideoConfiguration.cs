/*
 * Mutable video settings in which unset Rotation and AvailableBandwidth default to their enums'
 * zero members, None and Three.
 */
using Dranetia.Phoenix.DataTypes.Enum;

namespace Dranetia.Phoenix.DataTypes.Video
{
    public class VideoConfiguration
    {
        public string ExtraUrlParameters { get; set; }

        public VideoRotation Rotation { get; set; }

        public ServerConnectionBandwidth AvailableBandwidth { get; set; }
    }
}
