/*
 * Runs a review screen for MP3 files. It scans the configured review directory into a queue, plays
 * the files one at a time through the audio service, and moves each file to the Keep or Reject
 * directory when a decision is made. Each move is recorded in a history that Previous and Next can
 * step back through to change a decision. The queue fields describe pending files and the history
 * fields describe reviewed ones, and GetActivePath picks between them based on _navigatingHistory.
 * _isBusy blocks overlapping refreshes and moves, and the host must handle the Request* events for
 * prompts to mean anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Mp3Reviewer.Helpers;
using Mp3Reviewer.Models;
using Mp3Reviewer.Services;

namespace Mp3Reviewer.ViewModels;

/// <summary>
/// Owns the audio service: Dispose disposes it, and nothing else is released.
/// </summary>
public sealed class MainViewModel : ObservableObject, IDisposable
{
    private readonly SettingsService _settingsService;
    private readonly FileReviewService _fileReviewService;
    private readonly AudioPlaybackService _audio;
    private readonly ShortcutService _shortcutService;
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Paths still awaiting a decision. Entries are removed when moved or found missing, so items
    /// after the removed one shift down by one.
    /// </summary>
    private readonly List<string> _reviewQueue = new();
    /// <summary>
    /// One item per successful queue move, in decision order. Emptied on every refresh, so
    /// decisions from earlier scans cannot be revisited.
    /// </summary>
    private readonly List<ReviewHistoryItem> _history = new();

    private AppSettings _settings;
    /// <summary>
    /// -1 means there is no current file; after any removal it is pulled back inside the queue
    /// bounds.
    /// </summary>
    private int _queueIndex = -1;
    /// <summary>
    /// While navigating history, this is the shown item; it is set to Count (one past the end) when
    /// the view returns to the queue.
    /// </summary>
    private int _historyIndex = -1;
    /// <summary>
    /// When true, decisions, position text and GetActivePath work on the history item instead of
    /// the queue file.
    /// </summary>
    private bool _navigatingHistory;
    private string _currentFileName = "No file selected";
    private string _currentFilePath = string.Empty;
    private string _songPositionText = "0 of 0";
    private string _currentTimeText = "00:00";
    private string _durationText = "00:00";
    private string _statusMessage = "Ready.";
    private double _timelineValue;
    /// <summary>
    /// Starts at 1 so a bound slider never has a zero-width range.
    /// </summary>
    private double _timelineMaximum = 1;
    private double _volume = 0.8;
    private bool _isTimelineEnabled;
    private bool _isBusy;
    private bool _disposed;
    private string _playPauseLabel = "Play";
    private string _previousButtonLabel = "Prev (M)";
    private string _nextButtonLabel = "Next (N)";
    private string _keepButtonLabel = "Keep (K)";
    private string _rejectButtonLabel = "Reject (D)";

    public const string SponsorUrl = "https://sponsor.example/banner";

    /// <summary>
    /// Builds default service instances for callers that do not supply their own.
    /// </summary>
    public MainViewModel()
        : this(new SettingsService(), new FileReviewService(), new AudioPlaybackService(), new ShortcutService())
    {
    }

    public MainViewModel(
        SettingsService settingsService,
        FileReviewService fileReviewService,
        AudioPlaybackService audio,
        ShortcutService shortcutService)
    {
        _settingsService = settingsService;
        _fileReviewService = fileReviewService;
        _audio = audio;
        _shortcutService = shortcutService;
        _settings = _settingsService.Load();
        // When no WPF Application exists, the constructing thread's dispatcher is used, so
        // construction should happen on the UI thread.
        _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        _volume = _settings.DefaultVolume;
        _audio.Volume = (float)_volume;

        // Audio events may arrive on another thread. Invoke runs each handler on the dispatcher
        // and blocks the raising thread until it finishes.
        _audio.PositionChanged += (_, _) => _dispatcher.Invoke(UpdatePlaybackUi);
        _audio.PlaybackEnded += (_, _) => _dispatcher.Invoke(OnPlaybackEnded);
        _audio.ErrorOccurred += (_, message) => _dispatcher.Invoke(() => StatusMessage = message);

        // These predicates are only re-read when WPF requeries, which is why RaiseCommands follows
        // state changes.
        PlayPauseCommand = new RelayCommand(() => TogglePlayPause(), () => CanControlPlayback());
        StopCommand = new RelayCommand(() => StopPlayback(), () => _audio.IsLoaded);
        NextCommand = new RelayCommand(() => GoNext(), () => CanGoNext());
        PreviousCommand = new RelayCommand(() => GoPrevious(), () => CanGoPrevious());
        FastForwardCommand = new RelayCommand(() => SeekBySeconds(_settings.SeekIntervalSeconds), () => _audio.IsLoaded);
        FastBackwardCommand = new RelayCommand(() => SeekBySeconds(-_settings.SeekIntervalSeconds), () => _audio.IsLoaded);
        KeepCommand = new RelayCommand(async () => await DecideAsync(ReviewDecision.Keep), () => CanDecide());
        RejectCommand = new RelayCommand(async () => await DecideAsync(ReviewDecision.Reject), () => CanDecide());
        RefreshCommand = new RelayCommand(async () => await RefreshAsync(), () => !_isBusy);
        OpenSettingsCommand = new RelayCommand(() => RequestOpenSettings?.Invoke(this, EventArgs.Empty));
        OpenSponsorLinkCommand = new RelayCommand(OpenSponsorLink);

        RefreshButtonLabels();
    }

    /// <summary>
    /// Lets the host open its settings view, both from the command and when InitializeAsync finds
    /// directories unset.
    /// </summary>
    public event EventHandler? RequestOpenSettings;
    /// <summary>
    /// Should return true for yes. With no subscriber the result is null, which every caller treats
    /// as no.
    /// </summary>
    public event Func<string, bool>? RequestConfirmYesNo;
    /// <summary>
    /// Receives the source and intended destination paths and returns the host's answer. That
    /// answer is handed straight to the file service.
    /// </summary>
    public event Func<string, string, string?>? RequestConflictResolution;

    public ICommand PlayPauseCommand { get; }
    public ICommand StopCommand { get; }
    public ICommand NextCommand { get; }
    public ICommand PreviousCommand { get; }
    public ICommand FastForwardCommand { get; }
    public ICommand FastBackwardCommand { get; }
    public ICommand KeepCommand { get; }
    public ICommand RejectCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand OpenSettingsCommand { get; }
    public ICommand OpenSponsorLinkCommand { get; }

    public AppSettings Settings => _settings;
    public string CurrentFileName { get => _currentFileName; private set => SetProperty(ref _currentFileName, value); }
    public string CurrentFilePath { get => _currentFilePath; private set => SetProperty(ref _currentFilePath, value); }
    public string SongPositionText { get => _songPositionText; private set => SetProperty(ref _songPositionText, value); }
    public string CurrentTimeText { get => _currentTimeText; private set => SetProperty(ref _currentTimeText, value); }
    public string DurationText { get => _durationText; private set => SetProperty(ref _durationText, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    public string PlayPauseLabel { get => _playPauseLabel; private set => SetProperty(ref _playPauseLabel, value); }
    public string PreviousButtonLabel { get => _previousButtonLabel; private set => SetProperty(ref _previousButtonLabel, value); }
    public string NextButtonLabel { get => _nextButtonLabel; private set => SetProperty(ref _nextButtonLabel, value); }
    public string KeepButtonLabel { get => _keepButtonLabel; private set => SetProperty(ref _keepButtonLabel, value); }
    public string RejectButtonLabel { get => _rejectButtonLabel; private set => SetProperty(ref _rejectButtonLabel, value); }

    public double TimelineValue
    {
        get => _timelineValue;
        set => SetProperty(ref _timelineValue, value);
    }

    public double TimelineMaximum
    {
        get => _timelineMaximum;
        // A zero or negative maximum, as for an unloaded track, is stored as 1.
        private set => SetProperty(ref _timelineMaximum, value <= 0 ? 1 : value);
    }

    public bool IsTimelineEnabled
    {
        get => _isTimelineEnabled;
        private set => SetProperty(ref _isTimelineEnabled, value);
    }

    public double Volume
    {
        get => _volume;
        set
        {
            // Clamping happens before comparison, so setting 1.5 stores 1. An unchanged value
            // returns early and writes nothing to the player.
            if (!SetProperty(ref _volume, Math.Clamp(value, 0, 1)))
            {
                return;
            }

            // Set only by ApplySettings, which updates the bound value and then writes the player
            // volume itself.
            if (_suppressVolumeWrite)
            {
                return;
            }

            _audio.Volume = (float)_volume;
        }
    }

    private bool _suppressVolumeWrite;

    /// <summary>
    /// Computed from settings, so ApplySettings raises its change notification explicitly.
    /// </summary>
    public bool NeedsSetup => !_settings.AreDirectoriesConfigured();

    /// <summary>
    /// Call once the view is ready. When directories are missing, it asks the host for settings and
    /// loads nothing.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (NeedsSetup)
        {
            StatusMessage = "Configure the Review, Keep, and Reject directories to begin.";
            RequestOpenSettings?.Invoke(this, EventArgs.Empty);
            return;
        }

        await RefreshAsync();
    }

    /// <summary>
    /// Takes a copy, so later edits to the caller's object do not leak in. The queue is not
    /// rescanned; directory changes apply on the next RefreshAsync.
    /// </summary>
    public void ApplySettings(AppSettings settings)
    {
        _settings = settings.Clone();
        _suppressVolumeWrite = true;
        Volume = _settings.DefaultVolume;
        _suppressVolumeWrite = false;
        // Writes the volume unconditionally, covering the case where the new default equals the
        // current value and the setter changed nothing.
        _audio.Volume = (float)_volume;

        RefreshButtonLabels();
        OnPropertyChanged(nameof(NeedsSetup));
    }

    public async Task RefreshAsync()
    {
        // A second refresh while one is running, or while a move is in progress, is ignored rather
        // than queued.
        if (_isBusy)
        {
            return;
        }

        if (!_settings.AreDirectoriesConfigured())
        {
            StatusMessage = "Configure the Review, Keep, and Reject directories to begin.";
            ClearCurrent();
            return;
        }

        _isBusy = true;
        try
        {
            // History is reset along with the queue, because a fresh scan gives new queue indexes.
            _audio.Unload();
            _history.Clear();
            _historyIndex = -1;
            _navigatingHistory = false;

            List<string> files;
            try
            {
                // ToList runs inside Task.Run so the whole directory enumeration, and any
                // exception it throws, happens off the UI thread and is caught below.
                files = await Task.Run(() => _fileReviewService
                    .LoadReviewFiles(_settings.ReviewDirectory, _settings.ScanSubdirectories)
                    .ToList());
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                _reviewQueue.Clear();
                _queueIndex = -1;
                ClearCurrent();
                return;
            }

            _reviewQueue.Clear();
            _reviewQueue.AddRange(files);
            _queueIndex = _reviewQueue.Count > 0 ? 0 : -1;
            // With 1 file this reads "Loaded 1 MP3 file."; with 3 it reads "Loaded 3 MP3 files.".
            StatusMessage = _reviewQueue.Count == 0
                ? "No MP3 files remain to review."
                : $"Loaded {_reviewQueue.Count} MP3 file{(_reviewQueue.Count == 1 ? string.Empty : "s")}.";

            // The first file is loaded but not started.
            await LoadCurrentAsync(autoPlay: false);
        }
        finally
        {
            // Runs even on the scan-failure return, so the busy flag cannot stay set.
            _isBusy = false;
            RaiseCommands();
        }
    }

    /// <summary>
    /// Returns true whenever the key maps to a handled action, even if the command could not run,
    /// so the caller treats the key as consumed. Unmapped keys and unlisted actions return false.
    /// </summary>
    public bool TryHandleShortcut(Key key)
    {
        ShortcutAction? action = _shortcutService.Resolve(key, _settings.Shortcuts);
        if (action is null)
        {
            return false;
        }

        switch (action)
        {
            case ShortcutAction.PlayPause:
                if (PlayPauseCommand.CanExecute(null))
                {
                    PlayPauseCommand.Execute(null);
                }

                break;

            case ShortcutAction.Next:
                if (NextCommand.CanExecute(null))
                {
                    NextCommand.Execute(null);
                }

                break;

            case ShortcutAction.Previous:
                if (PreviousCommand.CanExecute(null))
                {
                    PreviousCommand.Execute(null);
                }

                break;

            case ShortcutAction.FastForward:
                if (FastForwardCommand.CanExecute(null))
                {
                    FastForwardCommand.Execute(null);
                }

                break;

            case ShortcutAction.FastBackward:
                if (FastBackwardCommand.CanExecute(null))
                {
                    FastBackwardCommand.Execute(null);
                }

                break;

            case ShortcutAction.Keep:
                if (KeepCommand.CanExecute(null))
                {
                    KeepCommand.Execute(null);
                }

                break;

            case ShortcutAction.Reject:
                if (RejectCommand.CanExecute(null))
                {
                    RejectCommand.Execute(null);
                }

                break;

            case ShortcutAction.Stop:
                if (StopCommand.CanExecute(null))
                {
                    StopCommand.Execute(null);
                }

                break;

            default:
                return false;
        }

        return true;
    }

    /// <summary>
    /// Pair each call with EndSeekDrag, which clears the dragging state and applies the drop
    /// position.
    /// </summary>
    public void BeginSeekDrag()
    {
        _audio.SetSeekDragging(true);
    }

    public void EndSeekDrag(double seconds)
    {
        _audio.SetSeekDragging(false);
        SeekTo(seconds);
    }

    /// <summary>
    /// Negative targets are clamped to zero; the upper bound is left to the audio service.
    /// </summary>
    public void SeekTo(double seconds)
    {
        if (!_audio.IsLoaded)
        {
            return;
        }

        _audio.Seek(TimeSpan.FromSeconds(Math.Max(0, seconds)));
        UpdatePlaybackUi();
    }

    public void Dispose()
    {
        // Repeated calls are ignored. Event subscriptions made in the constructor are not removed.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _audio.Dispose();
    }

    /// <summary>
    /// Failures from the player are shown in the status line instead of propagating to the command.
    /// </summary>
    private void TogglePlayPause()
    {
        if (!_audio.IsLoaded)
        {
            return;
        }

        try
        {
            _audio.TogglePlayPause();
            UpdatePlaybackUi();
        }
        catch (Exception ex)
        {
            StatusMessage = "Audio error: " + ex.Message;
        }
    }

    private void StopPlayback()
    {
        _audio.Stop();
        UpdatePlaybackUi();
    }

    /// <summary>
    /// Backward seeks pass a negative count. The interval is read from settings each time the
    /// command runs.
    /// </summary>
    private void SeekBySeconds(int seconds)
    {
        if (!_audio.IsLoaded)
        {
            return;
        }

        _audio.SeekBy(TimeSpan.FromSeconds(seconds));
        UpdatePlaybackUi();
    }

    /// <summary>
    /// In history mode, each press moves forward one reviewed item; past the last item it returns
    /// to the queue at the unchanged _queueIndex and autoplays. In queue mode it does not wrap:
    /// with 5 files and index 4 it only reports "No more songs ahead.".
    /// </summary>
    private async void GoNext()
    {
        if (_navigatingHistory)
        {
            if (_historyIndex < _history.Count - 1)
            {
                _historyIndex++;
                await LoadHistoryItemAsync(_history[_historyIndex]);
                return;
            }

            _navigatingHistory = false;
            // Setting the index to Count marks it as outside history before the queue file loads.
            _historyIndex = _history.Count;
            await LoadCurrentAsync(autoPlay: true);
            return;
        }

        if (_queueIndex < 0 || _queueIndex >= _reviewQueue.Count - 1)
        {
            StatusMessage = "No more songs ahead.";
            return;
        }

        _queueIndex++;
        await LoadCurrentAsync(autoPlay: true);
    }

    /// <summary>
    /// Without history, this steps back through the queue. Once any decision exists, Previous
    /// always enters history instead: the first press shows the most recent decision, and later
    /// presses go back toward index 0.
    /// </summary>
    private async void GoPrevious()
    {
        if (_history.Count == 0)
        {
            if (_queueIndex > 0)
            {
                _queueIndex--;
                _navigatingHistory = false;
                await LoadCurrentAsync(autoPlay: true);
            }
            else
            {
                StatusMessage = "No previous song.";
            }

            return;
        }

        if (!_navigatingHistory)
        {
            _navigatingHistory = true;
            _historyIndex = _history.Count - 1;
            await LoadHistoryItemAsync(_history[_historyIndex]);
            return;
        }

        if (_historyIndex > 0)
        {
            _historyIndex--;
            await LoadHistoryItemAsync(_history[_historyIndex]);
            return;
        }

        StatusMessage = "Reached the start of review history.";
    }

    /// <summary>
    /// Prompts for confirmation when settings ask for it, before taking the busy flag; declining
    /// leaves everything untouched. One of two paths then runs: re-deciding a history item, or
    /// moving the current queue file.
    /// </summary>
    private async Task DecideAsync(ReviewDecision decision)
    {
        if (_isBusy || !CanDecide())
        {
            return;
        }

        string? path = GetActivePath();
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        if (decision == ReviewDecision.Reject && _settings.ConfirmReject)
        {
            if (RequestConfirmYesNo?.Invoke("Move this file to the Reject directory?") != true)
            {
                return;
            }
        }

        if (decision == ReviewDecision.Keep && _settings.ConfirmKeep)
        {
            if (RequestConfirmYesNo?.Invoke("Move this file to the Keep directory?") != true)
            {
                return;
            }
        }

        _isBusy = true;
        try
        {
            // Playback is unloaded before the move so the file being moved is no longer the loaded
            // track.
            _audio.Unload();

            // History branch: the queue is not touched and the view stays in history mode. The
            // item is reloaded from its CurrentPath afterwards, whether the change succeeded or
            // failed.
            if (_navigatingHistory && _historyIndex >= 0 && _historyIndex < _history.Count)
            {
                ReviewHistoryItem item = _history[_historyIndex];
                // The callbacks run wherever the service calls them. Here that is the Task.Run
                // worker thread, so host prompt handlers must not assume the UI thread.
                FileMoveResult moveResult = await Task.Run(() => _fileReviewService.ChangeDecision(
                    item,
                    decision,
                    _settings.KeepDirectory,
                    _settings.RejectDirectory,
                    _settings.ConflictStrategy,
                    autoCreateDirectory: _settings.AutoCreateDirectories,
                    ConfirmCreateDirectory,
                    ResolveConflict));

                if (!moveResult.Success)
                {
                    StatusMessage = moveResult.ErrorMessage ?? "Unable to change decision.";
                    await LoadHistoryItemAsync(item);
                    return;
                }

                StatusMessage = decision == ReviewDecision.Keep
                    ? "Moved to Keep directory."
                    : "Moved to Reject directory.";
                await LoadHistoryItemAsync(item);
                return;
            }

            // Queue branch: the target folder follows the decision; the path was captured before
            // the move.
            string destination = decision == ReviewDecision.Keep
                ? _settings.KeepDirectory
                : _settings.RejectDirectory;

            string originalPath = path;
            FileMoveResult result = await Task.Run(() => _fileReviewService.MoveFile(
                path,
                destination,
                _settings.ConflictStrategy,
                autoCreateDirectory: _settings.AutoCreateDirectories,
                ConfirmCreateDirectory,
                ResolveConflict));

            if (!result.Success || string.IsNullOrEmpty(result.DestinationPath))
            {
                StatusMessage = result.ErrorMessage ?? "Unable to move file.";
                // On failure the same file is reloaded, paused, so the user can retry or decide
                // differently.
                await LoadPathAsync(path, autoPlay: false);
                return;
            }

            // Only successful queue moves are recorded, with the source path, the path reported by
            // the service, and a UTC timestamp.
            _history.Add(new ReviewHistoryItem
            {
                OriginalPath = originalPath,
                CurrentPath = result.DestinationPath,
                Decision = decision,
                ReviewedAt = DateTime.UtcNow
            });
            // Points one past the new last item, matching the not-in-history state.
            _historyIndex = _history.Count;

            if (_queueIndex >= 0 && _queueIndex < _reviewQueue.Count)
            {
                // After removal the same index names the following file. With 3 files at index 2,
                // Count becomes 2 and the check below moves the index to 1. With a single file,
                // the index becomes -1 and LoadCurrentAsync clears the display.
                _reviewQueue.RemoveAt(_queueIndex);
            }

            if (_queueIndex >= _reviewQueue.Count)
            {
                _queueIndex = _reviewQueue.Count - 1;
            }

            StatusMessage = decision == ReviewDecision.Keep
                ? "Moved to Keep directory."
                : "Moved to Reject directory.";

            _navigatingHistory = false;
            await LoadCurrentAsync(autoPlay: true);
        }
        finally
        {
            _isBusy = false;
            RaiseCommands();
        }
    }

    /// <summary>
    /// Loads the queue file at _queueIndex. An out-of-range index clears the display instead.
    /// </summary>
    private async Task LoadCurrentAsync(bool autoPlay)
    {
        if (_queueIndex < 0 || _queueIndex >= _reviewQueue.Count)
        {
            ClearCurrent();
            if (_reviewQueue.Count == 0)
            {
                StatusMessage = "No MP3 files remain to review.";
            }

            UpdatePositionText();
            return;
        }

        string path = _reviewQueue[_queueIndex];
        // Missing files are dropped and the method recurses until an existing file is found or the
        // queue is empty. The "skipping" message stays, because a successful load does not
        // overwrite StatusMessage.
        if (!File.Exists(path))
        {
            StatusMessage = "File missing, skipping: " + Path.GetFileName(path);
            _reviewQueue.RemoveAt(_queueIndex);
            if (_queueIndex >= _reviewQueue.Count)
            {
                _queueIndex = _reviewQueue.Count - 1;
            }

            await LoadCurrentAsync(autoPlay);
            return;
        }

        await LoadPathAsync(path, autoPlay);
        UpdatePositionText();
    }

    /// <summary>
    /// A missing file clears the display but keeps the history position, so Previous and Next still
    /// step around it.
    /// </summary>
    private async Task LoadHistoryItemAsync(ReviewHistoryItem item)
    {
        if (!File.Exists(item.CurrentPath))
        {
            StatusMessage = "Previously reviewed file is missing: " + Path.GetFileName(item.CurrentPath);
            ClearCurrent();
            return;
        }

        await LoadPathAsync(item.CurrentPath, autoPlay: true);
        // Replaces the queue-style position text with the history counter, such as "History 2 of
        // 4".
        SongPositionText = $"History {_historyIndex + 1} of {_history.Count}";
        StatusMessage = $"Previous decision: {item.Decision}. Playing from current location.";
    }

    /// <summary>
    /// The Task.Run wrapper only makes the call awaitable; the load itself runs on the dispatcher
    /// because it changes bound properties. A file that fails to load still shows its name, so it
    /// can be kept or rejected while the timeline stays disabled.
    /// </summary>
    private Task LoadPathAsync(string path, bool autoPlay)
    {
        return Task.Run(() =>
        {
            try
            {
                _dispatcher.Invoke(() =>
                {
                    try
                    {
                        _audio.Load(path);
                        CurrentFileName = Path.GetFileName(path);
                        CurrentFilePath = path;
                        // Runs before and after Play so the Play/Pause label reflects the final
                        // playing state.
                        UpdatePlaybackUi();

                        if (autoPlay)
                        {
                            _audio.Play();
                        }

                        UpdatePlaybackUi();
                    }
                    catch (Exception ex)
                    {
                        StatusMessage = "Unable to play '" + Path.GetFileName(path) + "': " + ex.Message;
                        CurrentFileName = Path.GetFileName(path);
                        CurrentFilePath = path;
                        IsTimelineEnabled = false;
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches failures of the dispatcher invocation itself rather than of the load.
                _dispatcher.Invoke(() => StatusMessage = ex.Message);
            }
        });
    }

    private void OnPlaybackEnded()
    {
        UpdatePlaybackUi();
        // With NextTrack behavior, the end of the last queue file only produces "No more songs
        // ahead.". In history mode it moves forward through history.
        if (_settings.TrackEndBehavior == TrackEndBehavior.NextTrack)
        {
            GoNext();
        }
        else
        {
            StatusMessage = "Playback finished.";
        }
    }

    /// <summary>
    /// Called on every position tick as well as after each load, seek and stop. Command requery
    /// runs only while a track is loaded.
    /// </summary>
    private void UpdatePlaybackUi()
    {
        TimeSpan duration = _audio.Duration;
        TimeSpan current = _audio.CurrentPosition;

        // Assigned before the loaded check, so an unloaded player still gets a maximum of 1.
        TimelineMaximum = Math.Max(duration.TotalSeconds, 1);

        if (!_audio.IsLoaded)
        {
            TimelineValue = 0;
            CurrentTimeText = "00:00";
            DurationText = "00:00";
            IsTimelineEnabled = false;
            PlayPauseLabel = "Play (" + FormatShortcutLabel(_settings.Shortcuts.PlayPause) + ")";
            return;
        }

        IsTimelineEnabled = true;
        TimelineValue = current.TotalSeconds;
        CurrentTimeText = FormatTime(current);
        DurationText = FormatTime(duration);
        string playPauseAction = _audio.IsPlaying ? "Pause" : "Play";
        PlayPauseLabel = playPauseAction + " (" + FormatShortcutLabel(_settings.Shortcuts.PlayPause) + ")";
        RaiseCommands();
    }

    /// <summary>
    /// Rebuilds all button captions from the current shortcut bindings. Run at construction and
    /// after ApplySettings; PlayPauseLabel is also kept current by UpdatePlaybackUi.
    /// </summary>
    private void RefreshButtonLabels()
    {
        KeyboardShortcuts s = _settings.Shortcuts;
        string playPauseAction = _audio.IsPlaying ? "Pause" : "Play";
        PlayPauseLabel = playPauseAction + " (" + FormatShortcutLabel(s.PlayPause) + ")";
        PreviousButtonLabel = "Prev (" + FormatShortcutLabel(s.Previous) + ")";
        NextButtonLabel = "Next (" + FormatShortcutLabel(s.Next) + ")";
        KeepButtonLabel = "Keep (" + FormatShortcutLabel(s.Keep) + ")";
        RejectButtonLabel = "Reject (" + FormatShortcutLabel(s.Reject) + ")";
    }

    /// <summary>
    /// Matching is case-insensitive and trims spaces. " space " gives "Space", "OemComma" gives
    /// "&lt;", "k" gives "K", "F5" is returned unchanged, and blank gives "?".
    /// </summary>
    private static string FormatShortcutLabel(string binding)
    {
        if (string.IsNullOrWhiteSpace(binding))
        {
            return "?";
        }

        return binding.Trim().ToLowerInvariant() switch
        {
            "enter" or "return" => "Enter",
            "space" or "spacebar" => "Space",
            "escape" or "esc" => "Esc",
            "left" or "leftarrow" => "←",
            "right" or "rightarrow" => "→",
            "oemcomma" or "," or "<" => "<",
            "oemperiod" or "." or ">" => ">",
            _ when binding.Trim().Length == 1 => binding.Trim().ToUpperInvariant(),
            _ => binding.Trim()
        };
    }

    private static void OpenSponsorLink()
    {
        try
        {
            // Shell execution lets the operating system pick the handler for the link.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = SponsorUrl,
                UseShellExecute = true
            });
        }
        catch
        {
            // Ignore launch failures.
        }
    }

    /// <summary>
    /// In queue mode, index 2 of 5 files reads "3 of 5"; an empty queue or index -1 reads "0 of 0".
    /// </summary>
    private void UpdatePositionText()
    {
        if (_navigatingHistory)
        {
            SongPositionText = $"History {_historyIndex + 1} of {_history.Count}";
            return;
        }

        if (_reviewQueue.Count == 0 || _queueIndex < 0)
        {
            SongPositionText = "0 of 0";
            return;
        }

        SongPositionText = $"{_queueIndex + 1} of {_reviewQueue.Count}";
    }

    /// <summary>
    /// Resets only the display and the player; queue, history and indexes are left as they are.
    /// </summary>
    private void ClearCurrent()
    {
        _audio.Unload();
        CurrentFileName = "No file selected";
        CurrentFilePath = string.Empty;
        SongPositionText = "0 of 0";
        UpdatePlaybackUi();
    }

    private bool CanControlPlayback()
    {
        return _audio.IsLoaded && !_isBusy;
    }

    /// <summary>
    /// The file must still exist on disk. This is re-checked on every requery, so a file deleted
    /// externally disables Keep and Reject.
    /// </summary>
    private bool CanDecide()
    {
        return !_isBusy && !string.IsNullOrEmpty(GetActivePath()) && File.Exists(GetActivePath());
    }

    /// <summary>
    /// The history item wins only when navigating with an in-range index; otherwise the current
    /// queue file is used, or null when there is none.
    /// </summary>
    private string? GetActivePath()
    {
        if (_navigatingHistory && _historyIndex >= 0 && _historyIndex < _history.Count)
        {
            return _history[_historyIndex].CurrentPath;
        }

        if (_queueIndex >= 0 && _queueIndex < _reviewQueue.Count)
        {
            return _reviewQueue[_queueIndex];
        }

        return null;
    }

    /// <summary>
    /// Always allowed in history mode, because stepping past the last item returns to the queue.
    /// </summary>
    private bool CanGoNext()
    {
        if (_isBusy)
        {
            return false;
        }

        if (_navigatingHistory)
        {
            return true;
        }

        return _queueIndex >= 0 && _queueIndex < _reviewQueue.Count - 1;
    }

    /// <summary>
    /// Any recorded history makes Previous available, regardless of the queue position.
    /// </summary>
    private bool CanGoPrevious()
    {
        if (_isBusy)
        {
            return false;
        }

        if (_history.Count > 0)
        {
            return true;
        }

        return _queueIndex > 0;
    }

    /// <summary>
    /// Callback for the file service when a target folder is missing. It counts as yes only when a
    /// host handler answers true.
    /// </summary>
    private bool ConfirmCreateDirectory(string directory)
    {
        return RequestConfirmYesNo?.Invoke(
            "The folder does not exist:\n" + directory + "\n\nCreate it now?") == true;
    }

    /// <summary>
    /// Returns null when no host handler is attached.
    /// </summary>
    private string? ResolveConflict(string sourcePath, string intendedDestination)
    {
        return RequestConflictResolution?.Invoke(sourcePath, intendedDestination);
    }

    private void RaiseCommands()
    {
        // Asks WPF's CommandManager to re-evaluate command availability on its next pass.
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Under an hour, 75 seconds gives "01:15". From an hour up, 3725 seconds gives "1:02:05".
    /// </summary>
    private static string FormatTime(TimeSpan time)
    {
        if (time.TotalHours >= 1)
        {
            return time.ToString("h\\:mm\\:ss");
        }

        return time.ToString("mm\\:ss");
    }
}
