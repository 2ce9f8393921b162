/*
 * Turns a search result clip into start and end times parsed from its strings, with a duration
 * rounded to one decimal place. Equality uses only the two times, so a collection can spot the
 * same result arriving twice.
 */
using System;
using Dranetia.Phoenix.Common;
using Dranetia.Serenity.Interfaces;

namespace Dranetia.Phoenix.Services.PixelSearch
{
    public class PixelSearchClip : NotifyPropertyChangedBase, IEquatable<PixelSearchClip>
    {
        public PixelSearchClip(ISerClip serClip)
        {
            // A string that fails to parse becomes DateTime.MinValue, so if only the start fails
            // the duration covers the span from year one to the end time.
            StartTime = !DateTime.TryParse(serClip.StartTime, out var tempStart) ? DateTime.MinValue : tempStart;
            EndTime = !DateTime.TryParse(serClip.EndTime, out var tempEnd) ? DateTime.MinValue : tempEnd;
            // One decimal place: a span of 12.345 seconds gives 12.3.
            DurationInSeconds = Math.Round((EndTime - StartTime).TotalSeconds, 1);
        }

        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
        public double DurationInSeconds { get; }

        public override string ToString()
        {
            var duration = EndTime - StartTime;
            return $"{StartTime} - {Math.Round(duration.TotalSeconds, 1)} sec";
        }

        public bool Equals(PixelSearchClip other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return StartTime.Equals(other.StartTime) && EndTime.Equals(other.EndTime);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PixelSearchClip);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the start hash before the XOR means clips with start and end swapped
                // usually hash differently.
                return (StartTime.GetHashCode() * 397) ^ EndTime.GetHashCode();
            }
        }
    }
}
