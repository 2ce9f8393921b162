// Stand-in for the video handlers of Tucson, the video renderer: they keep what they are given and decode nothing.
using System.Threading.Tasks;
using NodaTime;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.DataTypes.Video;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Core.Configuration;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;

namespace Dranetia.Phoenix.UI.Tucson.SourceManagers
{
    public class VideoHandler : IVideoHandler
    {
        public VideoHandler(
            ITucsonConfig config,
            PlayParameter param,
            IClock clock,
            VideoConfiguration videoConfiguration,
            IReceiveStreamMessages messageReceiver,
            VideoEndPoint videoEndPoint)
        {
            VideoEndPoint = videoEndPoint;
        }

        public VideoEndPoint VideoEndPoint { get; }
    }

    public class NullVideoHandler : IVideoHandler
    {
        public NullVideoHandler(
            PlayParameter param,
            IClock clock,
            VideoRotation rotation,
            IReceiveStreamMessages messageReceiver,
            ITimestampProvider timestampProvider,
            TaskScheduler scheduler)
        {
        }
    }
}
