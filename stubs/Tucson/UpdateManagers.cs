// Stand-in for the update managers and transport of Tucson, the video renderer: plain classes that Unity builds.
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Transport;
using Dranetia.Phoenix.UI.Tucson.UpdateManagers;

namespace Dranetia.Phoenix.UI.Tucson.UpdateManagers
{
    public interface IUpdateManager<T>
    {
    }

    public interface IVideoable
    {
    }

    public interface IRasterizable
    {
    }

    public class NullVideoUpdateManager : IUpdateManager<IVideoable>
    {
    }

    // Unity matches the factory's ParameterOverride names to these constructor parameter names.
    public class VideoUpdateManager : IUpdateManager<IVideoable>
    {
        public VideoUpdateManager(IVideoHandler videoHandler, VideoEndPoint videoEndPoint, int videoId)
        {
        }
    }

    public class OverlayUpdateManager : IUpdateManager<IRasterizable>
    {
        public OverlayUpdateManager(OverlayHandler overlayHandler, int graphicId)
        {
        }
    }
}

namespace Dranetia.Phoenix.UI.Tucson.Transport
{
    public class OverlayHandler
    {
    }

    public interface IRegistrar
    {
    }

    public class Registrar : IRegistrar
    {
        public Registrar(
            IVideoHandler videoHandler,
            IUpdateManager<IVideoable> videoUpdateManager,
            IUpdateManager<IRasterizable> overlayUpdateManager)
        {
        }
    }
}
