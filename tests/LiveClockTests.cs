/*
 * Checks that the shared LiveClock singleton raises PropertyChanged for LiveTime and LiveTimeUtc
 * while enabled, and raises nothing once disabled. The names go into a ConcurrentQueue because the
 * event may be raised off the test thread.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading.Tasks;
using Dranetia.Phoenix.Services.Time;
using Xunit;

namespace Dranetia.Phoenix.Services.Tests
{
    public class LiveClockTests
    {
        [Fact]
        public async Task NotifiesTheLiveTimesOnlyWhileEnabled()
        {
            var clock = LiveClock.Instance;
            var names = new ConcurrentQueue<string>();
            PropertyChangedEventHandler handler = (s, e) => names.Enqueue(e.PropertyName);
            clock.PropertyChanged += handler;
            try
            {
                // Polls for up to 30 × 100 ms, three seconds in all, and stops as soon as two
                // names have arrived.
                for (var i = 0; i < 30 && names.Count < 2; i++)
                {
                    await Task.Delay(100);
                }

                Assert.Contains(nameof(LiveClock.LiveTime), names);
                Assert.Contains(nameof(LiveClock.LiveTimeUtc), names);

                clock.IsEnabled = false;
                // The short wait lets a notification already under way land before the queue is
                // cleared, so the next 1.5 seconds count only what is raised after disabling.
                await Task.Delay(100);
                names.Clear();
                await Task.Delay(1500);
                Assert.Empty(names);
            }
            finally
            {
                // The clock is one instance for the whole process, so it is re-enabled and the
                // handler removed even when an assertion fails.
                clock.IsEnabled = true;
                clock.PropertyChanged -= handler;
            }
        }
    }
}
