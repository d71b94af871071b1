/*
 * Matches pressed WPF keys to shortcut actions and finds keys bound to more than one action. Both
 * paths compare bindings through NormalizeBinding, so case, surrounding spaces and aliases such as
 * Esc for Escape or a comma for OemComma do not matter. FormatKey gives display names for pressed
 * keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Mp3Reviewer.Models;

namespace Mp3Reviewer.Services;

public class ShortcutService
{
    /// <summary>
    /// Validates the shortcut configuration and reports any binding that is
    /// assigned to more than one action. Comparison is case-insensitive and
    /// empty bindings are ignored.
    /// </summary>
    public static IReadOnlyList<ShortcutConflict> FindConflicts(KeyboardShortcuts shortcuts)
    {
        ArgumentNullException.ThrowIfNull(shortcuts);

        // Groups actions by normalized binding; the Contains check keeps one action bound twice,
        // as PlayPause to Enter and Return, from counting as a conflict.
        var grouped = new Dictionary<string, List<ShortcutAction>>(StringComparer.OrdinalIgnoreCase);
        foreach (var (action, binding) in shortcuts.EnumerateBindings())
        {
            var normalized = NormalizeBinding(binding);
            if (string.IsNullOrEmpty(normalized))
            {
                continue;
            }

            if (!grouped.TryGetValue(normalized, out var actions))
            {
                actions = new List<ShortcutAction>();
                grouped[normalized] = actions;
            }

            if (!actions.Contains(action))
            {
                actions.Add(action);
            }
        }

        // Example: Keep K and Reject k both normalize to k, giving one conflict for k with Keep
        // and Reject.
        return grouped
            .Where(pair => pair.Value.Count > 1)
            .Select(pair => new ShortcutConflict
            {
                Binding = pair.Key,
                Actions = pair.Value
            })
            .ToList();
    }

    public static bool HasConflicts(KeyboardShortcuts shortcuts) =>
        FindConflicts(shortcuts).Count > 0;

    public ShortcutAction? Resolve(Key key, KeyboardShortcuts shortcuts)
    {
        ArgumentNullException.ThrowIfNull(shortcuts);

        // A key's enum name is normalized the same way, so Key.OemComma becomes oemcomma and
        // matches a binding written as a comma.
        var normalized = NormalizeBinding(key.ToString());
        if (string.IsNullOrEmpty(normalized))
        {
            return null;
        }

        foreach (var (action, binding) in shortcuts.EnumerateBindings())
        {
            if (string.Equals(NormalizeBinding(binding), normalized, StringComparison.OrdinalIgnoreCase))
            {
                return action;
            }
        }

        // Layout fallbacks: if a user typed the physical key name for
        // OEM Comma / Period on their keyboard layout, accept it.
        if (key == Key.OemComma || key == Key.OemPeriod)
        {
            // This second pass compares each binding's normalized form with the comma, period and
            // Oem names for these two keys.
            foreach (var (action, binding) in shortcuts.EnumerateBindings())
            {
                var normBinding = NormalizeBinding(binding);
                if (key == Key.OemComma && (normBinding == "<" || normBinding == "," || normBinding == "oemcomma"))
                {
                    return action;
                }
                if (key == Key.OemPeriod && (normBinding == ">" || normBinding == "." || normBinding == "oemperiod"))
                {
                    return action;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Normalizes a binding for case-insensitive comparison and common aliases.
    /// </summary>
    public static string NormalizeBinding(string? binding)
    {
        // Blank or null input yields an empty string, which callers treat as no binding.
        if (string.IsNullOrWhiteSpace(binding))
        {
            return string.Empty;
        }

        var trimmed = binding.Trim();

        // Examples: " Esc " gives escape, Return gives enter, and both < and , give oemcomma, so
        // those two symbols count as the same key; any other text is just lower-cased.
        return trimmed.ToLowerInvariant() switch
        {
            "return" => "enter",
            "esc" => "escape",
            "spacebar" or " " => "space",
            "," or "<" => "oemcomma",
            "." or ">" => "oemperiod",
            "leftarrow" => "left",
            "rightarrow" => "right",
            "uparrow" => "up",
            "downarrow" => "down",
            _ => trimmed.ToLowerInvariant()
        };
    }

    /// <summary>
    /// Human-friendly name for a key (used when displaying actual pressed keys).
    /// </summary>
    public static string FormatKey(Key key) => key switch
    {
        Key.OemComma => "OemComma",
        Key.OemPeriod => "OemPeriod",
        Key.Space => "Space",
        Key.Escape => "Escape",
        Key.Enter => "Enter",
        Key.Left => "Left",
        Key.Right => "Right",
        _ => key.ToString()
    };
}
