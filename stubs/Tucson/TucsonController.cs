// Stand-in for the controllers of Tucson, the video renderer: they keep what they are given and render nothing.
using System;
using System.Drawing;
using System.Threading.Tasks;
using Unity;
using Dranetia.Phoenix.Common.Util;
using Dranetia.Phoenix.UI.Tucson.Controls;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Transport;
using Dranetia.Phoenix.UI.Tucson.UpdateManagers;

namespace Dranetia.Phoenix.UI.Tucson
{
    public interface IPlaybackController
    {
    }

    public class VideoPlaybackController : IPlaybackController
    {
        public VideoPlaybackController(IVideoHandler videoHandler)
        {
            VideoHandler = videoHandler;
        }

        public IVideoHandler VideoHandler { get; }
    }

    public class AudioVideoPlaybackController : IPlaybackController
    {
        public AudioVideoPlaybackController(IPlaybackController videoPlaybackController, IAudioPlayer audioPlayer)
        {
            VideoPlaybackController = videoPlaybackController;
        }

        public IPlaybackController VideoPlaybackController { get; }
    }

    public class TucsonController : ITucsonController
    {
        private bool _isDisposed;

        public TucsonController(
            ICreationMonitor<IElement> elementCreationMonitor,
            IVideoHandler videoHandler,
            OverlayHandler overlayHandler,
            IRegistrar registrar,
            IPlaybackController playbackController,
            int id,
            IMemoryManager memoryManager,
            Rectangle decoderScreenBounds)
        {
            VideoHandler = videoHandler;
            PlaybackController = playbackController;
            Id = id;
        }

        public event EventHandler Disposing;

        public int Id { get; }

        public IVideoHandler VideoHandler { get; }

        public IPlaybackController PlaybackController { get; }

        public Task DisposeAsync()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                Disposing?.Invoke(this, EventArgs.Empty);
            }

            return Task.CompletedTask;
        }
    }

    public static class TucsonModule
    {
        // Registers what the controller factory resolves, under the names that it asks for.
        public static void Register(IUnityContainer container)
        {
            container.RegisterType<IUpdateManager<IVideoable>, VideoUpdateManager>();
            container.RegisterType<IUpdateManager<IRasterizable>, OverlayUpdateManager>();
            container.RegisterType<IRegistrar, Registrar>();
            container.RegisterType<IPlaybackController, VideoPlaybackController>(typeof(VideoPlaybackController).Name);
            container.RegisterType<IPlaybackController, AudioVideoPlaybackController>(typeof(AudioVideoPlaybackController).Name);
        }
    }
}
