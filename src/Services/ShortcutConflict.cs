/*
 * Describes one key bound to several actions and formats it as a message, such as "Shortcut 'k' is
 * assigned to multiple actions: Keep, Reject."
 */
using System.Collections.Generic;
using Mp3Reviewer.Models;

namespace Mp3Reviewer.Services;

public class ShortcutConflict
{
    public string Binding { get; init; } = string.Empty;
    public IReadOnlyList<ShortcutAction> Actions { get; init; } = Array.Empty<ShortcutAction>();

    public override string ToString()
    {
        var actionNames = string.Join(", ", Actions);
        return $"Shortcut '{Binding}' is assigned to multiple actions: {actionNames}.";
    }
}
