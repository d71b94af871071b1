/*
 * Derives Keep and Reject folders beside the review folder, under its parent, and creates them
 * when asked; creating them again is harmless when they already exist.
 */
using System.IO;

namespace Mp3Reviewer.Helpers;

public static class ReviewFolderHelper
{
    public static (string Keep, string Reject) GetSiblingKeepRejectPaths(string reviewDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(reviewDirectory);

        var normalized = Path.GetFullPath(reviewDirectory.Trim());
        var parent = Directory.GetParent(normalized)?.FullName;
        // A root such as C:\ has no parent, so the root itself is used, giving C:\Keep and
        // C:\Reject.
        if (string.IsNullOrEmpty(parent))
        {
            parent = Path.GetPathRoot(normalized) ?? normalized;
        }

        var keep = Path.Combine(parent, "Keep");
        var reject = Path.Combine(parent, "Reject");
        return (keep, reject);
    }

    public static void EnsureSiblingKeepRejectDirectories(string reviewDirectory)
    {
        var (keep, reject) = GetSiblingKeepRejectPaths(reviewDirectory);
        Directory.CreateDirectory(keep);
        Directory.CreateDirectory(reject);
    }
}
