using System.Windows;
using Smails.Models;
using Smails.Services;
using Smails.Views;

namespace Smails;

public partial class App : Application
{
    private LicenseManager? _license;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var settings = new AppSettings();
        settings.Load();
        var store = new AccountStore();
        store.Load();
        _license = new LicenseManager();

        // DefaultMailClient registers a command that passes the mailto URL as the one argument.
        Account? selected = null;
        if (e.Args.Length == 1 && e.Args[0].StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) &&
            store.MailAccounts.Any())
            selected = ChooseMailtoAccount(store, e.Args[0]);

        var window = new MainWindow(settings, store, _license, selected);
        // The picker may already have opened and closed, so closing the main window is what ends
        // the app, from here on.
        MainWindow = window;
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        window.Show();
    }

    /// <summary>
    /// The remembered account when the user chose not to be asked; otherwise the picker's choice,
    /// or null when it was cancelled.
    /// </summary>
    private static Account? ChooseMailtoAccount(AccountStore store, string url)
    {
        var remembered = store.MailAccounts.FirstOrDefault(a => a.Id == store.DefaultMailtoAccountId);
        if (!store.AlwaysAskOnMailto && remembered is not null) return remembered;

        var to = url["mailto:".Length..];
        var query = to.IndexOf('?');
        var recipients = Uri.UnescapeDataString(query < 0 ? to : to[..query]);
        var picker = new AccountPickerWindow(store.MailAccounts.ToList(), recipients, store.DefaultMailtoAccountId);
        if (picker.ShowDialog() != true || picker.SelectedAccount is null) return null;

        if (picker.RememberChoice)
        {
            store.DefaultMailtoAccountId = picker.SelectedAccount.Id;
            store.AlwaysAskOnMailto = false;
            store.Save();
        }
        return picker.SelectedAccount;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _license?.Dispose();
        base.OnExit(e);
    }
}
