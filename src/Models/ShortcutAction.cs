namespace Mp3Reviewer.Models;

/// <summary>
/// Identifies each action that can be triggered by a keyboard shortcut.
/// </summary>
public enum ShortcutAction
{
    /// <summary>
    /// Each action except PlayPause, FastForward and FastBackward has exactly one binding in
    /// KeyboardShortcuts.ActionMap.
    /// </summary>
    PlayPause,
    Next,
    Previous,
    FastForward,
    FastBackward,
    Keep,
    Reject,
    Stop
}
