/*
 * Builds video controllers for display elements. Create picks a pipeline from the protocol of the
 * first data interface: RTP unicast gets a streaming video handler, JPEG unicast gets a pull-based
 * handler, and anything else gets a null handler. Each path assembles a video handler, update
 * managers, a registrar and a playback controller, mostly resolved from the Unity container with
 * named parameter overrides, and wraps them in a TucsonController. Every controller takes an id
 * from a static counter and is tracked in a concurrent dictionary until its Disposing event
 * removes it. DisposeAsync disposes whatever is still tracked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NodaTime;
using Dranetia.Phoenix.Common.Extensions;
using Dranetia.Phoenix.Common.Logging;
using Dranetia.Phoenix.Common.Threading;
using Dranetia.Phoenix.Common.Util;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.DataTypes.Video;
using Dranetia.Phoenix.UI.Tucson;
using Dranetia.Phoenix.UI.Tucson.Controls;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Core.Configuration;
using Dranetia.Phoenix.UI.Tucson.Core.JpegPull;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;
using Dranetia.Phoenix.UI.Tucson.SourceManagers;
using Dranetia.Phoenix.UI.Tucson.Transport;
using Dranetia.Phoenix.UI.Tucson.UpdateManagers;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Interfaces.Transport;
using Unity;
using Unity.Resolution;

namespace Dranetia.Phoenix.Services.Video
{
    public class TucsonControllerFactory : ITucsonControllerFactory
    {
        private readonly IUnityContainer _container;
        private readonly ConcurrentDictionary<int, ITucsonController> _controllers;
        private readonly IClock _clock;
        private readonly IMemoryManager _memoryManager;
        private readonly IMonitorConfigRepository _monitorConfigRepository;
        private readonly ITucsonConfig _config;

        /// <summary>
        /// All factory instances share this counter, which starts at 1000: the first controller
        /// gets id 1000, the next 1001, and so on. The id keys _controllers and is passed on as the
        /// video and graphic id.
        /// </summary>
        private static int _videoIdCounter = 1000;

        public TucsonControllerFactory(
            IUnityContainer container,
            ITimestampProvider timestampProvider,
            IClock clock,
            IMemoryManager memoryManager,
            IMonitorConfigRepository monitorConfigRepository,
            ITucsonConfig config)
        {
            _container = container;
            _config = config;
            _controllers = new ConcurrentDictionary<int, ITucsonController>();
            TimestampProvider = timestampProvider;
            _clock = clock;
            _memoryManager = memoryManager;
            _monitorConfigRepository = monitorConfigRepository;
        }

        public ITimestampProvider TimestampProvider { get; }

        public async Task<ITucsonController> Create(
            ICreationMonitor<IElement> elementCreationMonitor,
            IReadOnlyList<ISerDataInterface> dataInterfaces,
            ISerDataSource metadataDataSource,
            PlayParameter param,
            IReceiveStreamMessages messageReceiver,
            IAudioPlayer audioPlayer,
            VideoConfiguration videoConfiguration)
        {
            var id = _videoIdCounter++;

            // Get a copy of our play parameter so it can be updated independent of others.
            param = param != null ?
                param.MakeCopy() :
                PlayParameter.CreateLivePlayParameter(UI.Tucson.Properties.Settings.Default.LiveBuffer);

            ITucsonController controller = null;

            // Only the first interface's protocol is checked. With an empty list primaryProtocol
            // is null and the else branch builds a no-video controller. GetVideoEndPoint, however,
            // searches the whole list for RTP entries.
            var primaryProtocol = dataInterfaces.FirstOrDefault()?.Protocol;
            if (primaryProtocol == StreamProtocol.STREAM_PROTOCOL_RTP_UNICAST)
            {
                var endpoint = GetVideoEndPoint(
                    dataInterfaces,
                    metadataDataSource,
                    videoConfiguration.ExtraUrlParameters);

                controller = CreateStreamingController(
                    elementCreationMonitor,
                    endpoint,
                    param,
                    id,
                    videoConfiguration,
                    messageReceiver,
                    audioPlayer);
            }
            else if (primaryProtocol == StreamProtocol.STREAM_PROTOCOL_JPEG_UNICAST)
            {
                // The JPEG path passes only the first interface. It is awaited because the frame
                // pull URI must be fetched before the handler can be built.
                controller = await CreateJpegPullController(
                    elementCreationMonitor,
                    dataInterfaces.FirstOrDefault(),
                    param,
                    id,
                    messageReceiver,
                    videoConfiguration);
            }
            else
            {
                Log.Debug("Creating NullVideoHandler");
                controller = CreateNoVideoController(
                    elementCreationMonitor,
                    param,
                    id,
                    videoConfiguration.Rotation,
                    messageReceiver);
            }

            // When the controller starts disposing, Controller_Disposing removes this entry again
            // by its Id.
            controller.Disposing += Controller_Disposing;
            _controllers.TryAdd(id, controller);
            return controller;
        }

        public ITucsonController CreateForXportPlayer(
            ICreationMonitor<IElement> elementCreationMonitor,
            VideoEndPoint endpoint,
            PlayParameter param,
            IReceiveStreamMessages messageReceiver,
            IAudioPlayer audioPlayer,
            VideoConfiguration videoConfiguration)
        {
            // Unlike Create, this path checks its inputs up front and always builds a streaming
            // controller from a ready endpoint, whatever the protocol.
            if (elementCreationMonitor == null)
            {
                throw new ArgumentNullException(nameof(elementCreationMonitor));
            }

            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            if (messageReceiver == null)
            {
                throw new ArgumentNullException(nameof(messageReceiver));
            }

            var id = _videoIdCounter++;

            // Get a copy of our play parameter so it can be updated independent of others.
            param = param.MakeCopy();

            var controller = CreateStreamingController(
                    elementCreationMonitor,
                    endpoint,
                    param,
                    id,
                    videoConfiguration,
                    messageReceiver,
                    audioPlayer);

            controller.Disposing += Controller_Disposing;
            _controllers.TryAdd(id, controller);
            return controller;
        }

        /// <summary>
        /// Values is a snapshot, so a controller that removes itself through Controller_Disposing
        /// while disposing does not disturb this iteration.
        /// </summary>
        public Task DisposeAsync() =>
            _controllers.Values.ForEachTask(p => p.DisposeAsync());

        private async Task<ITucsonController> CreateJpegPullController(
            ICreationMonitor<IElement> elementCreationMonitor,
            ISerDataInterface dataInterface,
            PlayParameter param,
            int id,
            IReceiveStreamMessages messageReceiver,
            VideoConfiguration videoConfiguration)
        {
            // The available bandwidth in the video configuration sets the JPEG quality that the
            // pull controller requests.
            var streamingQuality = new BandwidthToQualityConverter().ConvertBandwidthToQuality(videoConfiguration.AvailableBandwidth);
            var serializer = _container.Resolve<ISerenitySerializer>();
            // The pull controller gets its own copy of the already copied play parameter, while
            // the handler below gets the first copy, so the two can change independently.
            var jpegPullController = new JpegPullController(
                dataInterface, _clock, param.MakeCopy(), messageReceiver, streamingQuality, serializer);

            var jpegMessageReceiver = new JpegPullMessageReceiver(messageReceiver, jpegPullController, false);
            // This is awaited before the handler is built, because the handler takes the endpoint
            // made from the controller's frame pull URI.
            var endPoint = await GetJpegPullEndPoint(jpegPullController);
            // Unlike the streaming path, which uses the injected _clock, this path resolves a
            // clock from the container.
            var clock = _container.Resolve<IClock>();

            var videoHandler = new JpegPullVideoHandler(
                jpegPullController,
                clock,
                videoConfiguration,
                new TaskLoop<JpegPlayTask>(),
                _config,
                jpegMessageReceiver,
                endPoint,
                param);

            var overlayHandler = _container.Resolve<UI.Tucson.Transport.OverlayHandler>();

            // Each override name must match a constructor parameter name of the registered
            // implementation, and Unity resolves the remaining dependencies itself.
            IUpdateManager<IVideoable> videoUpdateManager = _container.Resolve<IUpdateManager<IVideoable>>(
                new ParameterOverride("videoHandler", videoHandler),
                new ParameterOverride("videoEndPoint", endPoint),
                new ParameterOverride("videoId", id));

            IUpdateManager<IRasterizable> overlayUpdateManager = _container.Resolve<IUpdateManager<IRasterizable>>(
                new ParameterOverride("overlayHandler", overlayHandler),
                new ParameterOverride("graphicId", id));

            var registrar = _container.Resolve<IRegistrar>(
                new ParameterOverride("videoHandler", videoHandler),
                new ParameterOverride("videoUpdateManager", videoUpdateManager),
                new ParameterOverride("overlayUpdateManager", overlayUpdateManager));

            // Resolved by the registration name of VideoPlaybackController. Unlike the streaming
            // path, this one never wraps an audio playback controller.
            var playbackController = _container
                .Resolve<IPlaybackController>(
                    typeof(VideoPlaybackController).Name,
                    new ParameterOverride("videoHandler", videoHandler));

            return new TucsonController(
                elementCreationMonitor,
                videoHandler,
                overlayHandler,
                registrar,
                playbackController,
                id,
                _memoryManager,
                _monitorConfigRepository.GetDecoderScreenBounds());

        }

        private ITucsonController CreateStreamingController(
            ICreationMonitor<IElement> elementCreationMonitor,
            VideoEndPoint videoEndPoint,
            PlayParameter param,
            int id,
            VideoConfiguration videoConfiguration,
            IReceiveStreamMessages messageReceiver,
            IAudioPlayer audioPlayer)
        {
            // The streaming handler is built directly from the shared config, the clock and the
            // endpoint chosen by the caller; only its update manager comes from the container.
            var videoHandler = new VideoHandler(
                _config,
                param,
                _clock,
                videoConfiguration,
                messageReceiver,
                videoEndPoint);

            IUpdateManager<IVideoable> videoUpdateManager = _container.Resolve<IUpdateManager<IVideoable>>(
                new ParameterOverride("videoHandler", videoHandler),
                new ParameterOverride("videoEndPoint", videoEndPoint),
                new ParameterOverride("videoId", id));

            return GetTucsonController(elementCreationMonitor, id, videoHandler, videoUpdateManager, audioPlayer);
        }

        private ITucsonController CreateNoVideoController(
            ICreationMonitor<IElement> elementCreationMonitor,
            PlayParameter param,
            int id,
            VideoRotation rotation,
            IReceiveStreamMessages messageReceiver)
        {
            var schedulerFactory = _container.Resolve<ISchedulerFactory>();
            var timestampProvider = _container.Resolve<ITimestampProvider>();
            var clock = _container.Resolve<IClock>();
            var videoHandler = new NullVideoHandler(
                param, 
                clock, 
                rotation, 
                messageReceiver, 
                timestampProvider, 
                schedulerFactory.GetUIScheduler());

            // The update manager is created directly rather than resolved, so no video endpoint or
            // id is bound to it.
            var videoUpdateManager = new NullVideoUpdateManager();

            // Passing null as the audio player makes GetPlaybackControllerForStreaming return the
            // plain video playback controller.
            return GetTucsonController(elementCreationMonitor, id, videoHandler, videoUpdateManager, null);
        }

        private ITucsonController GetTucsonController(
            ICreationMonitor<IElement> elementCreationMonitor,
            int id,
            IVideoHandler videoHandler,
            IUpdateManager<IVideoable> videoUpdateManager,
            IAudioPlayer audioPlayer)
        {
            // The overlay update manager is bound to this overlay handler and uses the controller
            // id as its graphic id, matching the video id given to the video update manager.
            var overlayHandler = _container.Resolve<UI.Tucson.Transport.OverlayHandler>();

            IUpdateManager<IRasterizable> overlayUpdateManager =
                _container.Resolve<IUpdateManager<IRasterizable>>(
                    new ParameterOverride("overlayHandler", overlayHandler),
                    new ParameterOverride("graphicId", id));

            var registrar = _container.Resolve<IRegistrar>(
                new ParameterOverride("videoHandler", videoHandler),
                new ParameterOverride("videoUpdateManager", videoUpdateManager),
                new ParameterOverride("overlayUpdateManager", overlayUpdateManager));

            var playbackController = GetPlaybackControllerForStreaming(videoHandler, audioPlayer);

            return new TucsonController(
                elementCreationMonitor,
                videoHandler,
                overlayHandler,
                registrar,
                playbackController,
                id,
                _memoryManager,
                _monitorConfigRepository.GetDecoderScreenBounds());
        }

        private IPlaybackController GetPlaybackControllerForStreaming(
            IVideoHandler videoHandler,
            IAudioPlayer audioPlayer)
        {
            // The video controller is always resolved first. With an audio player it becomes the
            // inner controller of an AudioVideoPlaybackController; otherwise it is returned as it
            // is.
            var videoPlaybackController = _container
                .Resolve<IPlaybackController>(
                    typeof(VideoPlaybackController).Name,
                    new ParameterOverride("videoHandler", videoHandler));

            if (audioPlayer == null)
            {
                return videoPlaybackController;
            }

            return _container.Resolve<IPlaybackController>(
                typeof(AudioVideoPlaybackController).Name,
                new ParameterOverride(
                    "videoPlaybackController",
                    videoPlaybackController),
                new ParameterOverride("audioPlayer", audioPlayer));
        }

        private void Controller_Disposing(object sender, EventArgs e)
        {
            // Relies on the sender being the controller that raised Disposing. Unsubscribing here
            // means a second Disposing from the same controller no longer reaches this handler.
            var controller = sender as ITucsonController;
            controller.Disposing -= Controller_Disposing;
            // TryRemove reuses the controller variable as its out argument, and the count logged
            // next is taken after removal.
            _controllers.TryRemove(controller.Id, out controller);
            Log.Debug($"{_controllers.Count} {nameof(ITucsonController)} instances remaining.");
        }

        public VideoEndPoint GetVideoEndPoint(
            IReadOnlyList<ISerDataInterface> dataInterfaces,
            ISerDataSource metadataDataSource,
            string extraUriParameters,
            bool preferStepDown = false)
        {
            // First throws InvalidOperationException when no RTP unicast interface exists.
            var primaryInterface = dataInterfaces.First(p => p.Protocol == StreamProtocol.STREAM_PROTOCOL_RTP_UNICAST);
            // The step-down is the next RTP interface with a different endpoint. For example,
            // interfaces A, A, B give primary A and step-down B, while A, A give no step-down.
            var secondaryInterface = dataInterfaces.FirstOrDefault(
                p => p.Protocol == StreamProtocol.STREAM_PROTOCOL_RTP_UNICAST &&
                     p.EndPoint != primaryInterface?.EndPoint);

            // The extra parameters are appended verbatim, with no separator added.
            var videoEndPoint = $"{primaryInterface?.EndPoint}{extraUriParameters}";
            var stepDownVideoEndPoint = secondaryInterface == null
                ? null
                : $"{secondaryInterface.EndPoint}{extraUriParameters}";

            // The metadata interface is chosen to match the primary video interface's multicast
            // setting.
            var metadataEndPoint = GetMetadataEndpoint(
                metadataDataSource,
                extraUriParameters,
                primaryInterface.IsMulticast);

            // With preferStepDown the secondary becomes the video endpoint and no step-down is
            // left. Without a secondary the flag has no effect.
            if (preferStepDown && secondaryInterface != null)
            {
                videoEndPoint = stepDownVideoEndPoint;
                stepDownVideoEndPoint = null;
            }

            return new VideoEndPoint(videoEndPoint, stepDownVideoEndPoint, metadataEndPoint);
        }

        private string GetMetadataEndpoint(
            ISerDataSource metadataDataSource,
            string extraUriParameters,
            bool isVideoMultiCast)
        {
            // Takes the first metadata interface whose multicast flag matches the video. A null
            // source, a null interface list or no match gives an empty string.
            var metadataEndPoint = metadataDataSource?.DataInterfaces?.FirstOrDefault(
                di => di.IsMulticast == isVideoMultiCast)?.EndPoint ?? string.Empty;

            // The suffix is added only to a real endpoint, so a missing metadata endpoint stays
            // empty instead of becoming just the parameters.
            if (metadataEndPoint.Length > 0)
            {
                metadataEndPoint += extraUriParameters;
            }

            return metadataEndPoint;
        }

        private async Task<VideoEndPoint> GetJpegPullEndPoint(IJpegPullController controller)
        {
            // The endpoint is built from the frame pull URI alone.
            var frameUri = await controller.FramePullUri();
            return new VideoEndPoint(frameUri);
        }
    }
}
