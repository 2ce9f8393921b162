/*
 * Immutable stream addresses for one video source: the main video plus an optional step-down video
 * and metadata, each null when omitted.
 */
namespace Dranetia.Phoenix.DataTypes.Streaming
{
    public class VideoEndPoint
    {
        public VideoEndPoint(string video, string stepDownVideo = null, string metadata = null)
        {
            Video = video;
            StepDownVideo = stepDownVideo;
            Metadata = metadata;
        }

        public string Video { get; }

        public string StepDownVideo { get; }

        public string Metadata { get; }
    }
}
