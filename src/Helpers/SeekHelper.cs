/*
 * Clamps playback times into the range from zero to the track duration, treating a negative
 * duration as zero, so the result is then always zero.
 */
using System;

namespace Mp3Reviewer.Helpers;

public static class SeekHelper
{
    /// <summary>
    /// Returns a value clamped to [0, duration] based on current position plus delta.
    /// </summary>
    public static TimeSpan ClampSeek(TimeSpan current, TimeSpan delta, TimeSpan duration)
    {
        if (duration < TimeSpan.Zero)
        {
            duration = TimeSpan.Zero;
        }

        // Example with a 60s duration: 55s plus 10s gives 65s and returns 60s; 5s minus 10s gives
        // -5s and returns zero.
        var target = current + delta;

        if (target < TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }

        if (target > duration)
        {
            return duration;
        }

        return target;
    }

    public static TimeSpan ClampPosition(TimeSpan position, TimeSpan duration)
    {
        if (position < TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }

        if (duration < TimeSpan.Zero)
        {
            duration = TimeSpan.Zero;
        }

        if (position > duration)
        {
            return duration;
        }

        return position;
    }
}
