/*
 * Describes the outcome of one file move, built through four factories. Success is true only from
 * Ok, which also carries the destination. Fail and Skip carry a message, and Skip also sets
 * Skipped. Ask sets NeedsUserChoice and records the destination that clashed.
 */
using Mp3Reviewer.Models;

namespace Mp3Reviewer.Services;

public class FileMoveResult
{
    public bool Success { get; init; }
    public string? DestinationPath { get; init; }
    public string? ErrorMessage { get; init; }
    public bool Skipped { get; init; }
    public bool NeedsUserChoice { get; init; }
    public string? ConflictingDestination { get; init; }

    public static FileMoveResult Ok(string destination) => new()
    {
        Success = true,
        DestinationPath = destination
    };

    public static FileMoveResult Fail(string message) => new()
    {
        Success = false,
        ErrorMessage = message
    };

    public static FileMoveResult Skip(string message) => new()
    {
        Success = false,
        Skipped = true,
        ErrorMessage = message
    };

    public static FileMoveResult Ask(string conflictingDestination) => new()
    {
        Success = false,
        NeedsUserChoice = true,
        ConflictingDestination = conflictingDestination
    };
}
