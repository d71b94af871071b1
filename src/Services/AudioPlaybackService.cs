/*
 * Plays one audio file at a time through an NAudio AudioFileReader feeding a WaveOutEvent device,
 * with every access to that pair made under one lock. Load releases any previous pair, opens the
 * new file and hooks the device's stop callback. Play, Pause, Seek and SeekBy then act on the
 * pair, while Stop, Unload and Dispose release it. While playing, a DispatcherTimer raises
 * PositionChanged every 200 ms unless a seek drag is flagged. The stop callback decides whether
 * playback reached the end of the file or stopped for another reason.
 */
using System.IO;
using System.Windows.Threading;
using Mp3Reviewer.Helpers;
using NAudio.Wave;

namespace Mp3Reviewer.Services;

public sealed class AudioPlaybackService : IDisposable
{
    /// <summary>
    /// Guards _reader and _output; every property read and every control method touches them only
    /// while holding it.
    /// </summary>
    private readonly object _sync = new();
    private AudioFileReader? _reader;
    private WaveOutEvent? _output;
    private DispatcherTimer? _positionTimer;
    /// <summary>
    /// Kept apart from the reader so the level survives Load and Unload; each new reader starts at
    /// this value, which is 0.8 until Volume is set.
    /// </summary>
    private float _volume = 0.8f;
    private bool _disposed;
    /// <summary>
    /// While true, the timer tick raises no PositionChanged; Seek, SeekBy and Pause still raise it.
    /// </summary>
    private bool _isDraggingSeek;

    public event EventHandler? PlaybackStopped;
    public event EventHandler? PlaybackEnded;
    public event EventHandler? PositionChanged;
    public event EventHandler<string>? ErrorOccurred;

    public bool IsLoaded
    {
        get
        {
            lock (_sync)
            {
                return _reader is not null;
            }
        }
    }

    public bool IsPlaying
    {
        get
        {
            lock (_sync)
            {
                return _output?.PlaybackState == PlaybackState.Playing;
            }
        }
    }

    public TimeSpan CurrentPosition
    {
        get
        {
            lock (_sync)
            {
                return _reader?.CurrentTime ?? TimeSpan.Zero;
            }
        }
    }

    public TimeSpan Duration
    {
        get
        {
            lock (_sync)
            {
                return _reader?.TotalTime ?? TimeSpan.Zero;
            }
        }
    }

    public float Volume
    {
        get => _volume;
        set
        {
            // Clamped before storing, so 1.5 becomes 1 and -0.2 becomes 0; stored even when
            // nothing is loaded, so the next Load applies it.
            _volume = Math.Clamp(value, 0f, 1f);
            lock (_sync)
            {
                if (_reader is not null)
                {
                    _reader.Volume = _volume;
                }
            }
        }
    }

    public string? CurrentFilePath { get; private set; }

    public void SetSeekDragging(bool isDragging) => _isDraggingSeek = isDragging;

    public void Load(string filePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        // Checked before anything is torn down, so a missing file leaves the current track loaded.
        if (!File.Exists(filePath))
            throw new FileNotFoundException("MP3 file was not found.", filePath);

        lock (_sync)
        {
            StopInternal(raiseStopped: false);

            try
            {
                _reader = new AudioFileReader(filePath)
                {
                    Volume = _volume
                };
                _output = new WaveOutEvent();
                _output.Init(_reader);
                _output.PlaybackStopped += OnOutputPlaybackStopped;
                CurrentFilePath = filePath;
                EnsurePositionTimer();
            }
            catch
            {
                // The old track was already released above, so a failed open leaves the service
                // unloaded before the exception is rethrown.
                DisposeDevices();
                CurrentFilePath = null;
                throw;
            }
        }

        PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Play()
    {
        lock (_sync)
        {
            if (_output is null)
            {
                return;
            }

            _output.Play();
            EnsurePositionTimer();
            _positionTimer!.Start();
        }
    }

    public void Pause()
    {
        lock (_sync)
        {
            _output?.Pause();
            _positionTimer?.Stop();
        }

        PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void TogglePlayPause()
    {
        // IsPlaying releases the lock before Pause or Play takes it again, so the check and the
        // action are separate steps.
        if (IsPlaying)
            Pause();
        else
            Play();
    }

    public void Stop()
    {
        lock (_sync)
        {
            StopInternal(raiseStopped: true);
        }
    }

    public void Unload()
    {
        lock (_sync)
        {
            StopInternal(raiseStopped: false);
            CurrentFilePath = null;
        }

        PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Seek(TimeSpan position)
    {
        lock (_sync)
        {
            if (_reader is null)
            {
                return;
            }

            _reader.CurrentTime = SeekHelper.ClampPosition(position, _reader.TotalTime);
        }

        PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SeekBy(TimeSpan delta)
    {
        lock (_sync)
        {
            if (_reader is null)
            {
                return;
            }

            _reader.CurrentTime = SeekHelper.ClampSeek(_reader.CurrentTime, delta, _reader.TotalTime);
        }

        PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void EnsurePositionTimer()
    {
        if (_positionTimer is not null)
        {
            return;
        }

        // Created once and kept across loads; as a DispatcherTimer it ticks on the dispatcher of
        // the thread that first calls Load or Play.
        _positionTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(200)
        };
        _positionTimer.Tick += (_, _) =>
        {
            if (!_isDraggingSeek)
                PositionChanged?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>
    /// Reached only for stops the device reports on its own, such as an error or the end of the
    /// stream, because StopInternal unhooks this handler before stopping the device.
    /// </summary>
    private void OnOutputPlaybackStopped(object? sender, StoppedEventArgs e)
    {
        _positionTimer?.Stop();

        if (e.Exception is not null)
        {
            ErrorOccurred?.Invoke(this, e.Exception.Message);
            PlaybackStopped?.Invoke(this, EventArgs.Empty);
            return;
        }

        bool naturalEnd;
        lock (_sync)
        {
            // Counts as a natural end within 250 ms of the total: with a total of 3:00.000, a
            // position of 2:59.800 raises PlaybackEnded and 2:59.700 raises PlaybackStopped. An
            // unloaded or zero-length reader counts as stopped.
            naturalEnd = _reader is not null
                && _reader.TotalTime > TimeSpan.Zero
                && _reader.CurrentTime >= _reader.TotalTime - TimeSpan.FromMilliseconds(250);
        }

        PositionChanged?.Invoke(this, EventArgs.Empty);

        if (naturalEnd)
        {
            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }
    }

    private void StopInternal(bool raiseStopped)
    {
        _positionTimer?.Stop();

        if (_output is not null)
        {
            try
            {
                // Unhooked before Stop so the device's own stop event does not also run
                // OnOutputPlaybackStopped and raise a second stop or end event.
                _output.PlaybackStopped -= OnOutputPlaybackStopped;
                _output.Stop();
            }
            catch
            {
                // Playback may already be stopped.
            }
        }

        if (_reader is not null)
        {
            try
            {
                _reader.Position = 0;
            }
            catch
            {
                // Ignore reset failures.
            }
        }

        // Both reader and device are released, so after Stop the service is unloaded: IsLoaded
        // turns false and Play returns at once until the next Load.
        DisposeDevices();

        if (raiseStopped)
        {
            PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }

        // Raised whether or not raiseStopped is set, so a successful Load notifies listeners
        // twice.
        PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void DisposeDevices()
    {
        if (_output is not null)
        {
            try
            {
                // Unhooked here as well because Load's failure path calls DisposeDevices without
                // going through StopInternal.
                _output.PlaybackStopped -= OnOutputPlaybackStopped;
                _output.Dispose();
            }
            catch
            {
                // Ignore disposal issues.
            }

            _output = null;
        }

        if (_reader is not null)
        {
            try
            {
                _reader.Dispose();
            }
            catch
            {
                // Ignore disposal issues.
            }

            _reader = null;
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        lock (_sync)
        {
            StopInternal(raiseStopped: false);
        }

        GC.SuppressFinalize(this);
    }
}
