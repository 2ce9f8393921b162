/*
 * Checks TucsonControllerFactory as resolved from a Unity container that holds TucsonModule's
 * registrations, the system clock, a SerenitySerializer and TestApplication for each
 * application-side interface. The tests cover which video handler and playback controller are
 * built from an ordered list of data interfaces, and how end points combine with
 * ExtraUrlParameters. They also cover the argument checks of the Xport path and the disposal of
 * the controllers the factory made.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NodaTime;
using Unity;
using Dranetia.Phoenix.Common.Threading;
using Dranetia.Phoenix.Common.Util;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.DataTypes.Video;
using Dranetia.Phoenix.Services.Video;
using Dranetia.Phoenix.UI.Tucson;
using Dranetia.Phoenix.UI.Tucson.Controls;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Core.Configuration;
using Dranetia.Phoenix.UI.Tucson.Core.JpegPull;
using Dranetia.Phoenix.UI.Tucson.SourceManagers;
using Dranetia.Serenity.InMemory;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Interfaces.Transport;
using Xunit;

namespace Dranetia.Phoenix.Services.Tests
{
    public class TucsonControllerFactoryTests
    {
        private const StreamProtocol Rtp = StreamProtocol.STREAM_PROTOCOL_RTP_UNICAST;

        private static readonly ISerDataInterface High = new InMemoryDataInterface("rtsp://localhost/high", Rtp, false);
        private static readonly ISerDataInterface Low = new InMemoryDataInterface("rtsp://localhost/low", Rtp, false);
        /// <summary>
        /// Lists a multicast interface before a unicast one; the expected metadata end point is the
        /// unicast one, so the multicast entry is passed over. The source has no recorded clips.
        /// </summary>
        private static readonly ISerDataSource Metadata = new InMemoryDataSource(
            new[] { new InMemoryDataInterface("rtsp://localhost/metadata-multicast", Rtp, true), new InMemoryDataInterface("rtsp://localhost/metadata", Rtp, false) },
            Array.Empty<(DateTime, DateTime)>());

        private readonly TestApplication _application = new TestApplication();
        /// <summary>
        /// A new instance per test, so Assert.Single on its sessions sees only the session that
        /// this test opened.
        /// </summary>
        private readonly InMemoryDataInterface _jpeg = new InMemoryDataInterface("http://localhost/jpeg", StreamProtocol.STREAM_PROTOCOL_JPEG_UNICAST, false);
        /// <summary>
        /// "?tcp" is expected on each RTP end point, and bandwidth Fifty is expected to give JPEG
        /// sessions Quality.Fifty.
        /// </summary>
        private readonly VideoConfiguration _configuration = new VideoConfiguration { ExtraUrlParameters = "?tcp", AvailableBandwidth = ServerConnectionBandwidth.Fifty };
        private readonly ITucsonControllerFactory _factory;

        public TucsonControllerFactoryTests()
        {
            var container = new UnityContainer();
            TucsonModule.Register(container);
            container.RegisterInstance<IClock>(SystemClock.Instance);
            container.RegisterInstance<ISerenitySerializer>(new SerenitySerializer());
            container.RegisterInstance<ISchedulerFactory>(_application);
            container.RegisterInstance<ITimestampProvider>(_application);
            container.RegisterInstance<IMemoryManager>(_application);
            container.RegisterInstance<IMonitorConfigRepository>(_application);
            container.RegisterInstance<ITucsonConfig>(_application);
            // Registered as a singleton and resolved once per test instance into _factory.
            container.RegisterSingleton<ITucsonControllerFactory, TucsonControllerFactory>();
            _factory = container.Resolve<ITucsonControllerFactory>();
        }

        [Fact]
        public async Task CreatesAnRtpControllerWithItsEndPointsAndAudio()
        {
            // High is RTP and comes first, so an RTP handler is built. The JPEG interface between
            // High and Low is passed over, and Low becomes the step-down stream. Because an audio
            // player is given, playback goes through an AudioVideoPlaybackController that wraps a
            // VideoPlaybackController holding the same handler.
            var controller = await Create(new[] { High, _jpeg, Low }, new AudioPlayer());

            var handler = Assert.IsType<VideoHandler>(controller.VideoHandler);
            Assert.Equal("rtsp://localhost/high?tcp", handler.VideoEndPoint.Video);
            Assert.Equal("rtsp://localhost/low?tcp", handler.VideoEndPoint.StepDownVideo);
            Assert.Equal("rtsp://localhost/metadata?tcp", handler.VideoEndPoint.Metadata);
            var playback = Assert.IsType<AudioVideoPlaybackController>(controller.PlaybackController);
            Assert.Same(handler, Assert.IsType<VideoPlaybackController>(playback.VideoPlaybackController).VideoHandler);
        }

        [Fact]
        public async Task CreatesByTheFirstInterfacesProtocol()
        {
            // Without audio, the playback controller is the plain VideoPlaybackController over the
            // same handler.
            var rtp = await Create(new[] { High }, null);
            Assert.Same(rtp.VideoHandler, Assert.IsType<VideoPlaybackController>(rtp.PlaybackController).VideoHandler);

            // The JPEG interface comes first, so a JPEG pull handler is built even though an RTP
            // interface follows. It opens one MJPEG session, whose data link becomes the handler's
            // video end point.
            var jpeg = await Create(new ISerDataInterface[] { _jpeg, High }, null);
            var session = Assert.Single(_jpeg.Sessions);
            Assert.Equal(session.DataLink.OriginalString, Assert.IsType<JpegPullVideoHandler>(jpeg.VideoHandler).VideoEndPoint.Video);
            Assert.Equal((int)Quality.Fifty, session.Quality);
            // A bandwidth value with no name, cast from 99, is expected to convert to
            // Quality.Ninety.
            Assert.Equal(Quality.Ninety, new BandwidthToQualityConverter().ConvertBandwidthToQuality((ServerConnectionBandwidth)99));

            // An empty list builds a NullVideoHandler and reports no error.
            var none = await Create(Array.Empty<ISerDataInterface>(), null);
            Assert.IsType<NullVideoHandler>(none.VideoHandler);
            Assert.Empty(_application.Errors);
        }

        [Fact]
        public void CreatesAStreamingControllerForAnXportEndPointAndRefusesMissingArguments()
        {
            var endPoint = new VideoEndPoint("rtsp://localhost/export");
            var param = PlayParameter.CreateLivePlayParameter(TimeSpan.FromSeconds(2));
            var monitor = new CreationMonitor();

            // The Xport path keeps the given end point object itself, and the fifth argument may
            // be null.
            var controller = (TucsonController)_factory.CreateForXportPlayer(monitor, endPoint, param, _application, null, _configuration);
            Assert.Same(endPoint, Assert.IsType<VideoHandler>(controller.VideoHandler).VideoEndPoint);

            // Each required argument is checked for null, and ParamName names the argument.
            Assert.Equal("elementCreationMonitor", Assert.Throws<ArgumentNullException>(() => _factory.CreateForXportPlayer(null, endPoint, param, _application, null, _configuration)).ParamName);
            Assert.Equal("endpoint", Assert.Throws<ArgumentNullException>(() => _factory.CreateForXportPlayer(monitor, null, param, _application, null, _configuration)).ParamName);
            Assert.Equal("param", Assert.Throws<ArgumentNullException>(() => _factory.CreateForXportPlayer(monitor, endPoint, null, _application, null, _configuration)).ParamName);
            Assert.Equal("messageReceiver", Assert.Throws<ArgumentNullException>(() => _factory.CreateForXportPlayer(monitor, endPoint, param, null, null, _configuration)).ParamName);
        }

        [Fact]
        public async Task DisposesEachControllerStillAliveOnce()
        {
            var first = await Create(new[] { High }, null);
            var second = await Create(new[] { High }, null);
            // Each controller gets its own Id.
            Assert.NotEqual(first.Id, second.Id);
            var disposed = new List<int>();
            first.Disposing += (s, e) => disposed.Add(first.Id);
            second.Disposing += (s, e) => disposed.Add(second.Id);

            // first is disposed on its own, then the factory is disposed twice. The expected list
            // holds first once and second once, in that order. TucsonController raises Disposing
            // only on its first DisposeAsync, so a repeated call on first adds nothing.
            await first.DisposeAsync();
            await _factory.DisposeAsync();
            await _factory.DisposeAsync();

            Assert.Equal(new[] { first.Id, second.Id }, disposed);
        }

        [Fact]
        public void PrefersTheStepDownStreamWhenAsked()
        {
            // Asking for the step-down stream makes Low the video and leaves no step-down. With no
            // metadata source, the metadata end point is an empty string rather than null.
            var endPoint = ((TucsonControllerFactory)_factory).GetVideoEndPoint(new[] { High, Low }, null, "?tcp", preferStepDown: true);

            Assert.Equal("rtsp://localhost/low?tcp", endPoint.Video);
            Assert.Null(endPoint.StepDownVideo);
            Assert.Equal(string.Empty, endPoint.Metadata);
        }

        private async Task<TucsonController> Create(IReadOnlyList<ISerDataInterface> dataInterfaces, IAudioPlayer audioPlayer)
        {
            // The result is cast to TucsonController to reach its VideoHandler and
            // PlaybackController.
            return (TucsonController)await _factory.Create(null, dataInterfaces, Metadata, null, _application, audioPlayer, _configuration);
        }

        private class AudioPlayer : IAudioPlayer
        {
        }

        private class CreationMonitor : ICreationMonitor<IElement>
        {
        }
    }
}
