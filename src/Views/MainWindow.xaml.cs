/*
 * Connects the main view model to the WPF window: it sets the DataContext, turns window and slider
 * events into view model calls, and answers the view model's three request events with dialogs.
 * Settings are edited in a modal SettingsWindow. Only a saved result is applied, and the list is
 * then refreshed. Yes/no and name-conflict questions go through Dispatcher.Invoke, so the asking
 * thread blocks until the user answers on the UI thread.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using Mp3Reviewer.Services;
using Mp3Reviewer.ViewModels;

namespace Mp3Reviewer.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Created with the window and disposed in OnClosed, so it lives exactly as long as the window.
    /// </summary>
    private readonly MainViewModel _viewModel = new();

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _viewModel;
        // The view model raises these events when it needs an answer from the user; the handlers
        // return that answer synchronously.
        _viewModel.RequestConfirmYesNo += ConfirmYesNo;
        _viewModel.RequestConflictResolution += ResolveConflict;
        _viewModel.RequestOpenSettings += OpenSettings;
    }

    /// <summary>
    /// Runs on the Loaded event, after InitializeComponent and the DataContext are in place.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e) => await _viewModel.InitializeAsync();

    /// <summary>
    /// PreviewKeyDown tunnels before focused controls see the key, so marking it handled when the
    /// view model used it keeps controls from acting on it too.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e) => e.Handled = _viewModel.TryHandleShortcut(e.Key);

    private void OnClosed(object? sender, EventArgs e) => _viewModel.Dispose();

    private void OnSeekDragStarted(object sender, DragStartedEventArgs e) => _viewModel.BeginSeekDrag();

    /// <summary>
    /// The slider value is read on release, so a drag ends in one seek to the final thumb position,
    /// bracketed by BeginSeekDrag.
    /// </summary>
    private void OnSeekDragCompleted(object sender, DragCompletedEventArgs e) => _viewModel.EndSeekDrag(TimelineSlider.Value);

    private async void OpenSettings(object? sender, EventArgs e)
    {
        var settingsViewModel = new SettingsViewModel(new SettingsService(), _viewModel.Settings);
        var window = new SettingsWindow(settingsViewModel) { Owner = this };
        // True only when Save succeeded; Cancel or closing the window leaves the current settings
        // untouched.
        if (window.ShowDialog() == true)
        {
            _viewModel.ApplySettings(settingsViewModel.SavedSettings);
            // ApplySettings runs first so the refresh uses the newly saved folders and options.
            await _viewModel.RefreshAsync();
        }
    }

    /// <summary>
    /// The view model may ask from a worker thread while a move runs, so the dialogs are shown on
    /// the UI thread.
    /// </summary>
    private bool ConfirmYesNo(string message) => Dispatcher.Invoke(() =>
        MessageBox.Show(this, message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);

    /// <summary>
    /// Returns the chosen path, or null when the dialog is cancelled; the move treats null as no
    /// choice and leaves the file in place.
    /// </summary>
    private string? ResolveConflict(string sourcePath, string intendedDestination) => Dispatcher.Invoke(() =>
    {
        var dialog = new SaveFileDialog
        {
            Title = "'" + Path.GetFileName(intendedDestination) + "' already exists: choose where to move " + Path.GetFileName(sourcePath),
            InitialDirectory = Path.GetDirectoryName(intendedDestination),
            FileName = Path.GetFileName(intendedDestination),
            Filter = "MP3 files (*.mp3)|*.mp3",
            // A chosen file that exists is numbered by the move, never replaced.
            OverwritePrompt = false
        };
        return dialog.ShowDialog(this) == true ? dialog.FileName : null;
    });
}
