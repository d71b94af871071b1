/*
 * Enumerations for track-end behavior, filename-conflict handling, and a file's review decision.
 */
namespace Mp3Reviewer.Models;

public enum TrackEndBehavior
{
    Stop,
    NextTrack
}

public enum FilenameConflictStrategy
{
    AppendNumber,
    AskUser,
    Skip
}

public enum ReviewDecision
{
    None,
    Keep,
    Reject
}
