namespace Smails.Models;

// The hidden page sometimes paints the Google account's avatar a beat after the signed-in DOM
// settles, so a single probe can read an empty src even with a session. PollAsync retries the
// probe until it yields a non-empty value or attempts run out.
public static class AvatarProbe
{
    public const int DefaultAttempts = 8;
    public static readonly TimeSpan DefaultDelay = TimeSpan.FromMilliseconds(750);

    public static async Task<string?> PollAsync(
        Func<Task<string?>> probe, int attempts = DefaultAttempts,
        TimeSpan? delay = null, Func<TimeSpan, Task>? wait = null)
    {
        // The wait can be replaced so callers can avoid real delays.
        wait ??= Task.Delay;
        var pause = delay ?? DefaultDelay;
        // With attempts at zero or below, the probe never runs and the result is null. By default:
        // 8 probes and 7 pauses, about 5.25 s of waiting.
        for (var i = 0; i < attempts; i++)
        {
            var src = await probe();
            if (!string.IsNullOrEmpty(src)) return src;
            // No pause after the final attempt.
            if (i < attempts - 1) await wait(pause);
        }
        return null;
    }
}
