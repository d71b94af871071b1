using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Mp3Reviewer.ViewModels;

namespace Mp3Reviewer.Views;

public partial class SettingsWindow : Window
{
    private readonly SettingsViewModel _viewModel;

    public SettingsWindow(SettingsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.RequestBrowseFolder += BrowseFolder;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void BrowseFolder(string propertyName)
    {
        var dialog = new OpenFolderDialog();
        if (dialog.ShowDialog(this) == true)
        {
            _viewModel.ApplyBrowsedFolder(propertyName, dialog.FolderName);
        }
    }

    /// <summary>
    /// Save and Cancel end the dialog by setting the view model's DialogResult, which closes the
    /// window with the same result.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SettingsViewModel.DialogResult) && _viewModel.DialogResult is bool result)
        {
            DialogResult = result;
        }
    }

    /// <summary>
    /// Each shortcut box names its view model property in Tag.
    /// </summary>
    private void OnShortcutKeyDown(object sender, KeyEventArgs e)
    {
        _viewModel.CaptureShortcut((string)((FrameworkElement)sender).Tag, e.Key);
        e.Handled = true;
    }
}
