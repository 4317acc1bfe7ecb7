/*
 * Derives every storage path from a Smails folder under the user's roaming application data; each
 * property rebuilds its path on every read.
 */
using System.IO;

namespace Smails.Models;

public static class AppPaths
{
    public static string Root =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Smails");

    public static string ProfilesDir => Path.Combine(Root, "Profiles");
    public static string AvatarsDir => Path.Combine(Root, "Avatars");
    public static string AccountsFile => Path.Combine(Root, "accounts.json");
    public static string SettingsFile => Path.Combine(Root, "settings.json");
}
