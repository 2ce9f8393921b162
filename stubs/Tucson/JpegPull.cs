// Stand-in for the JPEG pull part of Tucson, the video renderer: it keeps what it is given and pulls no frames.
using System.Threading.Tasks;
using NodaTime;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.DataTypes.Video;
using Dranetia.Phoenix.UI.Tucson.Core.Configuration;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;

namespace Dranetia.Phoenix.UI.Tucson.Core.JpegPull
{
    public interface IJpegPullController
    {
        Task<string> FramePullUri();
    }

    public class JpegPullVideoInfo : VideoInfo
    {
        public JpegPullVideoInfo(PlayParameter playParameter, string endPoint, IReceiveStreamMessages messageReceiver)
        {
        }
    }

    public class JpegPullMessageReceiver
    {
        public JpegPullMessageReceiver(IReceiveStreamMessages messageReceiver, IJpegPullController controller, bool isXport)
        {
        }
    }

    public class TaskLoop<T>
    {
    }

    public class JpegPlayTask
    {
    }

    public class JpegPullVideoHandler : IVideoHandler
    {
        public JpegPullVideoHandler(
            IJpegPullController controller,
            IClock clock,
            VideoConfiguration videoConfiguration,
            TaskLoop<JpegPlayTask> taskLoop,
            ITucsonConfig config,
            JpegPullMessageReceiver messageReceiver,
            VideoEndPoint videoEndPoint,
            PlayParameter param)
        {
            VideoEndPoint = videoEndPoint;
        }

        public VideoEndPoint VideoEndPoint { get; }
    }
}
