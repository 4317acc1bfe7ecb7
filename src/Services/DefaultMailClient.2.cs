using System.Diagnostics;
using Microsoft.Win32;

namespace Smails.Services;

/// <summary>
/// Registers the <c>Smails.Mailto</c> ProgID and the app's URL/default-app
/// capabilities entirely under <c>HKCU</c>, so Smails can be chosen as the
/// default mail app without elevation.
/// </summary>
public static class DefaultMailClient
{
    public static void Register()
    {
        // The path falls back from the main module to Environment.ProcessPath, then to a bare file
        // name, so registration still writes a command when neither path is available.
        string exe = Process.GetCurrentProcess().MainModule?.FileName
                     ?? Environment.ProcessPath
                     ?? "Smails.exe";

        // HKCU\Software\Classes\Smails.Mailto\shell\open\command
        using (var progId = Registry.CurrentUser.CreateSubKey(@"Software\Classes\Smails.Mailto"))
        {
            progId.SetValue("", "URL:MailTo Protocol");
            // An empty "URL Protocol" value marks the ProgID as a URL scheme handler. The command
            // passes the mailto URL as %1, quoted so that spaces in the URL or the exe path
            // survive.
            progId.SetValue("URL Protocol", "");
            using (var command = progId.CreateSubKey(@"shell\open\command"))
                command.SetValue("", $"\"{exe}\" \"%1\"");
        }

        // HKCU\Software\Smails\Capabilities (ApplicationName/Description +
        // URLAssociations -> mailto -> Smails.Mailto)
        using (var capabilities = Registry.CurrentUser.CreateSubKey(@"Software\Smails\Capabilities"))
        {
            capabilities.SetValue("ApplicationName", "Smails");
            capabilities.SetValue("ApplicationDescription", "Lightweight multi-account Gmail for Windows");
            // URLAssociations maps the mailto scheme to the ProgID written above, so the two names
            // must stay identical.
            using (var urlAssoc = capabilities.CreateSubKey("URLAssociations"))
                urlAssoc.SetValue("mailto", "Smails.Mailto");
        }

        // HKCU\Software\RegisteredApplications\Smails -> Software\Smails\Capabilities
        using (var registered = Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications"))
            registered.SetValue("Smails", @"Software\Smails\Capabilities");

        // Per-user default-app choice can't be set programmatically on
        // Windows 10+ (UserChoice is hash-protected). Open the Settings page
        // for the user to pick Smails. Safe no-op if it can't be launched.
        try
        {
            Process.Start(new ProcessStartInfo("ms-settings:defaultapps") { UseShellExecute = true });
        }
        catch
        {
            // non-fatal
        }
    }
}
