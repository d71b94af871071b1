/*
 * Tests FileReviewService against real files in a fresh temporary folder, covering plain moves,
 * each name-conflict strategy, missing destinations and sources, changing an earlier decision, and
 * listing files to review. xUnit builds a new instance for every test, so each test gets its own
 * folder, which Dispose deletes afterwards. Moves report their outcome through result flags and
 * paths, checked here against what is actually on disk.
 */
using Mp3Reviewer.Models;
using Mp3Reviewer.Services;

namespace Mp3Reviewer.Tests;

public sealed class FileReviewServiceTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly FileReviewService _service = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void MoveFile_MovesTheFileIntoTheDestination()
    {
        var source = _temp.File("Inbox/song.mp3");
        var keep = _temp.Dir("Keep");

        // No file of that name exists in Keep, so the file keeps its name.
        var result = _service.MoveFile(source, keep, FilenameConflictStrategy.AppendNumber, autoCreateDirectory: false);

        Assert.True(result.Success);
        Assert.Equal(Path.Combine(keep, "song.mp3"), result.DestinationPath);
        Assert.False(File.Exists(source));
        Assert.True(File.Exists(result.DestinationPath));
    }

    [Fact]
    public void MoveFile_NameClash_AppendNumberNumbersTheMovedFile()
    {
        // The contents "new" and "old" show which file ended up at which path after the clash.
        var source = _temp.File("Inbox/song.mp3", "new");
        _temp.File("Keep/song.mp3", "old");

        var result = _service.MoveFile(source, _temp.PathOf("Keep"), FilenameConflictStrategy.AppendNumber, false);

        // The clash with song.mp3 gives the moved file the name "song (1).mp3", and the file
        // already in Keep stays unchanged.
        Assert.Equal(_temp.PathOf("Keep", "song (1).mp3"), result.DestinationPath);
        Assert.Equal("old", File.ReadAllText(_temp.PathOf("Keep", "song.mp3")));
        Assert.Equal("new", File.ReadAllText(result.DestinationPath!));
    }

    [Fact]
    public void MoveFile_NameClash_SkipLeavesTheFileWhereItIs()
    {
        var source = _temp.File("Inbox/song.mp3");
        _temp.File("Keep/song.mp3");

        // Skip reports Skipped instead of Success, which tells a skip apart from a failure; the
        // source is not touched.
        var result = _service.MoveFile(source, _temp.PathOf("Keep"), FilenameConflictStrategy.Skip, false);

        Assert.False(result.Success);
        Assert.True(result.Skipped);
        Assert.True(File.Exists(source));
    }

    [Fact]
    public void MoveFile_NameClash_AskUserMovesOnlyWhenAnswered()
    {
        var source = _temp.File("Inbox/song.mp3");
        var existing = _temp.File("Keep/song.mp3");
        var chosen = _temp.PathOf("Keep", "chosen.mp3");

        // A callback that returns null counts as unanswered. The result asks for a user choice,
        // names the clashing file, and the source stays put.
        var unanswered = _service.MoveFile(source, _temp.PathOf("Keep"), FilenameConflictStrategy.AskUser, false,
            resolveConflict: (_, _) => null);

        Assert.True(unanswered.NeedsUserChoice);
        Assert.Equal(existing, unanswered.ConflictingDestination);
        Assert.True(File.Exists(source));

        string? askedFor = null;
        // The callback receives the clashing path as its second argument, and the file is moved to
        // exactly the path it returns.
        var answered = _service.MoveFile(source, _temp.PathOf("Keep"), FilenameConflictStrategy.AskUser, false,
            resolveConflict: (_, intended) => { askedFor = intended; return chosen; });

        Assert.True(answered.Success);
        Assert.Equal(existing, askedFor);
        Assert.Equal(chosen, answered.DestinationPath);
        Assert.True(File.Exists(chosen));
        Assert.False(File.Exists(source));
    }

    [Fact]
    public void MoveFile_MissingDestination_FailsUnlessAutoCreatedOrConfirmed()
    {
        var source = _temp.File("Inbox/song.mp3");
        var missing = _temp.PathOf("Keep");

        // The fifth argument confirms creating a missing destination. Answering false fails the
        // move, creates no folder and leaves the source.
        var refused = _service.MoveFile(source, missing, FilenameConflictStrategy.AppendNumber, false, _ => false);
        Assert.False(refused.Success);
        Assert.False(Directory.Exists(missing));
        Assert.True(File.Exists(source));

        // Answering true creates the folder and completes the move.
        var confirmed = _service.MoveFile(source, missing, FilenameConflictStrategy.AppendNumber, false, _ => true);
        Assert.True(confirmed.Success);
        Assert.True(File.Exists(Path.Combine(missing, "song.mp3")));

        var second = _temp.File("Inbox/other.mp3");
        var autoCreated = _temp.PathOf("Reject");
        // With autoCreateDirectory set, the folder is created without any confirmation callback.
        var created = _service.MoveFile(second, autoCreated, FilenameConflictStrategy.AppendNumber, autoCreateDirectory: true);
        Assert.True(created.Success);
        Assert.True(File.Exists(Path.Combine(autoCreated, "other.mp3")));
    }

    [Fact]
    public void MoveFile_MissingSource_Fails()
    {
        // A missing source is reported as a failed result with an ErrorMessage, not as an
        // exception.
        var result = _service.MoveFile(_temp.PathOf("gone.mp3"), _temp.Dir("Keep"), FilenameConflictStrategy.AppendNumber, false);

        Assert.False(result.Success);
        Assert.NotNull(result.ErrorMessage);
    }

    [Fact]
    public void ChangeDecision_MovesAKeptFileToRejectAndUpdatesTheHistoryItem()
    {
        var keep = _temp.Dir("Keep");
        var reject = _temp.Dir("Reject");
        // Describes a file already kept: it sits in Keep and still remembers its Inbox path.
        var item = new ReviewHistoryItem
        {
            OriginalPath = _temp.PathOf("Inbox", "song.mp3"),
            CurrentPath = _temp.File("Keep/song.mp3"),
            Decision = ReviewDecision.Keep
        };

        // Moving the decision from Keep to Reject moves the file into the reject folder and
        // updates the item's CurrentPath and Decision in place.
        var result = _service.ChangeDecision(item, ReviewDecision.Reject, keep, reject, FilenameConflictStrategy.AppendNumber, false);

        Assert.True(result.Success);
        Assert.Equal(Path.Combine(reject, "song.mp3"), item.CurrentPath);
        Assert.Equal(ReviewDecision.Reject, item.Decision);
        Assert.True(File.Exists(item.CurrentPath));
        Assert.False(File.Exists(Path.Combine(keep, "song.mp3")));
    }

    [Fact]
    public void ChangeDecision_ToNone_FailsAndLeavesTheItem()
    {
        var path = _temp.File("Keep/song.mp3");
        var item = new ReviewHistoryItem { CurrentPath = path, Decision = ReviewDecision.Keep };

        // None is not a valid target, so the call fails, the item keeps its path and decision, and
        // the file is not moved.
        var result = _service.ChangeDecision(item, ReviewDecision.None, _temp.PathOf("Keep"), _temp.Dir("Reject"),
            FilenameConflictStrategy.AppendNumber, false);

        Assert.False(result.Success);
        Assert.Equal(path, item.CurrentPath);
        Assert.Equal(ReviewDecision.Keep, item.Decision);
        Assert.True(File.Exists(path));
    }

    [Fact]
    public void LoadReviewFiles_ListsOnlyMp3sSortedByName_SubfoldersOnlyWhenAsked()
    {
        // Mixes upper- and lower-case names, a non-MP3 file and an MP3 in a subfolder.
        _temp.File("Inbox/b.mp3");
        _temp.File("Inbox/A.mp3");
        _temp.File("Inbox/notes.txt");
        _temp.File("Inbox/Sub/c.mp3");
        var inbox = _temp.PathOf("Inbox");

        var top = _service.LoadReviewFiles(inbox, scanSubdirectories: false);
        var all = _service.LoadReviewFiles(inbox, scanSubdirectories: true);

        // notes.txt is left out, and Sub/c.mp3 is listed only with scanSubdirectories. The results
        // come back ordered by file name.
        Assert.Equal(new[] { "A.mp3", "b.mp3" }, top.Select(Path.GetFileName));
        Assert.Equal(new[] { "A.mp3", "b.mp3", "c.mp3" }, all.Select(Path.GetFileName));
    }

    [Fact]
    public void LoadReviewFiles_BlankFolderGivesNone_MissingFolderThrows()
    {
        // A blank folder setting gives an empty list, while a folder that does not exist throws.
        Assert.Empty(_service.LoadReviewFiles("  ", false));
        Assert.Throws<DirectoryNotFoundException>(() => _service.LoadReviewFiles(_temp.PathOf("missing"), false));
    }
}
