/*
 * Tests the static helpers: finding shortcut keys shared between actions, normalizing key names,
 * clamping seeks to the track length, and numbering file names past ones already taken.
 */
using Mp3Reviewer.Helpers;
using Mp3Reviewer.Models;
using Mp3Reviewer.Services;

namespace Mp3Reviewer.Tests;

public sealed class ShortcutAndHelperTests
{
    [Fact]
    public void FindConflicts_TreatsCommaAndOemCommaAsOneKey()
    {
        // "," is normalized to oemcomma, a key FastBackward already uses. The conflict reports the
        // normalized binding and both actions.
        var shortcuts = new KeyboardShortcuts { Keep = "," };

        var conflict = Assert.Single(ShortcutService.FindConflicts(shortcuts));

        Assert.Equal("oemcomma", conflict.Binding);
        // The actions are sorted first, so the assertion does not depend on the order they are
        // reported in.
        Assert.Equal(new[] { ShortcutAction.FastBackward, ShortcutAction.Keep }, conflict.Actions.OrderBy(a => a));
    }

    [Fact]
    public void FindConflicts_OneActionUsingAKeyTwice_IsNoConflict()
    {
        // Two actions left blank are not reported as sharing a key, and neither is PlayPauseAlt
        // repeating a key that only PlayPause uses.
        var shortcuts = new KeyboardShortcuts { PlayPauseAlt = "enter", Stop = "", Reject = " " };

        Assert.Empty(ShortcutService.FindConflicts(shortcuts));
    }

    [Fact]
    public void NormalizeBinding_MapsAliasesToKeyNames()
    {
        // Bindings are trimmed and lower-cased, and aliases map to key names. Null gives an empty
        // string.
        Assert.Equal("enter", ShortcutService.NormalizeBinding(" Return "));
        Assert.Equal("escape", ShortcutService.NormalizeBinding("Esc"));
        Assert.Equal("oemperiod", ShortcutService.NormalizeBinding(">"));
        Assert.Equal(string.Empty, ShortcutService.NormalizeBinding(null));
    }

    [Fact]
    public void SeekHelper_ClampsToTheTrack()
    {
        var duration = TimeSpan.FromSeconds(100);

        // Position plus offset, clamped to the track: 5 - 10 = -5 becomes 0, 95 + 10 = 105 becomes
        // 100, and 50 + 10 = 60 is kept.
        Assert.Equal(TimeSpan.Zero, SeekHelper.ClampSeek(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(-10), duration));
        Assert.Equal(duration, SeekHelper.ClampSeek(TimeSpan.FromSeconds(95), TimeSpan.FromSeconds(10), duration));
        Assert.Equal(TimeSpan.FromSeconds(60), SeekHelper.ClampSeek(TimeSpan.FromSeconds(50), TimeSpan.FromSeconds(10), duration));
        // ClampPosition clamps an absolute position to the range 0 to duration.
        Assert.Equal(TimeSpan.Zero, SeekHelper.ClampPosition(TimeSpan.FromSeconds(-1), duration));
        Assert.Equal(duration, SeekHelper.ClampPosition(TimeSpan.FromSeconds(500), duration));
    }

    [Fact]
    public void FilenameConflictHelper_NumbersPastTakenNames()
    {
        using var temp = new TempFolder();
        // A free name is returned unchanged, joined to the folder.
        Assert.Equal(temp.PathOf("song.mp3"), FilenameConflictHelper.GetNonConflictingPath(temp.Root, "song.mp3"));

        temp.File("song.mp3");
        temp.File("song (1).mp3");

        // With song.mp3 and "song (1).mp3" taken, the first free name is "song (2).mp3".
        Assert.Equal(temp.PathOf("song (2).mp3"), FilenameConflictHelper.GetNonConflictingPath(temp.Root, "song.mp3"));
    }
}
