using System.IO;

namespace Smails.Services;

/// <summary>
/// Where downloads go, and the guard that falls back to Downloads when the chosen folder has
/// gone away (external drive unplugged, folder deleted).
///
/// Kept free of WPF and Registry on purpose so it can be unit-tested.
/// </summary>
public static class DownloadLocation
{
  /// <summary>
  /// Returns the folder to use and whether the chosen one was unusable. Separated from the
  /// filesystem knowledge so the unit test does not need a real Windows folder.
  /// </summary>
  /// <param name="chosen">The configured folder, or null/empty for the default.</param>
  /// <param name="isUsable">True if the folder exists and accepts a file. Injected for testing.</param>
  public static (string Folder, bool UsingFallback) Folder(string? chosen, Func<string, bool> isUsable, string systemDownloads)
  {
    // An unset folder is a normal choice, not a fallback, so no note is shown.
    if (string.IsNullOrWhiteSpace(chosen)) return (systemDownloads, false);

    // Refuse anything that does not anchor at a drive or UNC root.
    if (!IsAbsoluteWindowsPath(chosen)) return (systemDownloads, true);

    // The filesystem is probed only after the path shape has passed.
    return isUsable(chosen)
        ? (chosen, false)
        : (systemDownloads, true);
  }

  /// <summary>
  /// D:\Mail and \\server\share pass. D:Mail (drive-relative) and a bare Mail do not.
  /// </summary>
  private static bool IsAbsoluteWindowsPath(string path) =>
      (path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/'))
      || path.StartsWith(@"\\", StringComparison.Ordinal);

  // Exists is not enough: a read-only drive, or a folder someone's group policy locked,
  // passes that and still fails at File.Create.
  public static bool IsWritable(string folder)
  {
    try
    {
      if (!Directory.Exists(folder)) return false;
      // Guid-named probe, written then deleted immediately.
      var probe = Path.Combine(folder, $".smails-write-test-{Guid.NewGuid():N}");
      // The using block closes the handle before Delete runs, since an open file cannot be
      // deleted.
      using (File.Create(probe)) { }
      File.Delete(probe);
      return true;
    }
    catch
    {
      return false;
    }
  }

  /// <summary>
  /// The on-disk leaf name an attachment will be saved under, from whatever name the sender
  /// supplied. Path.Combine roots instead of appending when the name is itself rooted, so the
  /// name is reduced to its final path segment and everything before it is discarded.
  /// </summary>
  public static string SafeName(string? suggested)
  {
    if (string.IsNullOrWhiteSpace(suggested)) return "download";

    // Both separators count, so ..\docs/a.pdf reduces to a.pdf, and surrounding spaces are
    // trimmed.
    var leaf = suggested.Replace('\\', '/').Split('/').LastOrDefault()?.Trim();

    // A name that still looks like a path, or a bare device/drive, has nothing safe to keep.
    if (string.IsNullOrEmpty(leaf) || leaf == "." || leaf == "..") return "download";
    // Rejects names like C: or C:x, which Path.Combine would treat as rooted.
    if (leaf.Length >= 2 && leaf[1] == ':') return "download";

    return leaf;
  }

  /// <summary>
  /// Picks the path Save should write to, appending " 1", " 2"… rather than overwriting.
  /// </summary>
  public static string Destination(string folder, string suggestedName, Func<string, bool> exists)
  {
    var safe = SafeName(suggestedName);
    var target = Path.Combine(folder, safe);
    var stem = Path.GetFileNameWithoutExtension(safe);
    var ext = Path.GetExtension(safe);

    // Example: with photo.jpg and photo 1.jpg present, this returns photo 2.jpg. Numbering goes on
    // the stem, so the extension is kept.
    for (int n = 1; exists(target); n++)
      target = Path.Combine(folder, $"{stem} {n}{ext}");

    return target;
  }
}
