// Stand-in for the core types of Tucson, the video renderer: no rendering, it keeps what it is given.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dranetia.Phoenix.UI.Tucson.Controls
{
    public interface ICreationMonitor<T>
    {
    }

    public interface IElement
    {
    }
}

namespace Dranetia.Phoenix.UI.Tucson.Core
{
    public interface ITucsonController
    {
        int Id { get; }

        event EventHandler Disposing;

        Task DisposeAsync();
    }

    public interface ITimestampProvider
    {
    }

    public interface IAudioPlayer
    {
    }

    public interface IVideoHandler
    {
    }

    public class VideoInfo
    {
        private static int _lastVideoId;

        public VideoInfo()
        {
            VideoId = Interlocked.Increment(ref _lastVideoId);
        }

        public int VideoId { get; }
    }
}

namespace Dranetia.Phoenix.UI.Tucson.Core.Configuration
{
    public interface ITucsonConfig
    {
    }
}

namespace Dranetia.Phoenix.UI.Tucson.Properties
{
    public sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public TimeSpan LiveBuffer { get; } = TimeSpan.FromSeconds(2);
    }
}
