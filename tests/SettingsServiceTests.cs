/*
 * Tests SettingsService persistence in a temporary folder passed to its constructor, where
 * settings are kept as settings.json. The tests cover a full round trip, falling back to defaults
 * on unreadable content, and correcting out-of-range or null values on load.
 */
using Mp3Reviewer.Models;
using Mp3Reviewer.Services;

namespace Mp3Reviewer.Tests;

public sealed class SettingsServiceTests : IDisposable
{
    private readonly TempFolder _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public void SaveThenLoad_ReturnsTheSameValues()
    {
        // The test never creates config, yet settings.json appears there after Save.
        var service = new SettingsService(_temp.PathOf("config"));
        var settings = new AppSettings
        {
            ReviewDirectory = "/music/Inbox",
            KeepDirectory = "/music/Keep",
            RejectDirectory = "/music/Reject",
            SeekIntervalSeconds = 30,
            DefaultVolume = 0.5f,
            TrackEndBehavior = TrackEndBehavior.NextTrack,
            ScanSubdirectories = true,
            ConflictStrategy = FilenameConflictStrategy.Skip,
            ConfirmReject = false,
            ConfirmKeep = true,
            AutoCreateDirectories = true
        };
        // A nested shortcut is changed too, so the round trip also covers the Shortcuts object.
        settings.Shortcuts.Keep = "Y";

        service.Save(settings);
        var loaded = service.Load();

        Assert.True(File.Exists(_temp.PathOf("config", "settings.json")));
        // Assert.Equivalent compares member by member, including nested objects, rather than by
        // reference.
        Assert.Equivalent(settings, loaded);
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("")]
    public void Load_CorruptOrEmptyFile_GivesDefaults(string content)
    {
        // Both broken JSON and an empty file must load as the full defaults rather than throw.
        _temp.File("settings.json", content);

        var loaded = new SettingsService(_temp.Root).Load();

        Assert.Equivalent(AppSettings.CreateDefaults(), loaded);
    }

    [Fact]
    public void Load_ClampsOutOfRangeSeekIntervalAndVolume()
    {
        // With 500 the seek interval is cut to 120, a volume of -2 is raised to 0, and null
        // shortcuts are replaced by the default set.
        _temp.File("settings.json", """{ "seekIntervalSeconds": 500, "defaultVolume": -2, "shortcuts": null }""");

        var loaded = new SettingsService(_temp.Root).Load();

        Assert.Equal(120, loaded.SeekIntervalSeconds);
        Assert.Equal(0f, loaded.DefaultVolume);
        Assert.Equivalent(KeyboardShortcuts.CreateDefaults(), loaded.Shortcuts);
    }
}
