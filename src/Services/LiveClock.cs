/*
 * Exposes the current local and UTC time through one lazily created shared instance, whose
 * one-second timer raises change notifications for both properties so that bound views read them
 * again on each tick.
 */
using System;
using System.Timers;
using Dranetia.Phoenix.Common;

namespace Dranetia.Phoenix.Services.Time
{
    public class LiveClock : NotifyPropertyChangedBase
    {
        private static LiveClock _instance;
        private readonly Timer _updateTimer;

        private LiveClock()
        {
            _updateTimer = new Timer(interval: 1000);
            _updateTimer.Elapsed += (s, e) =>
            {
                NotifyPropertyChanged(nameof(LiveTime));
                NotifyPropertyChanged(nameof(LiveTimeUtc));
            };
            _updateTimer.Enabled = true;
        }

        public static LiveClock Instance => _instance ?? (_instance = new LiveClock());

        public DateTime LiveTime => DateTime.Now;

        public DateTime LiveTimeUtc => DateTime.UtcNow;

        public bool IsEnabled
        {
            get => _updateTimer.Enabled;
            // Setting false only stops the notifications; both time properties still read the
            // system clock on every get.
            set => _updateTimer.Enabled = value;
        }
    }
}
