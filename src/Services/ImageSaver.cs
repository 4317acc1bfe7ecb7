using System.IO;

namespace Smails.Services;

public static class ImageSaver
{
  /// <summary>
  /// Parses <c>data:&lt;mime&gt;;base64,&lt;bytes&gt;</c>. Returns null when
  /// the input isn't a decodable data URL, so callers can skip cleanly
  /// instead of throwing.
  /// </summary>
  public static (byte[] Data, string Name)? DecodeDataUrl(string dataUrl)
  {
    // The result is null rather than an exception for anything that is not data:, has no
    // comma, is not valid base64, or decodes to zero bytes.
    if (string.IsNullOrEmpty(dataUrl) || !dataUrl.StartsWith("data:")) return null;

    var comma = dataUrl.IndexOf(',');
    if (comma < 0) return null;

    // meta is everything before the first comma and is only searched for a type name. The payload
    // is always decoded as base64.
    var meta = dataUrl[..comma];
    var b64 = dataUrl[(comma + 1)..];

    try
    {
      // Invalid base64 throws and is reported as null, and so is an empty payload.
      var bytes = Convert.FromBase64String(b64);
      if (bytes.Length == 0) return null;
      // The name is always "image" plus an extension. Duplicates are numbered when saved.
      return (bytes, "image" + Ext(meta, bytes));
    }
    catch { return null; }
  }

  /// <summary>
  /// Writes under the given folder (or Downloads when none is set or the chosen one has gone).
  ///
  /// Never overwrites: an existing file of the same name is kept and " 1", " 2"… is appended.
  /// </summary>
  public static string? SaveToDownloads(byte[] data, string name, string? chosenFolder = null)
  {
    try
    {
      var systemDownloads = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
      var (dir, _) = DownloadLocation.Folder(chosenFolder, DownloadLocation.IsWritable, systemDownloads);
      // Needed because the Downloads fallback may not exist yet.
      Directory.CreateDirectory(dir);

      var target = DownloadLocation.Destination(dir, name, File.Exists);
      // Returns the path written, or null if any step fails.
      File.WriteAllBytes(target, data);
      return target;
    }
    catch { return null; }
  }

  /// <summary>
  /// Picks a file extension from the data:-URL MIME type, falling back to the
  /// payload's magic bytes, and finally to ".jpg".
  /// </summary>
  private static string Ext(string meta, byte[] data)
  {
    var m = meta.ToLowerInvariant();
    // The declared type wins over the bytes, which are only read when meta names none of these
    // types.
    if (m.Contains("jpeg") || m.Contains("jpg")) return ".jpg";
    if (m.Contains("png")) return ".png";
    if (m.Contains("gif")) return ".gif";
    if (m.Contains("webp")) return ".webp";
    if (m.Contains("heic")) return ".heic";

    // meta wasn't a recognised image type — sniff the magic bytes instead of guessing .jpg
    if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF) return ".jpg";
    if (data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47) return ".png";
    if (data.Length >= 4 && data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46) return ".gif";
    // Each length check precedes its indexing, so short payloads fall through to .jpg.
    if (data.Length >= 12 && data[8] == 0x57 && data[9] == 0x45 && data[10] == 0x42 && data[11] == 0x50) return ".webp";

    return ".jpg";
  }
}
