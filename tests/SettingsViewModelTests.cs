/*
 * Tests SettingsViewModel as a draft editor for settings. The cases cover saving edits without
 * changing the settings passed in, validation that blocks saving, cancelling, filling in and
 * creating sibling Keep and Reject folders, and restoring shortcuts. Each test points
 * SettingsService at a config subfolder, so whether settings.json exists shows whether a save took
 * place.
 */
using Mp3Reviewer.Models;
using Mp3Reviewer.Services;
using Mp3Reviewer.ViewModels;

namespace Mp3Reviewer.Tests;

public sealed class SettingsViewModelTests : IDisposable
{
    private readonly TempFolder _temp = new();
    private readonly SettingsService _settingsService;

    public SettingsViewModelTests() => _settingsService = new SettingsService(_temp.PathOf("config"));

    public void Dispose() => _temp.Dispose();

    /// <summary>
    /// Only Inbox is created. Keep and Reject are bare paths, yet the valid-draft test still saves
    /// with them absent.
    /// </summary>
    private AppSettings ValidSettings() => new()
    {
        ReviewDirectory = _temp.Dir("Inbox"),
        KeepDirectory = _temp.PathOf("Keep"),
        RejectDirectory = _temp.PathOf("Reject")
    };

    /// <summary>
    /// A blocked save leaves DialogResult null, so the dialog stays open, shows a message and
    /// writes no file.
    /// </summary>
    private void AssertNotSaved(SettingsViewModel viewModel)
    {
        viewModel.SaveCommand.Execute(null);

        Assert.Null(viewModel.DialogResult);
        Assert.NotEmpty(viewModel.ValidationMessage);
        Assert.False(File.Exists(_settingsService.SettingsFilePath));
    }

    [Fact]
    public void Save_ValidDraft_WritesSettingsAndLeavesTheOriginalUnchanged()
    {
        var original = ValidSettings();
        var viewModel = new SettingsViewModel(_settingsService, original);

        // These edits go to the view model only. The asserts below show the original keeps its
        // defaults of 10 and "N".
        viewModel.SeekIntervalSeconds = 25;
        viewModel.NextShortcut = "J";
        viewModel.SaveCommand.Execute(null);

        var saved = _settingsService.Load();
        Assert.True(viewModel.DialogResult);
        Assert.Equal(25, saved.SeekIntervalSeconds);
        Assert.Equal("J", saved.Shortcuts.Next);
        Assert.Equal(10, original.SeekIntervalSeconds);
        Assert.Equal("N", original.Shortcuts.Next);
    }

    [Fact]
    public void Save_MissingFolder_DoesNotSave()
    {
        // The object initializer runs after the constructor has loaded the settings, so it
        // overrides the loaded value.
        var viewModel = new SettingsViewModel(_settingsService, ValidSettings()) { RejectDirectory = "" };

        AssertNotSaved(viewModel);
        Assert.NotEmpty(viewModel.RejectValidation);
    }

    [Fact]
    public void Save_KeepSameAsReview_DoesNotSave()
    {
        var settings = ValidSettings();
        // A trailing slash still counts as the review folder, so the comparison does not depend on
        // a final separator.
        var viewModel = new SettingsViewModel(_settingsService, settings) { KeepDirectory = settings.ReviewDirectory + "/" };

        AssertNotSaved(viewModel);
        Assert.NotEmpty(viewModel.KeepValidation);
    }

    [Fact]
    public void TypingASeparatorOrAnUnparsablePath_ShowsValidationInsteadOfThrowing()
    {
        var viewModel = new SettingsViewModel(_settingsService, ValidSettings());

        // A bare separator gives no message for Review, while "Keep\0" contains a null character
        // and gets one. Neither value throws.
        viewModel.ReviewDirectory = Path.DirectorySeparatorChar.ToString();
        viewModel.KeepDirectory = "Keep\0";

        Assert.Empty(viewModel.ReviewValidation);
        Assert.NotEmpty(viewModel.KeepValidation);
        AssertNotSaved(viewModel);
    }

    [Fact]
    public void Save_TwoActionsOnOneKey_DoesNotSaveAndNamesTheConflict()
    {
        // Lower-case "k" still clashes with the Keep action, so the check ignores case, and its
        // message becomes the overall validation message.
        var viewModel = new SettingsViewModel(_settingsService, ValidSettings()) { NextShortcut = "k" };

        AssertNotSaved(viewModel);
        Assert.Equal(viewModel.ShortcutValidation, viewModel.ValidationMessage);
        Assert.Contains("Keep", viewModel.ShortcutValidation);
    }

    [Fact]
    public void Cancel_SetsDialogResultFalseAndSavesNothing()
    {
        var viewModel = new SettingsViewModel(_settingsService, ValidSettings());

        // Cancel sets DialogResult to false, which SettingsWindow copies to close the dialog
        // without saving.
        viewModel.CancelCommand.Execute(null);

        Assert.False(viewModel.DialogResult);
        Assert.False(File.Exists(_settingsService.SettingsFilePath));
    }

    [Fact]
    public void TurningOnAutoCreate_CreatesSiblingKeepAndRejectFolders()
    {
        // With Review at music/Inbox, turning auto-create on fills in music/Keep and music/Reject
        // and creates both on disk at once.
        var viewModel = new SettingsViewModel(_settingsService, new AppSettings { ReviewDirectory = _temp.Dir("music/Inbox") });

        viewModel.AutoCreateDirectories = true;

        Assert.Equal(_temp.PathOf("music", "Keep"), viewModel.KeepDirectory);
        Assert.Equal(_temp.PathOf("music", "Reject"), viewModel.RejectDirectory);
        Assert.True(Directory.Exists(viewModel.KeepDirectory));
        Assert.True(Directory.Exists(viewModel.RejectDirectory));
    }

    [Fact]
    public void BrowsedReviewFolder_WithAutoCreateOn_FillsSiblingFolders()
    {
        var viewModel = new SettingsViewModel(_settingsService, new AppSettings { AutoCreateDirectories = true });

        // Browsing a review folder while auto-create is already on fills in and creates the same
        // sibling folders.
        viewModel.ApplyBrowsedFolder(nameof(SettingsViewModel.ReviewDirectory), _temp.Dir("music/Inbox"));

        Assert.Equal(_temp.PathOf("music", "Inbox"), viewModel.ReviewDirectory);
        Assert.True(Directory.Exists(_temp.PathOf("music", "Keep")));
        Assert.Equal(_temp.PathOf("music", "Reject"), viewModel.RejectDirectory);
    }

    [Fact]
    public void RestoreShortcuts_BringsTheDefaultsBackAndClearsTheConflict()
    {
        // Next set to "K" clashes with Keep, so a validation message is present before the
        // restore.
        var viewModel = new SettingsViewModel(_settingsService, ValidSettings()) { NextShortcut = "K", StopShortcut = "Q" };
        Assert.NotEmpty(viewModel.ShortcutValidation);

        viewModel.RestoreShortcutsCommand.Execute(null);

        Assert.Equal("N", viewModel.NextShortcut);
        Assert.Equal("Escape", viewModel.StopShortcut);
        Assert.Empty(viewModel.ShortcutValidation);
    }
}
