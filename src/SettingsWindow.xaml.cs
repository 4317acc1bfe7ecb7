/*
 * Lets the user pick or clear the download folder, saving each change to AppSettings at once and
 * then redrawing. Refresh runs the same DownloadLocation.Folder check that saving uses, so the
 * missing-folder note shows when downloads would fall back to Downloads.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Smails.Models;
using Smails.Services;

namespace Smails;

public partial class SettingsWindow : Window
{
    private readonly AppSettings _settings;

    public SettingsWindow(AppSettings settings)
    {
        // InitializeComponent must run first, because Refresh writes to the controls it creates.
        InitializeComponent();
        _settings = settings;
        Refresh();
    }

    private void Refresh()
    {
        var chosen = _settings.DownloadFolder;
        var configured = !string.IsNullOrWhiteSpace(chosen);
        FolderText.Text = configured ? chosen : "Downloads (default)";
        DefaultButton.IsEnabled = configured;

        var systemDownloads = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        var (_, usingFallback) = DownloadLocation.Folder(chosen, DownloadLocation.IsWritable, systemDownloads);
        MissingNote.Visibility = usingFallback ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnChooseFolder(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = "Where should Smails save downloads?" };
        // Directory.Exists returns false for null, so an unset or vanished folder leaves the
        // dialog at its own starting place.
        if (Directory.Exists(_settings.DownloadFolder)) dialog.InitialDirectory = _settings.DownloadFolder;
        if (dialog.ShowDialog(this) != true) return;

        _settings.DownloadFolder = dialog.FolderName;
        _settings.Save();
        Refresh();
    }

    private void OnUseDefault(object sender, RoutedEventArgs e)
    {
        _settings.DownloadFolder = null;
        _settings.Save();
        Refresh();
    }
}
