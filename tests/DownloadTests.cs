/*
 * Tests DownloadLocation's folder choice, name sanitising and collision numbering with injected
 * predicates, so no disk is touched. Also tests ImageSaver's data URL decoding and its
 * non-overwriting saves into the temporary home's Downloads folder.
 */
using System.IO;
using Smails.Services;

namespace Smails.Tests;

public class DownloadLocationTests
{
    private const string Downloads = "/home/u/Downloads";

    /// <summary>
    /// Folder returns the folder and whether it fell back. With no choice it gives Downloads
    /// without flagging a fallback. Relative and drive-relative paths fall back even though the
    /// usable check passes. An absolute but unusable path also falls back. Absolute usable paths,
    /// UNC shares included, are kept.
    /// </summary>
    [Theory]
    [InlineData(null, true, Downloads, false)]
    [InlineData("Mail", true, Downloads, true)]
    [InlineData(@"D:Mail", true, Downloads, true)]
    [InlineData(@"D:\Mail", false, Downloads, true)]
    [InlineData(@"D:\Mail", true, @"D:\Mail", false)]
    [InlineData(@"\\server\share", true, @"\\server\share", false)]
    public void Folder_FallsBackUnlessAbsoluteAndUsable(string? chosen, bool usable, string folder, bool fallback) =>
        Assert.Equal((folder, fallback), DownloadLocation.Folder(chosen, _ => usable, Downloads));

    /// <summary>
    /// Only the last segment is kept, split on either separator. A drive-relative name, a ".." leaf
    /// and whitespace all become "download".
    /// </summary>
    [Theory]
    [InlineData(@"..\docs/a.pdf", "a.pdf")]
    [InlineData("C:x", "download")]
    [InlineData("docs/..", "download")]
    [InlineData("  ", "download")]
    public void SafeName_KeepsOnlyASafeLeaf(string suggested, string expected) =>
        Assert.Equal(expected, DownloadLocation.SafeName(suggested));

    [Fact]
    public void Destination_NumbersTheStemAndKeepsTheExtension()
    {
        // With "photo.jpg" and "photo 1.jpg" taken, the next free name is "photo 2.jpg", numbered
        // on the stem before the extension.
        var taken = new HashSet<string> { Path.Combine("f", "photo.jpg"), Path.Combine("f", "photo 1.jpg") };
        Assert.Equal(Path.Combine("f", "photo 2.jpg"), DownloadLocation.Destination("f", "photo.jpg", taken.Contains));
    }
}

public class ImageSaverTests : TempHome
{
    /// <summary>
    /// The extension comes from the MIME type when one is given. Otherwise the payload's leading
    /// bytes decide, and the third case shows that unrecognised bytes give .jpg.
    /// </summary>
    [Theory]
    [InlineData("data:image/png;base64,AAAA", ".png")]
    [InlineData("data:;base64,R0lGODlh", ".gif")]
    [InlineData("data:;base64,AAAA", ".jpg")]
    public void DecodeDataUrl_TypeFromUrlElseMagicBytes(string url, string ext) =>
        Assert.Equal("image" + ext, ImageSaver.DecodeDataUrl(url)?.Name);

    /// <summary>
    /// Invalid base64, an empty payload, a missing comma, and a URL that is not a data URL all give
    /// null.
    /// </summary>
    [Theory]
    [InlineData("data:image/png;base64,@@@")]
    [InlineData("data:image/png;base64,")]
    [InlineData("data:image/png;base64")]
    [InlineData("https://x/a.png")]
    public void DecodeDataUrl_RejectsWhatItCannotDecode(string url) =>
        Assert.Null(ImageSaver.DecodeDataUrl(url));

    [Fact]
    public void SaveToDownloads_NeverOverwrites()
    {
        var (data, name) = ImageSaver.DecodeDataUrl("data:image/png;base64,AQID")!.Value;
        var first = ImageSaver.SaveToDownloads(data, name);
        var second = ImageSaver.SaveToDownloads(new byte[] { 9 }, name);

        // Downloads sits under Dir because TempHome points HOME there. The second save gets the
        // suffix " 1", and the first file keeps its bytes.
        Assert.Equal(Path.Combine(Dir, "Downloads", "image.png"), first);
        Assert.Equal(Path.Combine(Dir, "Downloads", "image 1.png"), second);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(first!));
    }
}
