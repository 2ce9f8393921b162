/*
 * Exercises JpegPullController over in-memory cameras. Each test builds a controller from a data
 * interface, a fake clock fixed at Now, an optional play parameter, Quality.Fifty, a serializer
 * and TestApplication as the stream-error receiver. It then drives FramePullUri, Play,
 * StopSession, EnterGap, Dispose or OnErrorDuringFramePull, and checks the sessions the camera
 * recorded and the errors TestApplication collected. FailingDataInterface makes every session
 * action fail with a chosen exception, which is how the tests check the mapping from server
 * failures to stream errors. xUnit builds a new instance per test, so the clock, the error list
 * and the camera start fresh each time.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Functional.Option;
using NodaTime;
using NodaTime.Testing;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.Services.Video;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;
using Dranetia.Serenity.Exceptions;
using Dranetia.Serenity.InMemory;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Interfaces.Transport;
using Dranetia.Serenity.Resources;
using Xunit;

namespace Dranetia.Phoenix.Services.Tests
{
    public class JpegPullControllerTests
    {
        /// <summary>
        /// The escaped space stays escaped in the expected pull URIs, which are this string plus
        /// the in-memory session suffix /mjpeg/n, with n counting the camera's sessions from 1.
        /// </summary>
        private const string EndPoint = "http://localhost:8080/cameras/front%20door";
        private static readonly Instant Now = Instant.FromUtc(2026, 12, 10, 12, 0);
        private static readonly Instant AnHourAgo = Now - Duration.FromHours(1);
        private static readonly PlayParameter Live = PlayParameter.CreateLivePlayParameter(TimeSpan.FromSeconds(2));

        /// <summary>
        /// The fake clock moves only when a test advances it, so the playback position the
        /// controller derives from it is exact.
        /// </summary>
        private readonly FakeClock _clock = new FakeClock(Now);
        private readonly TestApplication _application = new TestApplication();
        /// <summary>
        /// JPEG unicast, not multicast, with live video available; each session it creates is
        /// appended to Sessions, so tests address sessions by creation order.
        /// </summary>
        private readonly InMemoryDataInterface _camera = new InMemoryDataInterface(EndPoint, StreamProtocol.STREAM_PROTOCOL_JPEG_UNICAST, false);

        [Fact]
        public async Task PullsFramesLiveThenPlaysBackAndGoesLive()
        {
            // With no play parameter the first session opens live: the in-memory session goes live
            // exactly when its creation arguments carry no Time.
            var controller = CreateController(_camera, null);

            Assert.Equal(EndPoint + "/mjpeg/1", await controller.FramePullUri());
            var session = Assert.Single(_camera.Sessions);
            Assert.True(session.IsLive);
            // Quality.Fifty, passed in by CreateController, reaches the session as 50.
            Assert.Equal(50, session.Quality);

            // The same session is expected to be reused for playback, taking the parameter's start
            // as Time and its speed as Speed; of the in-memory session's members, only SaveAsync
            // clears IsLive.
            await controller.Play(new PlayParameter(AnHourAgo, 2, Now));
            Assert.False(session.IsLive);
            Assert.Equal(AnHourAgo.ToDateTimeUtc(), session.Time);
            Assert.Equal(2, session.Speed);

            await controller.Play(Live);
            Assert.True(session.IsLive);

            // The in-memory DeleteAsync completes synchronously, so IsDeleted is already set when
            // Dispose returns.
            controller.Dispose();
            Assert.True(session.IsDeleted);
            Assert.Empty(_application.Errors);
        }

        [Fact]
        public async Task ReopensAStoppedSessionWherePlaybackStandsNow()
        {
            var controller = CreateController(_camera, new PlayParameter(AnHourAgo, 2, Now));
            await controller.FramePullUri();

            // StopSession is expected to delete the first session, and the next FramePullUri opens
            // a second one.
            await controller.StopSession();
            // Ten seconds pass at speed 2, so playback now stands 20 seconds past AnHourAgo; that
            // is the Time the reopened session must carry, and it is not live.
            _clock.AdvanceSeconds(10);
            Assert.Equal(EndPoint + "/mjpeg/2", await controller.FramePullUri());
            Assert.True(_camera.Sessions[0].IsDeleted);
            Assert.Equal((AnHourAgo + Duration.FromSeconds(20)).ToDateTimeUtc(), _camera.Sessions[1].Time);
            Assert.False(_camera.Sessions[1].IsLive);

            await controller.Play(Live);
            // EnterGap is expected to drop the session as well, since the following FramePullUri
            // creates a third one, and after Play(Live) that one opens live.
            await controller.EnterGap();
            await controller.FramePullUri();
            Assert.True(_camera.Sessions[2].IsLive);
            Assert.Empty(_application.Errors);
        }

        /// <summary>
        /// Both the HTTP status and the Serenity code decide the stream error. A 403 with
        /// LiveStreamNotAvailable and a 409 with EventPositionNotAvailable get specific errors,
        /// while a 404 with the same code and a 500 give General as an HttpErrorMessage carrying
        /// the status. An expected status of 0 accepts a message that is not an HttpErrorMessage,
        /// through the ?? 0 below.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.Forbidden, SerenityCode.LiveStreamNotAvailable, StreamError.LiveStreamNotAvailable, 0)]
        [InlineData(HttpStatusCode.Conflict, SerenityCode.EventPositionNotAvailable, StreamError.EventStreamFrameNotAvailable, 0)]
        [InlineData(HttpStatusCode.NotFound, SerenityCode.EventPositionNotAvailable, StreamError.General, 404)]
        [InlineData(HttpStatusCode.InternalServerError, SerenityCode.Unknown, StreamError.General, 500)]
        public async Task ServerErrorsDuringASessionActionReachTheCell(HttpStatusCode httpCode, SerenityCode code, StreamError expected, int expectedStatusCode)
        {
            // Creating the session succeeds because FailingDataInterface returns itself; only the
            // action that the playback request triggers fails.
            var controller = CreateController(new FailingDataInterface(new SerenityException(httpCode, code)), null);

            await controller.Play(new PlayParameter(AnHourAgo, 1, Now));

            var message = Assert.Single(_application.Errors);
            Assert.Equal(expected, message.Error);
            Assert.Equal(expectedStatusCode, (message as HttpErrorMessage)?.StatusCode ?? 0);
        }

        [Fact]
        public async Task OtherSessionFailuresAreMappedOrDropped()
        {
            var playback = new PlayParameter(AnHourAgo, 1, Now);
            // A 403 with SystemBusy during playback, and a non-Serenity failure while going live,
            // are both expected to be dropped without a stream error.
            await CreateController(new FailingDataInterface(new SerenityException(HttpStatusCode.Forbidden, SerenityCode.SystemBusy)), null).Play(playback);
            await CreateController(new FailingDataInterface(new InvalidOperationException()), null).Play(Live);
            Assert.Empty(_application.Errors);

            // The same non-Serenity failure is reported as General when it happens during
            // playback.
            await CreateController(new FailingDataInterface(new InvalidOperationException()), null).Play(playback);
            Assert.Equal(StreamError.General, Assert.Single(_application.Errors).Error);
            _application.Errors.Clear();

            // The Serenity exception inside an AggregateException is expected to be unwrapped and
            // mapped as if thrown alone, which gives status 404.
            var wrapped = new AggregateException(new SerenityException(HttpStatusCode.NotFound, SerenityCode.Unknown));
            await CreateController(new FailingDataInterface(wrapped), null).Play(playback);
            Assert.Equal(404, Assert.IsType<HttpErrorMessage>(Assert.Single(_application.Errors)).StatusCode);
            _application.Errors.Clear();

            // Without live video the in-memory session constructor throws a 403
            // LiveStreamNotAvailable when no Time is given, so creation fails synchronously and
            // nothing is added to Sessions.
            var noLive = new InMemoryDataInterface(EndPoint, StreamProtocol.STREAM_PROTOCOL_JPEG_UNICAST, false, liveAvailable: false);
            var noLiveController = CreateController(noLive, null);
            // The failed creation leaves no pull URI, and the error is reported as
            // LiveStreamNotAvailable.
            Assert.Null(await noLiveController.FramePullUri());
            Assert.Equal(StreamError.LiveStreamNotAvailable, Assert.Single(_application.Errors).Error);
            _application.Errors.Clear();

            // A failed creation is not kept: the next action opens a session where playback now stands.
            await noLiveController.Play(playback);
            Assert.Empty(_application.Errors);
            // The one session is the playback one: it carries a Time, so it never tries to go live
            // and cannot hit the missing live stream.
            Assert.False(Assert.Single(noLive.Sessions).IsLive);
        }

        /// <summary>
        /// The frame puller's body is read with SerenitySerializer, which matches "code"
        /// case-insensitively and reads the enum by name. A 403 with FrameNotFound becomes
        /// EventStreamFrameNotAvailable at speed 0 and NoVideo at speed 1, and a 403 with
        /// SystemBusy reports nothing. A 500, or a body that is not JSON, is passed on as an
        /// HttpErrorMessage from the frame puller.
        /// </summary>
        [Fact]
        public async Task FramePullErrorsAreMappedFromTheServersErrorBody()
        {
            const string frameNotFound = "{\"code\":\"FrameNotFound\"}";
            Assert.Equal(StreamError.EventStreamFrameNotAvailable, (await PullError(0, 403, frameNotFound)).Error);
            Assert.Equal(StreamError.NoVideo, (await PullError(1, 403, frameNotFound)).Error);
            Assert.Null(await PullError(1, 403, "{\"code\":\"SystemBusy\"}"));
            Assert.Equal("frame puller", Assert.IsType<HttpErrorMessage>(await PullError(1, 500, frameNotFound)).Sender);
            Assert.Equal("frame puller", Assert.IsType<HttpErrorMessage>(await PullError(1, 403, "not json")).Sender);
        }

        /// <summary>
        /// Clears the error list, builds a controller playing back from AnHourAgo at the given
        /// speed, and feeds it one frame-pull failure with that status and body. It returns the one
        /// error reported, or null; SingleOrDefault throws if more than one was reported.
        /// </summary>
        private async Task<BasicStreamErrorMessage> PullError(double speed, int statusCode, string body)
        {
            _application.Errors.Clear();
            var controller = CreateController(_camera, new PlayParameter(AnHourAgo, speed, Now));
            var message = new HttpErrorMessage(null, HttpErrorMessage.Reasons.HttpFailure, Option.Create(statusCode), "frame puller")
            {
                DebugInfo = body
            };

            await controller.OnErrorDuringFramePull(message);
            return _application.Errors.SingleOrDefault();
        }

        /// <summary>
        /// A null play parameter makes the controller start live, as the first test shows.
        /// </summary>
        private JpegPullController CreateController(ISerDataInterface dataInterface, PlayParameter playParameter)
        {
            return new JpegPullController(dataInterface, _clock, playParameter, _application, Quality.Fifty, new SerenitySerializer());
        }

        // A session whose every action fails with the given exception; it reports itself live.
        private class FailingDataInterface : ISerDataInterface, ISerDataSession
        {
            private readonly Exception _failure;

            public FailingDataInterface(Exception failure)
            {
                _failure = failure;
            }

            public string EndPoint => "http://localhost/failing";

            public StreamProtocol Protocol => StreamProtocol.STREAM_PROTOCOL_JPEG_UNICAST;

            public bool IsMulticast => false;

            public Uri DataLink => new Uri(EndPoint);

            public bool IsLive => true;

            public double Speed { get; set; }

            public DateTime Time { get; set; }

            /// <summary>
            /// The interface is its own session, so creation always succeeds and every later call
            /// lands on the same object.
            /// </summary>
            public Task<ISerDataSession> CreateMjpegDataSession(SerNewMjpegDataSession args) => Task.FromResult<ISerDataSession>(this);

            /// <summary>
            /// Task.FromException returns an already faulted task, so the failure surfaces when the
            /// controller awaits the action, not when it calls it.
            /// </summary>
            public Task GoLiveAsync() => Task.FromException(_failure);

            public Task SaveAsync() => Task.FromException(_failure);

            public Task DeleteAsync() => Task.FromException(_failure);
        }
    }
}
