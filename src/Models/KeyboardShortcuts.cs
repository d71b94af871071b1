/*
 * Stores one key name per shortcut slot, as strings that the shortcut service normalizes and
 * compares, and flattens them into action and key pairs for lookup and conflict checks.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mp3Reviewer.Models;

public class KeyboardShortcuts
{
    /// <summary>
    /// Defaults are WPF Key names; the settings service replaces a null shortcut set with these
    /// defaults.
    /// </summary>
    public string PlayPause { get; set; } = "Enter";
    public string PlayPauseAlt { get; set; } = "Space";
    public string Next { get; set; } = "N";
    public string Previous { get; set; } = "M";
    public string FastForward { get; set; } = "Right";
    public string FastForwardAlt { get; set; } = "OemPeriod";
    public string FastBackward { get; set; } = "Left";
    public string FastBackwardAlt { get; set; } = "OemComma";
    public string Keep { get; set; } = "K";
    public string Reject { get; set; } = "D";
    public string Stop { get; set; } = "Escape";

    public static KeyboardShortcuts CreateDefaults() => new();

    /// <summary>
    /// Maps a <see cref="ShortcutAction"/> to the canonical (non-alternate) key plus any
    /// alternate keys for that action. The first entry in each list is the primary binding.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyDictionary<ShortcutAction, IReadOnlyList<string>> ActionMap => new Dictionary<ShortcutAction, IReadOnlyList<string>>
    {
        [ShortcutAction.PlayPause] = new[] { PlayPause, PlayPauseAlt },
        [ShortcutAction.Next] = new[] { Next },
        [ShortcutAction.Previous] = new[] { Previous },
        [ShortcutAction.FastForward] = new[] { FastForward, FastForwardAlt },
        [ShortcutAction.FastBackward] = new[] { FastBackward, FastBackwardAlt },
        [ShortcutAction.Keep] = new[] { Keep },
        [ShortcutAction.Reject] = new[] { Reject },
        [ShortcutAction.Stop] = new[] { Stop }
    };

    /// <summary>
    /// Yields each non-blank binding trimmed, lazily; a fresh ActionMap is built on every call, so
    /// current property values are read. Resolve returns the first match, so for a key bound twice
    /// the enumeration order of that map decides which action wins.
    /// </summary>
    public IEnumerable<(ShortcutAction Action, string Binding)> EnumerateBindings()
    {
        foreach (var entry in ActionMap)
        {
            foreach (var binding in entry.Value)
            {
                if (!string.IsNullOrWhiteSpace(binding))
                {
                    yield return (entry.Key, binding.Trim());
                }
            }
        }
    }
}
