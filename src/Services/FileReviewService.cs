/*
 * Finds MP3 files to review and moves them into keep or reject folders, reporting move outcomes as
 * FileMoveResult values. MoveFile validates its inputs, makes the destination folder when allowed,
 * settles a name clash by the chosen strategy and then moves the file. ChangeDecision routes a
 * history item's file through MoveFile to the folder for its new decision and updates the item
 * only after a successful move, so a failed move leaves the history as it was.
 */
using System.IO;
using Mp3Reviewer.Helpers;
using Mp3Reviewer.Models;

namespace Mp3Reviewer.Services;

public class FileReviewService
{
    /// <summary>
    /// Returns an empty list for a blank path but throws for a missing folder. Files are sorted by
    /// file name alone, case-insensitively, so with subfolder scanning files from different folders
    /// interleave by name.
    /// </summary>
    public IReadOnlyList<string> LoadReviewFiles(string reviewDirectory, bool scanSubdirectories)
    {
        if (string.IsNullOrWhiteSpace(reviewDirectory))
        {
            return Array.Empty<string>();
        }

        if (!Directory.Exists(reviewDirectory))
        {
            throw new DirectoryNotFoundException("Review directory was not found: " + reviewDirectory);
        }

        var searchOption = scanSubdirectories
            ? SearchOption.AllDirectories
            : SearchOption.TopDirectoryOnly;

        try
        {
            // ToList runs the lazy enumeration inside the try, so an access error during the walk
            // is caught and rethrown as IOException.
            return Directory.EnumerateFiles(reviewDirectory, "*.mp3", searchOption)
                .OrderBy(path => Path.GetFileName(path), StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new IOException("Unable to access the review directory: " + ex.Message, ex);
        }
    }

    public FileMoveResult MoveFile(
        string sourcePath,
        string destinationDirectory,
        FilenameConflictStrategy strategy,
        bool autoCreateDirectory,
        Func<string, bool>? confirmCreateDirectory = null,
        Func<string, string, string?>? resolveConflict = null)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return FileMoveResult.Fail("Source path is empty.");
        }

        if (!File.Exists(sourcePath))
        {
            return FileMoveResult.Fail("Unable to move file because the source file no longer exists.");
        }

        if (string.IsNullOrWhiteSpace(destinationDirectory))
        {
            return FileMoveResult.Fail("Destination directory is not configured.");
        }

        // Auto-create takes precedence; otherwise the confirm callback is asked, and without one
        // or on refusal the move fails.
        if (!Directory.Exists(destinationDirectory))
        {
            if (autoCreateDirectory)
            {
                try
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                catch (Exception ex)
                {
                    return FileMoveResult.Fail("Unable to create destination directory: " + ex.Message);
                }
            }
            else if (confirmCreateDirectory != null && confirmCreateDirectory(destinationDirectory))
            {
                try
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                catch (Exception ex)
                {
                    return FileMoveResult.Fail("Unable to create destination directory: " + ex.Message);
                }
            }
            else
            {
                return FileMoveResult.Fail("Destination directory does not exist: " + destinationDirectory);
            }
        }

        var fileName = Path.GetFileName(sourcePath);
        var targetPath = Path.Combine(destinationDirectory, fileName);

        // When the file already sits at the target, as when moving a file into its own folder,
        // nothing is moved and success is returned with the current path.
        if (string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(targetPath), StringComparison.OrdinalIgnoreCase) &&
            File.Exists(targetPath))
        {
            return FileMoveResult.Ok(targetPath);
        }

        if (File.Exists(targetPath))
        {
            switch (strategy)
            {
                case FilenameConflictStrategy.Skip:
                    return FileMoveResult.Skip("Skipped move because '" + fileName + "' already exists in the destination folder.");

                case FilenameConflictStrategy.AskUser:
                    // The callback receives the source path and the clashing target path and
                    // returns a replacement path, or blank to hand the choice back to the caller.
                    var userPath = resolveConflict?.Invoke(sourcePath, targetPath);
                    if (string.IsNullOrWhiteSpace(userPath))
                    {
                        return FileMoveResult.Ask(targetPath);
                    }
                    targetPath = userPath;
                    break;

                case FilenameConflictStrategy.AppendNumber:
                default:
                    // Example: if song.mp3 and song (1).mp3 both exist in the destination, the
                    // file is moved as song (2).mp3.
                    targetPath = FilenameConflictHelper.GetNonConflictingPath(destinationDirectory, fileName);
                    break;
            }
        }

        try
        {
            // A user-chosen path may point into a folder that does not exist yet, so its parent is
            // created here.
            var parentDir = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(parentDir) && !Directory.Exists(parentDir))
            {
                Directory.CreateDirectory(parentDir);
            }

            // Re-checks for a clash because a user-chosen path may itself be taken; it is then
            // numbered rather than overwritten.
            if (File.Exists(targetPath) &&
                !string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(targetPath), StringComparison.OrdinalIgnoreCase))
            {
                targetPath = FilenameConflictHelper.GetNonConflictingPath(Path.GetDirectoryName(targetPath)!, Path.GetFileName(targetPath));
            }

            File.Move(sourcePath, targetPath);
            return FileMoveResult.Ok(targetPath);
        }
        catch (IOException ex)
        {
            return FileMoveResult.Fail("Unable to move file because it is being used by another application. " + ex.Message);
        }
        catch (UnauthorizedAccessException ex)
        {
            return FileMoveResult.Fail("Unable to move file due to access permissions. " + ex.Message);
        }
        catch (Exception ex)
        {
            return FileMoveResult.Fail("Unable to move file: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns early without moving when the item already has this decision and its file still lies
    /// in the matching folder or a subfolder of it. Otherwise the file is moved from its current
    /// path, so a kept file can go straight to the reject folder.
    /// </summary>
    public FileMoveResult ChangeDecision(
        ReviewHistoryItem item,
        ReviewDecision newDecision,
        string keepDirectory,
        string rejectDirectory,
        FilenameConflictStrategy strategy,
        bool autoCreateDirectory,
        Func<string, bool>? confirmCreateDirectory = null,
        Func<string, string, string?>? resolveConflict = null)
    {
        ArgumentNullException.ThrowIfNull(item);

        if (newDecision != ReviewDecision.Keep && newDecision != ReviewDecision.Reject)
        {
            return FileMoveResult.Fail("Decision must be Keep or Reject.");
        }

        if (item.Decision == newDecision && File.Exists(item.CurrentPath))
        {
            var inCorrect = IsInDirectory(item.CurrentPath, newDecision == ReviewDecision.Keep ? keepDirectory : rejectDirectory);
            if (inCorrect)
            {
                return FileMoveResult.Ok(item.CurrentPath);
            }
        }

        var destination = newDecision == ReviewDecision.Keep ? keepDirectory : rejectDirectory;
        var result = MoveFile(item.CurrentPath, destination, strategy, autoCreateDirectory, confirmCreateDirectory, resolveConflict);

        // Results without success or a destination path leave the item's path, decision and time
        // unchanged.
        if (result.Success && !string.IsNullOrEmpty(result.DestinationPath))
        {
            item.CurrentPath = result.DestinationPath;
            item.Decision = newDecision;
            item.ReviewedAt = DateTime.UtcNow;
        }

        return result;
    }

    private static bool IsInDirectory(string filePath, string directory)
    {
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            return false;
        }

        var fullFile = Path.GetFullPath(filePath);
        // The trailing separator keeps C:\Keep from matching C:\Keep2\a.mp3; a missing folder
        // counts as not containing the file, which sends it through MoveFile.
        var fullDir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return fullFile.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase);
    }
}
