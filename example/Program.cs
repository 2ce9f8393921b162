/*
 * Builds a Unity container in which one Application object stands for several application
 * interfaces, resolves the controller factory, and creates a controller for each of three sets of
 * in-memory data interfaces. For each controller it prints which video handler, playback
 * controller and endpoints came back. It then drives a JpegPullController over the shared JPEG
 * interface through a 2x replay from an hour ago, a return to live and disposal, printing that
 * interface's newest session after each step. Last, it waits for one LiveClock property change,
 * disposes the factory and prints how many Disposing events were counted.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using NodaTime;
using Unity;
using Dranetia.Phoenix.Common.Threading;
using Dranetia.Phoenix.Common.Util;
using Dranetia.Phoenix.DataTypes.Enum;
using Dranetia.Phoenix.DataTypes.Streaming;
using Dranetia.Phoenix.DataTypes.Video;
using Dranetia.Phoenix.Services.Time;
using Dranetia.Phoenix.Services.Video;
using Dranetia.Phoenix.UI.Tucson;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Core.Configuration;
using Dranetia.Phoenix.UI.Tucson.Core.JpegPull;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;
using Dranetia.Phoenix.UI.Tucson.Properties;
using Dranetia.Phoenix.UI.Tucson.SourceManagers;
using Dranetia.Serenity.InMemory;
using Dranetia.Serenity.Interfaces;
using Dranetia.Serenity.Interfaces.Transport;

namespace Dranetia.Phoenix.Services.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            // The application's part: its container, clock, serializer and the interfaces that it implements.
            var application = new Application();
            var container = new UnityContainer();
            TucsonModule.Register(container);
            // These registrations come after TucsonModule.Register, and in Unity a later
            // registration for the same type replaces an earlier one, so these take precedence
            // over any the module made.
            container.RegisterInstance<IClock>(SystemClock.Instance);
            container.RegisterInstance<ISerenitySerializer>(new SerenitySerializer());
            // The same Application instance is registered under five interfaces, so each of them
            // resolves to that one object.
            container.RegisterInstance<ISchedulerFactory>(application);
            container.RegisterInstance<ITimestampProvider>(application);
            container.RegisterInstance<IMemoryManager>(application);
            container.RegisterInstance<IMonitorConfigRepository>(application);
            container.RegisterInstance<ITucsonConfig>(application);
            // Singleton lifetime means every Resolve of ITucsonControllerFactory gives this same
            // instance, which is the one disposed at the end.
            container.RegisterSingleton<ITucsonControllerFactory, TucsonControllerFactory>();
            var factory = container.Resolve<ITucsonControllerFactory>();

            // A stand-in camera: two RTP streams, a JPEG stream and a metadata source.
            const StreamProtocol rtp = StreamProtocol.STREAM_PROTOCOL_RTP_UNICAST;
            // jpeg is shared by the RTP set, the JPEG pull set and the JpegPullController below,
            // so its Sessions list gathers sessions from all of them, while Describe reads only
            // the last.
            var jpeg = new InMemoryDataInterface("http://localhost:8080/cameras/front%20door", StreamProtocol.STREAM_PROTOCOL_JPEG_UNICAST, false);
            var rtpInterfaces = new ISerDataInterface[]
            {
                new InMemoryDataInterface("rtsp://localhost:554/cameras/1/high", rtp, false),
                new InMemoryDataInterface("rtsp://localhost:554/cameras/1/low", rtp, false),
                jpeg
            };
            var metadata = new InMemoryDataSource(
                new[] { new InMemoryDataInterface("rtsp://localhost:554/cameras/1/metadata", rtp, false) },
                Array.Empty<(DateTime, DateTime)>());
            var configuration = new VideoConfiguration
            {
                ExtraUrlParameters = "?transport=tcp",
                AvailableBandwidth = ServerConnectionBandwidth.Fifty
            };

            // Incremented by every controller's Disposing handler and read once the factory has
            // been disposed.
            var disposed = 0;
            // Each tuple pairs a label with the interfaces handed to Create, and the last set is
            // empty, giving a controller with no video interfaces.
            foreach (var (name, dataInterfaces) in new[] { ("RTP", rtpInterfaces), ("JPEG pull", new ISerDataInterface[] { jpeg }), ("No video", Array.Empty<ISerDataInterface>()) })
            {
                // The cast throws InvalidCastException if Create returns anything other than a
                // TucsonController.
                var controller = (TucsonController)await factory.Create(null, dataInterfaces, metadata, null, application, null, configuration);
                controller.Disposing += (s, e) => disposed++;
                // Only these two handler types are probed: for any other type both as-casts give
                // null, endPoint stays null and no endpoint line is printed.
                var endPoint = (controller.VideoHandler as VideoHandler)?.VideoEndPoint ?? (controller.VideoHandler as JpegPullVideoHandler)?.VideoEndPoint;
                Console.WriteLine($"{name} controller {controller.Id}: {controller.VideoHandler.GetType().Name}, {controller.PlaybackController.GetType().Name}");
                if (endPoint != null)
                {
                    Console.WriteLine($"  video {endPoint.Video}, step-down {endPoint.StepDownVideo}, metadata {endPoint.Metadata}");
                }
            }

            Console.WriteLine($"JPEG session opened by the factory: {Describe(jpeg)}");

            var clock = SystemClock.Instance;
            var pullController = new JpegPullController(jpeg, clock, null, application, Quality.Ninety, new SerenitySerializer());
            Console.WriteLine($"Frame link: {await pullController.FramePullUri()}");
            Console.WriteLine($"  session {Describe(jpeg)}");
            // The anchor is one hour back with speed 2 from wall time now, so ten seconds of wall
            // time later playback sits at the anchor plus twenty seconds.
            var anHourAgo = clock.GetCurrentInstant() - Duration.FromHours(1);
            await pullController.Play(new PlayParameter(anHourAgo, 2, clock.GetCurrentInstant()));
            Console.WriteLine($"Play at {anHourAgo} at 2x: session {Describe(jpeg)}");
            await pullController.Play(PlayParameter.CreateLivePlayParameter(Settings.Default.LiveBuffer));
            Console.WriteLine($"Go live: session {Describe(jpeg)}");
            pullController.Dispose();
            Console.WriteLine($"Dispose: session {Describe(jpeg)}");

            // TrySetResult, unlike SetResult, does not throw when later ticks arrive after the
            // first one has completed the task, and the handler stays subscribed.
            var tick = new TaskCompletionSource<string>();
            LiveClock.Instance.PropertyChanged += (s, e) => tick.TrySetResult(e.PropertyName);
            Console.WriteLine($"LiveClock tick: {await tick.Task} {LiveClock.Instance.LiveTime:O}");

            // disposed is read only after DisposeAsync has finished, so it counts the Disposing
            // events raised up to that point.
            await factory.DisposeAsync();
            Console.WriteLine($"Factory disposed {disposed} controllers");
        }

        private static string Describe(InMemoryDataInterface dataInterface)
        {
            // Only the newest session, the last one in Sessions, is described.
            var session = dataInterface.Sessions[dataInterface.Sessions.Count - 1];
            // A non-live session prints its time in round-trip O format and its speed, for example
            // x2 after a 2x play.
            var state = session.IsLive ? "live" : $"at {session.Time:O} x{session.Speed}";
            return $"{session.DataLink.OriginalString} quality {session.Quality}, {state}{(session.IsDeleted ? ", deleted" : "")}";
        }
    }

    // The application-side interfaces that the factory and the controllers are handed.
    internal class Application : ISchedulerFactory, ITimestampProvider, ITucsonConfig, IMemoryManager, IMonitorConfigRepository, IReceiveStreamMessages
    {
        // A console program has no UI thread.
        public TaskScheduler GetUIScheduler() => TaskScheduler.Default;

        public Rectangle GetDecoderScreenBounds() => new Rectangle(0, 0, 1920, 1080);

        /// <summary>
        /// Writes the error and returns an already completed task.
        /// </summary>
        public Task OnError(BasicStreamErrorMessage message)
        {
            Console.WriteLine($"Stream error: {message.Error}");
            return Task.CompletedTask;
        }
    }
}
