// Stand-in for the stream messages of Tucson, the video renderer.
using System.Threading.Tasks;
using Functional.Option;

namespace Dranetia.Phoenix.UI.Tucson.Core.Messages
{
    public interface IReceiveStreamMessages
    {
        Task OnError(BasicStreamErrorMessage message);
    }

    public enum StreamError
    {
        General,
        NoVideo,
        LiveStreamNotAvailable,
        EventStreamFrameNotAvailable
    }

    public class BasicStreamErrorMessage
    {
        public BasicStreamErrorMessage(VideoInfo videoInfo, StreamError error)
        {
            VideoInfo = videoInfo;
            Error = error;
        }

        public VideoInfo VideoInfo { get; }

        public StreamError Error { get; }
    }

    public class DetailedStreamErrorMessage : BasicStreamErrorMessage
    {
        public DetailedStreamErrorMessage(VideoInfo videoInfo, StreamError error) : base(videoInfo, error)
        {
        }

        // The server's error body, set by whoever pulled the frame.
        public string DebugInfo { get; set; }
    }

    public class HttpErrorMessage : DetailedStreamErrorMessage
    {
        public enum Reasons
        {
            HttpFailure
        }

        public HttpErrorMessage(VideoInfo videoInfo, Reasons reason, Option<int> statusCode, string sender)
            : base(videoInfo, StreamError.General)
        {
            Reason = reason;
            StatusCode = statusCode.HasValue ? statusCode.Value : 0;
            Sender = sender;
        }

        public Reasons Reason { get; }

        public int StatusCode { get; }

        public string Sender { get; }
    }
}
