using System.IO;

namespace Mp3Reviewer.Helpers;

/// <summary>
/// Helpers for finding a non-conflicting destination path when moving a file.
/// </summary>
public static class FilenameConflictHelper
{
    /// <summary>
    /// Returns the original destination path when no conflict exists,
    /// otherwise appends a numeric suffix (e.g. " (1)", " (2)") until a
    /// free file name is found.
    /// </summary>
    public static string GetNonConflictingPath(string destinationDirectory, string fileName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(destinationDirectory);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);

        var candidate = Path.Combine(destinationDirectory, fileName);
        if (!File.Exists(candidate))
        {
            return candidate;
        }

        // Numbering starts at 1, e.g. "song.mp3" → "song (1).mp3", then "song (2).mp3". The loop
        // has no upper limit and another process can claim a name between check and move.
        var nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var counter = 1;

        while (true)
        {
            var newName = $"{nameWithoutExt} ({counter}){extension}";
            candidate = Path.Combine(destinationDirectory, newName);
            if (!File.Exists(candidate))
            {
                return candidate;
            }

            counter++;
        }
    }
}
