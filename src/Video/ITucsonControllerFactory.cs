/*
 * Factory contract for Tucson video controllers. Create builds one asynchronously from data
 * interfaces plus a metadata source, while CreateForXportPlayer builds one synchronously from a
 * single video endpoint. Both take the same element creation monitor, play parameters, stream
 * message receiver, audio player and video configuration. The factory also exposes a shared
 * timestamp provider and an asynchronous teardown.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.DataTypes.Video;
using Dranetia.Phoenix.UI.Tucson.Controls;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;
using Dranetia.Serenity.Interfaces;

namespace Dranetia.Phoenix.Services.Video
{
    public interface ITucsonControllerFactory
    {
        ITimestampProvider TimestampProvider { get; }

        Task<ITucsonController> Create(
            ICreationMonitor<IElement> elementCreationMonitor,
            IReadOnlyList<ISerDataInterface> dataInterfaces,
            ISerDataSource metadataDataSource,
            PlayParameter param,
            IReceiveStreamMessages messageReceiver,
            IAudioPlayer audioPlayer,
            VideoConfiguration videoConfiguration);
        ITucsonController CreateForXportPlayer(ICreationMonitor<IElement> elementCreationMonitor, VideoEndPoint endpoint, PlayParameter param, IReceiveStreamMessages messageReceiver, IAudioPlayer audioPlayer, VideoConfiguration videoConfiguration);
        Task DisposeAsync();
    }
}
