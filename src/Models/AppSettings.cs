/*
 * Holds the user's preferences with their defaults, in the shape the settings service serializes,
 * and offers a check for configured folders and a deep copy.
 */
using System.Text.Json.Serialization;

namespace Mp3Reviewer.Models;

public class AppSettings
{
    public string ReviewDirectory { get; set; } = string.Empty;
    public string KeepDirectory { get; set; } = string.Empty;
    public string RejectDirectory { get; set; } = string.Empty;

    /// <summary>
    /// Seconds per seek step; the settings service clamps it to 1..120 on load and save.
    /// </summary>
    public int SeekIntervalSeconds { get; set; } = 10;
    /// <summary>
    /// Volume fraction, clamped to 0..1 by the settings service.
    /// </summary>
    public float DefaultVolume { get; set; } = 0.8f;

    public TrackEndBehavior TrackEndBehavior { get; set; } = TrackEndBehavior.Stop;
    public bool ScanSubdirectories { get; set; }
    /// <summary>
    /// How a move handles a name already taken in the destination; AppendNumber adds a (1), (2)
    /// suffix.
    /// </summary>
    public FilenameConflictStrategy ConflictStrategy { get; set; } = FilenameConflictStrategy.AppendNumber;
    public bool ConfirmReject { get; set; } = true;
    public bool ConfirmKeep { get; set; }
    public bool AutoCreateDirectories { get; set; }

    public KeyboardShortcuts Shortcuts { get; set; } = KeyboardShortcuts.CreateDefaults();

    public static AppSettings CreateDefaults() => new();

    /// <summary>
    /// Checks only that all three paths are non-blank, not that the folders exist.
    /// </summary>
    public bool AreDirectoriesConfigured()
    {
        return !string.IsNullOrWhiteSpace(ReviewDirectory) &&
               !string.IsNullOrWhiteSpace(KeepDirectory) &&
               !string.IsNullOrWhiteSpace(RejectDirectory);
    }

    /// <summary>
    /// Copies the shortcuts into a new object so edits to the copy's bindings leave this instance
    /// untouched; every other member is a value type, enum or immutable string.
    /// </summary>
    public AppSettings Clone()
    {
        return new AppSettings
        {
            ReviewDirectory = ReviewDirectory,
            KeepDirectory = KeepDirectory,
            RejectDirectory = RejectDirectory,
            SeekIntervalSeconds = SeekIntervalSeconds,
            DefaultVolume = DefaultVolume,
            TrackEndBehavior = TrackEndBehavior,
            ScanSubdirectories = ScanSubdirectories,
            ConflictStrategy = ConflictStrategy,
            ConfirmReject = ConfirmReject,
            ConfirmKeep = ConfirmKeep,
            AutoCreateDirectories = AutoCreateDirectories,
            Shortcuts = new KeyboardShortcuts
            {
                PlayPause = Shortcuts.PlayPause,
                PlayPauseAlt = Shortcuts.PlayPauseAlt,
                Next = Shortcuts.Next,
                Previous = Shortcuts.Previous,
                FastForward = Shortcuts.FastForward,
                FastForwardAlt = Shortcuts.FastForwardAlt,
                FastBackward = Shortcuts.FastBackward,
                FastBackwardAlt = Shortcuts.FastBackwardAlt,
                Keep = Shortcuts.Keep,
                Reject = Shortcuts.Reject,
                Stop = Shortcuts.Stop
            }
        };
    }
}
