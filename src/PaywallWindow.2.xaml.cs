using System.Diagnostics;
using System.Windows;
using Smails.Services;

namespace Smails;

public partial class PaywallWindow : Window
{
    private readonly LicenseManager _license;

    public PaywallWindow(LicenseManager license)
    {
        _license = license;
        InitializeComponent();
    }

    /// <summary>
    /// Any failure to open the purchase link is swallowed, so the paywall stays open and usable.
    /// </summary>
    private void OnBuy(object sender, RoutedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo(LicenseManager.PurchaseUrl) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    private void OnKeyChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        ErrorText.Visibility = Visibility.Collapsed;
        ActivateButton.IsEnabled = !string.IsNullOrWhiteSpace(KeyBox.Text);
    }

    /// <summary>
    /// async void because it is a WPF event handler. SetBusy locks the inputs during the await, so
    /// a second click or an edit to the key cannot start another activation.
    /// </summary>
    private async void OnActivate(object sender, RoutedEventArgs e)
    {
        SetBusy(true);
        bool ok = await _license.ActivateAsync(KeyBox.Text);
        SetBusy(false);
        // Setting DialogResult closes the dialog and returns true to the caller. On failure the
        // window stays open and shows the error until the key text changes.
        if (ok)
            DialogResult = true;
        else
            ErrorText.Visibility = Visibility.Visible;
    }

    private void OnNotNow(object sender, RoutedEventArgs e) => DialogResult = false;

    /// <summary>
    /// The Activate button re-applies the same non-blank rule as OnKeyChanged, so leaving the busy
    /// state never enables it for an empty key.
    /// </summary>
    private void SetBusy(bool busy)
    {
        Spinner.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        ActivateButton.IsEnabled = !busy && !string.IsNullOrWhiteSpace(KeyBox.Text);
        BuyButton.IsEnabled = !busy;
        KeyBox.IsEnabled = !busy;
    }
}
