/*
 * Shows a dialog that either opens the purchase page or activates a typed licence key through the
 * given LicenseManager. It closes with DialogResult true only when activation succeeds, and false
 * on "Not now". While activation runs, SetBusy disables the inputs and shows the spinner; any edit
 * to the key hides the previous error.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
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

    private void OnBuy(object sender, RoutedEventArgs e)
    {
        // If the launch throws, the error is swallowed and the window stays open with nothing
        // shown.
        try { Process.Start(new ProcessStartInfo(LicenseManager.PurchaseUrl) { UseShellExecute = true }); } catch { }
    }

    private void OnKeyChanged(object sender, TextChangedEventArgs e)
    {
        ErrorText.Visibility = Visibility.Collapsed;
        ActivateButton.IsEnabled = !string.IsNullOrWhiteSpace(KeyBox.Text);
    }

    private async void OnActivate(object sender, RoutedEventArgs e)
    {
        SetBusy(true);
        var activated = await _license.ActivateAsync(KeyBox.Text);
        SetBusy(false);
        // Setting DialogResult closes the window; on failure it stays open so the user can retry.
        if (activated) DialogResult = true;
        else ErrorText.Visibility = Visibility.Visible;
    }

    private void OnNotNow(object sender, RoutedEventArgs e) => DialogResult = false;

    private void SetBusy(bool busy)
    {
        Spinner.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        ActivateButton.IsEnabled = !busy && !string.IsNullOrWhiteSpace(KeyBox.Text);
        BuyButton.IsEnabled = !busy;
        KeyBox.IsEnabled = !busy;
    }
}
