namespace Smails.Services;

/// <summary>
/// Decodes <c>data:image/...;base64,</c> URLs and writes them to the user's
/// Downloads folder.
/// </summary>
public static class ImageSaver
{
    /// <summary>
    /// Parses <c>data:&lt;mime&gt;;base64,&lt;bytes&gt;</c>. Returns null when
    /// the input isn't a decodable data URL, so callers can skip cleanly
    /// instead of throwing.
    /// </summary>
    public static (byte[] Data, string Name)? DecodeDataUrl(string? dataUrl)
    {
        // The result is null rather than an exception for anything that is not data:, has no
        // comma, is not valid base64, or decodes to zero bytes.
        if (string.IsNullOrEmpty(dataUrl) || !dataUrl.StartsWith("data:")) return null;

        int comma = dataUrl.IndexOf(',');
        if (comma < 0) return null;

        // Only the text before the first comma is treated as metadata and used to detect the MIME
        // type. Everything after that comma is decoded as base64.
        string meta = dataUrl.Substring(0, comma);
        string payload = dataUrl.Substring(comma + 1);

        byte[] data;
        try { data = Convert.FromBase64String(payload); }
        catch { return null; }

        if (data.Length == 0) return null;
        // The file name is always "image" plus an extension. SaveToDownloads gives it a unique
        // name.
        return (data, "image" + ExtensionFor(meta, data));
    }

    /// <summary>
    /// Writes <paramref name="data"/> to the user's Downloads folder under
    /// <paramref name="name"/>, de-duplicating with an " (n)" suffix when the
    /// name is already taken. Returns the saved path, or null on failure.
    /// </summary>
    public static string? SaveToDownloads(byte[] data, string name)
    {
        try
        {
            // The folder is built as UserProfile\Downloads and created if it is missing, rather
            // than taken from a redirected Downloads location.
            string downloads = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloads);

            string baseName = Path.GetFileNameWithoutExtension(name);
            string ext = Path.GetExtension(name);
            string path = Path.Combine(downloads, name);
            int n = 1;
            // The loop probes "image (1).png", then "image (2).png", and so on until a free name
            // is found. The check and the write are separate steps, so a file created between them
            // gets overwritten.
            while (File.Exists(path))
            {
                string candidate = string.IsNullOrEmpty(ext) ? $"{baseName} ({n})" : $"{baseName} ({n}){ext}";
                path = Path.Combine(downloads, candidate);
                n++;
            }

            File.WriteAllBytes(path, data);
            return path;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Picks a file extension from the data:-URL MIME type, falling back to the
    /// payload's magic bytes, and finally to ".jpg".
    /// </summary>
    private static string ExtensionFor(string meta, byte[] data)
    {
        string mime = meta.ToLowerInvariant();
        // The MIME substring checks run before the magic-byte checks, so a declared type wins over
        // the content. Anything unrecognised ends up as ".jpg".
        if (mime.Contains("jpeg") || mime.Contains("jpg")) return ".jpg";
        if (mime.Contains("png")) return ".png";
        if (mime.Contains("gif")) return ".gif";
        if (mime.Contains("webp")) return ".webp";
        if (mime.Contains("heic")) return ".heic";

        // Magic-byte fallback for data URLs with a generic/absent MIME type.
        var d = data;
        if (d.Length >= 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF) return ".jpg";
        if (d.Length >= 8 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47) return ".png";
        if (d.Length >= 4 && d[0] == 0x47 && d[1] == 0x49 && d[2] == 0x46) return ".gif";
        if (d.Length >= 12 && d[8] == 0x57 && d[9] == 0x45 && d[10] == 0x42 && d[11] == 0x50) return ".webp";

        return ".jpg";
    }
}
