/*
 * Serves as every application-side service that the controllers and the factory need, each with
 * fixed answers. OnError appends each stream error to Errors in arrival order, and the tests read
 * and clear that list between steps.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Dranetia.Phoenix.Common.Threading;
using Dranetia.Phoenix.Common.Util;
using Dranetia.Phoenix.UI.Tucson.Core;
using Dranetia.Phoenix.UI.Tucson.Core.Configuration;
using Dranetia.Phoenix.UI.Tucson.Core.Messages;

namespace Dranetia.Phoenix.Services.Tests
{
    // The application-side interfaces, as the client hands them in; it keeps the stream errors it receives.
    public class TestApplication : ISchedulerFactory, ITimestampProvider, ITucsonConfig, IMemoryManager, IMonitorConfigRepository, IReceiveStreamMessages
    {
        public List<BasicStreamErrorMessage> Errors { get; } = new List<BasicStreamErrorMessage>();

        /// <summary>
        /// UI work is scheduled on the default thread-pool scheduler, so no UI thread is needed.
        /// </summary>
        public TaskScheduler GetUIScheduler() => TaskScheduler.Default;

        public Rectangle GetDecoderScreenBounds() => new Rectangle(0, 0, 1920, 1080);

        public Task OnError(BasicStreamErrorMessage message)
        {
            Errors.Add(message);
            return Task.CompletedTask;
        }
    }
}
