/*
 * Lists the mail accounts in a sidebar, disabling the ones the lock policy locks and showing a
 * notice that names the first locked one. The constructor restores the saved window placement,
 * then builds the list with the startup account selected. The unlock and add handlers can open the
 * paywall dialog, and they rebuild the list afterwards so lock state follows the licence. Closing
 * writes the placement back to the settings.
 */
using System.Windows;
using System.Windows.Controls;
using Smails.Models;
using Smails.Services;

namespace Smails;

/// <summary>
/// The sidebar: mail accounts in rail order, the notice for locked accounts, and the add and
/// settings buttons.
/// </summary>
public partial class MainWindow : Window
{
    private readonly AppSettings _settings;
    private readonly AccountStore _store;
    private readonly LicenseManager _license;

    public MainWindow(AppSettings settings, AccountStore store, LicenseManager license, Account? selected)
    {
        InitializeComponent();
        _settings = settings;
        _store = store;
        _license = license;

        // Each saved bound is nullable, and only bounds with a value override the window's
        // defaults. Maximizing comes after the normal bounds are set.
        if (settings.WindowLeft is { } left) Left = left;
        if (settings.WindowTop is { } top) Top = top;
        if (settings.WindowWidth is { } width) Width = width;
        if (settings.WindowHeight is { } height) Height = height;
        if (settings.WindowMaximized) WindowState = WindowState.Maximized;

        Refresh(selected);
    }

    private void Refresh(Account? selected)
    {
        var accounts = _store.MailAccounts.ToList();
        // The policy receives ids in store order, so the licence decides how many accounts are
        // locked and rail order decides which ones. With three accounts and a limit of one (the
        // value the tests expect), the second and third are disabled.
        var standing = _license.IsPro ? LicenseStanding.Entitled : LicenseStanding.NotEntitled;
        var locked = AccountLockPolicy.Locked(accounts.Select(a => a.Id).ToList(), standing, LicenseManager.FreeAccountLimit);

        // Rebuilding replaces every ListBoxItem and so loses the current selection, which is why
        // the caller passes the account to reselect.
        AccountList.Items.Clear();
        foreach (var account in accounts)
            AccountList.Items.Add(new ListBoxItem
            {
                Content = account.Label,
                Tag = account,
                IsEnabled = !locked.Contains(account.Id),
                IsSelected = account == selected,
            });

        // Only the first locked account in rail order names the notice, however many are locked.
        var firstLocked = accounts.FirstOrDefault(a => locked.Contains(a.Id));
        Notice.Visibility = firstLocked is null ? Visibility.Collapsed : Visibility.Visible;
        if (firstLocked is not null) NoticeTitle.Text = AccountLockNotice.Title(firstLocked.Label);
    }

    /// <summary>
    /// Reads the selected item's Account from its Tag before the rebuild clears the list. The
    /// result is null when nothing is selected.
    /// </summary>
    private void Refresh() => Refresh((AccountList.SelectedItem as ListBoxItem)?.Tag as Account);

    /// <summary>
    /// Counts as unlocked only when the dialog result is true. Cancelling or closing the dialog
    /// gives false.
    /// </summary>
    private bool ShowPaywall() => new PaywallWindow(_license) { Owner = this }.ShowDialog() == true;

    private void OnUnlock(object sender, RoutedEventArgs e)
    {
        // The dialog's result is ignored here, but the rebuild still runs because the licence may
        // have changed.
        ShowPaywall();
        Refresh();
    }

    private void OnAddAccount(object sender, RoutedEventArgs e)
    {
        // Past the free limit the paywall comes first, and the add goes ahead only once it unlocks.
        if (!_license.CanAddAccount(_store.MailAccounts.Count()) && !ShowPaywall()) return;
        // With no service argument, Add creates a Gmail account, as the store tests show.
        _store.Add();
        Refresh();
    }

    private void OnSettings(object sender, RoutedEventArgs e) =>
        new SettingsWindow(_settings) { Owner = this }.ShowDialog();

    /// <summary>
    /// Saves the placement on every closing attempt, before base.OnClosing raises the Closing
    /// event.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // RestoreBounds keeps the normal placement while the window is maximized.
        var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
        _settings.WindowLeft = bounds.Left;
        _settings.WindowTop = bounds.Top;
        _settings.WindowWidth = bounds.Width;
        _settings.WindowHeight = bounds.Height;
        // A minimized window is saved as not maximized with its restore bounds, so the next start
        // opens it in its normal state.
        _settings.WindowMaximized = WindowState == WindowState.Maximized;
        _settings.Save();
        base.OnClosing(e);
    }
}
