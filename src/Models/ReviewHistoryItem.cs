/*
 * Record of one reviewed file: original and current path, its decision, and UTC review time.
 */
namespace Mp3Reviewer.Models;

public class ReviewHistoryItem
{
    public string OriginalPath { get; set; } = string.Empty;
    public string CurrentPath { get; set; } = string.Empty;
    public ReviewDecision Decision { get; set; }
    public DateTime ReviewedAt { get; set; } = DateTime.UtcNow;
}
