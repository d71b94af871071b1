/*
 * Backs a settings dialog by editing a draft made with current.Clone() rather than the passed
 * object itself. Each setter writes into the draft and raises change notification, and folder and
 * shortcut setters rerun validation that fills per-field messages. Folder picking is handed to the
 * view through RequestBrowseFolder, and the result comes back through ApplyBrowsedFolder; captured
 * keys arrive through CaptureShortcut. Save revalidates, normalizes and persists the draft before
 * setting DialogResult to true, while Cancel sets it to false.
 */
using System.IO;
using System.Windows.Input;
using Mp3Reviewer.Helpers;
using Mp3Reviewer.Models;
using Mp3Reviewer.Services;

namespace Mp3Reviewer.ViewModels;

public sealed class SettingsViewModel : ObservableObject
{
    private readonly SettingsService _settingsService;
    private readonly AppSettings _draft;
    /// <summary>
    /// Stays null while editing; only a successful Save sets it to true, and Cancel sets it to
    /// false.
    /// </summary>
    private bool? _dialogResult;
    /// <summary>
    /// General message for save problems and folder-creation results; a successful Save and
    /// RestoreShortcuts clear it.
    /// </summary>
    private string _validationMessage = string.Empty;
    /// <summary>
    /// Per-field messages where an empty string means valid; Save refuses to persist while any
    /// folder message is non-empty.
    /// </summary>
    private string _reviewValidation = string.Empty;
    private string _keepValidation = string.Empty;
    private string _rejectValidation = string.Empty;
    private string _shortcutValidation = string.Empty;

    public SettingsViewModel(SettingsService settingsService, AppSettings current)
    {
        _settingsService = settingsService;
        _draft = current.Clone();

        SaveCommand = new RelayCommand(Save);
        CancelCommand = new RelayCommand(() => DialogResult = false);
        RestoreShortcutsCommand = new RelayCommand(RestoreShortcuts);
        BrowseReviewCommand = new RelayCommand(() => Browse(nameof(ReviewDirectory)));
        BrowseKeepCommand = new RelayCommand(() => Browse(nameof(KeepDirectory)));
        BrowseRejectCommand = new RelayCommand(() => Browse(nameof(RejectDirectory)));

        // Run at construction so loaded settings with blank, invalid or clashing values show their
        // messages before the user edits anything.
        ValidateDirectories();
        ValidateShortcuts();
    }

    public event Action<string>? RequestBrowseFolder;

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand RestoreShortcutsCommand { get; }
    public ICommand BrowseReviewCommand { get; }
    public ICommand BrowseKeepCommand { get; }
    public ICommand BrowseRejectCommand { get; }

    public bool? DialogResult
    {
        get => _dialogResult;
        private set => SetProperty(ref _dialogResult, value);
    }

    /// <summary>
    /// Returns the draft itself, which holds the user's edits whether or not Save ran; after a
    /// successful Save it holds the normalized values.
    /// </summary>
    public AppSettings SavedSettings => _draft;

    public string ReviewDirectory
    {
        get => _draft.ReviewDirectory;
        set
        {
            // The early return skips revalidation when the same path is assigned again.
            if (_draft.ReviewDirectory == value) return;
            _draft.ReviewDirectory = value;
            OnPropertyChanged(nameof(ReviewDirectory));
            ValidateDirectories();
        }
    }

    public string KeepDirectory
    {
        get => _draft.KeepDirectory;
        set
        {
            if (_draft.KeepDirectory == value) return;
            _draft.KeepDirectory = value;
            OnPropertyChanged(nameof(KeepDirectory));
            ValidateDirectories();
        }
    }

    public string RejectDirectory
    {
        get => _draft.RejectDirectory;
        set
        {
            if (_draft.RejectDirectory == value) return;
            _draft.RejectDirectory = value;
            OnPropertyChanged(nameof(RejectDirectory));
            ValidateDirectories();
        }
    }

    public int SeekIntervalSeconds
    {
        get => _draft.SeekIntervalSeconds;
        set
        {
            // Out-of-range input is clamped, so 0 becomes 1 and 500 becomes 120; the comparison
            // uses the clamped value, so setting 500 when the draft already holds 120 raises
            // nothing.
            var clamped = Math.Clamp(value, 1, 120);
            if (_draft.SeekIntervalSeconds == clamped) return;
            _draft.SeekIntervalSeconds = clamped;
            OnPropertyChanged(nameof(SeekIntervalSeconds));
        }
    }

    public double DefaultVolume
    {
        get => _draft.DefaultVolume;
        set
        {
            // Clamped as a double and then narrowed to float; differences under 0.0001 count as
            // equal, so rounding noise from the slider raises no notification.
            var clamped = (float)Math.Clamp(value, 0, 1);
            if (Math.Abs(_draft.DefaultVolume - clamped) < 0.0001f) return;
            _draft.DefaultVolume = clamped;
            OnPropertyChanged(nameof(DefaultVolume));
        }
    }

    public TrackEndBehavior TrackEndBehavior
    {
        get => _draft.TrackEndBehavior;
        set
        {
            if (_draft.TrackEndBehavior == value) return;
            _draft.TrackEndBehavior = value;
            OnPropertyChanged(nameof(TrackEndBehavior));
        }
    }

    public bool ScanSubdirectories
    {
        get => _draft.ScanSubdirectories;
        set
        {
            if (_draft.ScanSubdirectories == value) return;
            _draft.ScanSubdirectories = value;
            OnPropertyChanged(nameof(ScanSubdirectories));
        }
    }

    public FilenameConflictStrategy ConflictStrategy
    {
        get => _draft.ConflictStrategy;
        set
        {
            if (_draft.ConflictStrategy == value) return;
            _draft.ConflictStrategy = value;
            OnPropertyChanged(nameof(ConflictStrategy));
        }
    }

    public bool ConfirmReject
    {
        get => _draft.ConfirmReject;
        set
        {
            if (_draft.ConfirmReject == value) return;
            _draft.ConfirmReject = value;
            OnPropertyChanged(nameof(ConfirmReject));
        }
    }

    public bool ConfirmKeep
    {
        get => _draft.ConfirmKeep;
        set
        {
            if (_draft.ConfirmKeep == value) return;
            _draft.ConfirmKeep = value;
            OnPropertyChanged(nameof(ConfirmKeep));
        }
    }

    public bool AutoCreateDirectories
    {
        get => _draft.AutoCreateDirectories;
        set
        {
            if (_draft.AutoCreateDirectories == value) return;
            _draft.AutoCreateDirectories = value;
            OnPropertyChanged(nameof(AutoCreateDirectories));

            // Switching the option on while a review folder is set creates Keep and Reject beside
            // it at once and overwrites both paths; switching it off changes nothing else.
            if (value && !string.IsNullOrWhiteSpace(ReviewDirectory))
            {
                CreateSiblingKeepRejectForReview(ReviewDirectory);
            }
        }
    }

    public string PlayPauseShortcut
    {
        get => _draft.Shortcuts.PlayPause;
        // Shortcut setters have no equality guard, so every assignment notifies and reruns the
        // conflict check over all shortcuts.
        set { _draft.Shortcuts.PlayPause = value; OnPropertyChanged(nameof(PlayPauseShortcut)); ValidateShortcuts(); }
    }

    public string PlayPauseAltShortcut
    {
        get => _draft.Shortcuts.PlayPauseAlt;
        set { _draft.Shortcuts.PlayPauseAlt = value; OnPropertyChanged(nameof(PlayPauseAltShortcut)); ValidateShortcuts(); }
    }

    public string NextShortcut
    {
        get => _draft.Shortcuts.Next;
        set { _draft.Shortcuts.Next = value; OnPropertyChanged(nameof(NextShortcut)); ValidateShortcuts(); }
    }

    public string PreviousShortcut
    {
        get => _draft.Shortcuts.Previous;
        set { _draft.Shortcuts.Previous = value; OnPropertyChanged(nameof(PreviousShortcut)); ValidateShortcuts(); }
    }

    public string FastForwardShortcut
    {
        get => _draft.Shortcuts.FastForward;
        set { _draft.Shortcuts.FastForward = value; OnPropertyChanged(nameof(FastForwardShortcut)); ValidateShortcuts(); }
    }

    public string FastForwardAltShortcut
    {
        get => _draft.Shortcuts.FastForwardAlt;
        set { _draft.Shortcuts.FastForwardAlt = value; OnPropertyChanged(nameof(FastForwardAltShortcut)); ValidateShortcuts(); }
    }

    public string FastBackwardShortcut
    {
        get => _draft.Shortcuts.FastBackward;
        set { _draft.Shortcuts.FastBackward = value; OnPropertyChanged(nameof(FastBackwardShortcut)); ValidateShortcuts(); }
    }

    public string FastBackwardAltShortcut
    {
        get => _draft.Shortcuts.FastBackwardAlt;
        set { _draft.Shortcuts.FastBackwardAlt = value; OnPropertyChanged(nameof(FastBackwardAltShortcut)); ValidateShortcuts(); }
    }

    public string KeepShortcut
    {
        get => _draft.Shortcuts.Keep;
        set { _draft.Shortcuts.Keep = value; OnPropertyChanged(nameof(KeepShortcut)); ValidateShortcuts(); }
    }

    public string RejectShortcut
    {
        get => _draft.Shortcuts.Reject;
        set { _draft.Shortcuts.Reject = value; OnPropertyChanged(nameof(RejectShortcut)); ValidateShortcuts(); }
    }

    public string StopShortcut
    {
        get => _draft.Shortcuts.Stop;
        set { _draft.Shortcuts.Stop = value; OnPropertyChanged(nameof(StopShortcut)); ValidateShortcuts(); }
    }

    public string ValidationMessage
    {
        get => _validationMessage;
        private set => SetProperty(ref _validationMessage, value);
    }

    public string ReviewValidation
    {
        get => _reviewValidation;
        private set => SetProperty(ref _reviewValidation, value);
    }

    public string KeepValidation
    {
        get => _keepValidation;
        private set => SetProperty(ref _keepValidation, value);
    }

    public string RejectValidation
    {
        get => _rejectValidation;
        private set => SetProperty(ref _rejectValidation, value);
    }

    public string ShortcutValidation
    {
        get => _shortcutValidation;
        private set => SetProperty(ref _shortcutValidation, value);
    }

    public Array TrackEndBehaviors => Enum.GetValues(typeof(TrackEndBehavior));
    public Array ConflictStrategies => Enum.GetValues(typeof(FilenameConflictStrategy));

    /// <summary>
    /// Receives the property name that Browse passed out through RequestBrowseFolder; any other
    /// name is ignored and changes nothing.
    /// </summary>
    public void ApplyBrowsedFolder(string propertyName, string path)
    {
        switch (propertyName)
        {
            case nameof(ReviewDirectory):
                ReviewDirectory = path;
                // Runs even when the picked path equals the current one, so picking the same
                // review folder again still creates the sibling folders and resets Keep and
                // Reject.
                if (AutoCreateDirectories)
                    CreateSiblingKeepRejectForReview(path);
                break;
            case nameof(KeepDirectory):
                KeepDirectory = path;
                break;
            case nameof(RejectDirectory):
                RejectDirectory = path;
                break;
        }
    }

    /// <summary>
    /// The folders are created before their paths are read, and both paths go through the setters
    /// so each assignment revalidates. If either helper call throws, neither path changes and only
    /// the message reports the error.
    /// </summary>
    private void CreateSiblingKeepRejectForReview(string reviewPath)
    {
        try
        {
            ReviewFolderHelper.EnsureSiblingKeepRejectDirectories(reviewPath);
            var (keep, reject) = ReviewFolderHelper.GetSiblingKeepRejectPaths(reviewPath);
            KeepDirectory = keep;
            RejectDirectory = reject;
            ValidationMessage = "Created Keep and Reject folders next to the Review folder.";
        }
        catch (Exception ex)
        {
            ValidationMessage = $"Unable to create Keep/Reject folders: {ex.Message}";
        }
    }

    /// <summary>
    /// The key is formatted once and routed by property name; an unknown name drops it, and a known
    /// one goes through its setter so conflicts are rechecked.
    /// </summary>
    public void CaptureShortcut(string propertyName, System.Windows.Input.Key key)
    {
        var value = ShortcutService.FormatKey(key);
        switch (propertyName)
        {
            case nameof(PlayPauseShortcut): PlayPauseShortcut = value; break;
            case nameof(PlayPauseAltShortcut): PlayPauseAltShortcut = value; break;
            case nameof(NextShortcut): NextShortcut = value; break;
            case nameof(PreviousShortcut): PreviousShortcut = value; break;
            case nameof(FastForwardShortcut): FastForwardShortcut = value; break;
            case nameof(FastForwardAltShortcut): FastForwardAltShortcut = value; break;
            case nameof(FastBackwardShortcut): FastBackwardShortcut = value; break;
            case nameof(FastBackwardAltShortcut): FastBackwardAltShortcut = value; break;
            case nameof(KeepShortcut): KeepShortcut = value; break;
            case nameof(RejectShortcut): RejectShortcut = value; break;
            case nameof(StopShortcut): StopShortcut = value; break;
        }
    }

    private void Browse(string propertyName)
    {
        // With no view subscribed, the browse commands do nothing.
        RequestBrowseFolder?.Invoke(propertyName);
    }

    private void RestoreShortcuts()
    {
        // The whole Shortcuts object is replaced, so every wrapper property is announced
        // separately because bindings watch the wrapper names rather than the object.
        _draft.Shortcuts = KeyboardShortcuts.CreateDefaults();
        OnPropertyChanged(nameof(PlayPauseShortcut));
        OnPropertyChanged(nameof(PlayPauseAltShortcut));
        OnPropertyChanged(nameof(NextShortcut));
        OnPropertyChanged(nameof(PreviousShortcut));
        OnPropertyChanged(nameof(FastForwardShortcut));
        OnPropertyChanged(nameof(FastForwardAltShortcut));
        OnPropertyChanged(nameof(FastBackwardShortcut));
        OnPropertyChanged(nameof(FastBackwardAltShortcut));
        OnPropertyChanged(nameof(KeepShortcut));
        OnPropertyChanged(nameof(RejectShortcut));
        OnPropertyChanged(nameof(StopShortcut));
        ValidateShortcuts();
        // Clears earlier text, such as conflict lines that Save copied into the general message.
        ValidationMessage = string.Empty;
    }

    private void Save()
    {
        // Validation reruns so the messages match the draft exactly. Folder errors are checked
        // first and produce a generic message; shortcut conflicts are reported only once all
        // folders pass.
        ValidateDirectories();
        ValidateShortcuts();

        if (!string.IsNullOrEmpty(ReviewValidation) ||
            !string.IsNullOrEmpty(KeepValidation) ||
            !string.IsNullOrEmpty(RejectValidation))
        {
            ValidationMessage = "Please set valid Review, Keep, and Reject directories before saving.";
            return;
        }

        if (!string.IsNullOrEmpty(ShortcutValidation))
        {
            ValidationMessage = ShortcutValidation;
            return;
        }

        try
        {
            // Normalized in place before writing, so SavedSettings shows the normalized values. If
            // saving throws, DialogResult keeps its previous value and the error appears in the
            // message.
            SettingsService.Normalize(_draft);
            _settingsService.Save(_draft);
            ValidationMessage = string.Empty;
            DialogResult = true;
        }
        catch (Exception ex)
        {
            ValidationMessage = $"Unable to save settings: {ex.Message}";
        }
    }

    private void ValidateDirectories()
    {
        // Each path is first checked on its own; only the paths that pass are then compared with
        // the Review folder below.
        ReviewValidation = ValidateDirectoryPath(ReviewDirectory, "Review");
        KeepValidation = ValidateDirectoryPath(KeepDirectory, "Keep");
        RejectValidation = ValidateDirectoryPath(RejectDirectory, "Reject");

        // Only paths that passed the check above are compared, after resolving to full form and
        // trimming trailing separators, without regard to case, so "C:\Music\" and "c:\music"
        // count as the same folder.
        if (string.IsNullOrEmpty(ReviewValidation) && string.IsNullOrEmpty(KeepValidation) &&
            string.Equals(Path.GetFullPath(ReviewDirectory).TrimEnd('\\', '/'), Path.GetFullPath(KeepDirectory).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
        {
            KeepValidation = "Keep directory must be different from the Review directory.";
        }

        if (string.IsNullOrEmpty(ReviewValidation) && string.IsNullOrEmpty(RejectValidation) &&
            string.Equals(Path.GetFullPath(ReviewDirectory).TrimEnd('\\', '/'), Path.GetFullPath(RejectDirectory).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
        {
            RejectValidation = "Reject directory must be different from the Review directory.";
        }
    }

    private void ValidateShortcuts()
    {
        // Each conflict's ToString becomes one line of the message; an empty list gives an empty
        // string, which counts as valid.
        var conflicts = ShortcutService.FindConflicts(_draft.Shortcuts);
        ShortcutValidation = conflicts.Count == 0
            ? string.Empty
            : string.Join(Environment.NewLine, conflicts.Select(c => c.ToString()));
    }

    /// <summary>
    /// A path passes when it is not blank and Path.GetFullPath accepts it; whether the folder
    /// exists is not checked. For example, "   " gives "Review directory is required.", and a
    /// string GetFullPath rejects gives the "path is invalid" message.
    /// </summary>
    private static string ValidateDirectoryPath(string path, string label)
    {
        if (string.IsNullOrWhiteSpace(path))
            return $"{label} directory is required.";

        try
        {
            var full = Path.GetFullPath(path);
            var root = Path.GetPathRoot(full);
            return string.Empty;
        }
        catch
        {
            return $"{label} directory path is invalid.";
        }
    }
}
