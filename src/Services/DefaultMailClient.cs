using System.Diagnostics;
using Microsoft.Win32;

namespace Smails.Services;

/// <summary>
/// Registers Smails as a mailto handler for the current user, then opens the
/// Default apps settings page so the user can choose it.
///
/// Everything here is per-user (HKCU), so nothing needs elevation.
/// </summary>
public static class DefaultMailClient
{
  /// <summary>
  /// CreateSubKey opens a key that already exists, so calling Register again just rewrites the same
  /// values.
  /// </summary>
  public static void Register()
  {
    // MainModule can be null. The bare file name is a last resort so a command is still written.
    var exe = Process.GetCurrentProcess().MainModule?.FileName
              ?? Environment.ProcessPath
              ?? "Smails.exe";

    // 1. The ProgID — how to launch the app for a mailto link. The quotes keep an
    //    address with spaces or a '+' intact.
    // HKCU\Software\Classes\Smails.Mailto\shell\open\command
    using (var progId = Registry.CurrentUser.CreateSubKey(@"Software\Classes\Smails.Mailto"))
    {
      // The empty value name sets the key's default value.
      progId.SetValue("", "URL:MailTo Protocol");
      // An empty "URL Protocol" value marks the ProgID as a URL scheme handler. The command
      // passes the mailto URL as %1, quoted so that spaces in the URL or the exe path
      // survive.
      progId.SetValue("URL Protocol", "");   // the marker that makes it handle URI schemes at all
      using var command = progId.CreateSubKey(@"shell\open\command");
      // Windows substitutes the whole mailto URL for %1.
      command.SetValue("", $"\"{exe}\" \"%1\"");
    }

    // 2. Capabilities — what the app can claim to handle.
    // HKCU\Software\Smails\Capabilities (ApplicationName/Description +
    // URLAssociations -> mailto -> Smails.Mailto)
    using (var capabilities = Registry.CurrentUser.CreateSubKey(@"Software\Smails\Capabilities"))
    {
      capabilities.SetValue("ApplicationName", "Smails");
      capabilities.SetValue("ApplicationDescription", "Lightweight multi-account Gmail for Windows");
      using var associations = capabilities.CreateSubKey("URLAssociations");
      // This value must match the ProgID key name created in step 1.
      associations.SetValue("mailto", "Smails.Mailto");
    }

    // 3. RegisteredApplications — points Windows at the Capabilities above.
    // HKCU\Software\RegisteredApplications\Smails -> Software\Smails\Capabilities
    using (var registered = Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications"))
    {
      // The value is the Capabilities path from step 2, and the two must stay in sync.
      registered.SetValue("Smails", @"Software\Smails\Capabilities");
    }

    // Opened only after every key is written, so Smails is already listed when the page appears.
    // Per-user default-app choice can't be set programmatically on
    // Windows 10+ (UserChoice is hash-protected). Open the Settings page
    // for the user to pick Smails. Safe no-op if it can't be launched.
    try { Process.Start(new ProcessStartInfo("ms-settings:defaultapps") { UseShellExecute = true }); }
    catch { /* no shell surface — the user can still reach it from Settings themselves */ }
  }
}
