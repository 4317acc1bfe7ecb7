/*
 * Checks which accounts the lock policy locks and the notice title. Also checks AvatarProbe's
 * polling loop, with the probe and the wait injected so no real time passes.
 */
using Smails.Models;
using Smails.Services;

namespace Smails.Tests;

public class AccountLockTests
{
    /// <summary>
    /// Fresh GUIDs on each run, since only their order matters.
    /// </summary>
    private static readonly Guid[] Ids = { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };

    [Fact]
    public void NotEntitled_KeepsTheFirstFreeLimitAndLocksTheRest()
    {
        // Expecting Skip(1) ties this test to a free limit of one: the first id stays open and the
        // rest lock. The title appends " is paused" to the label.
        var locked = AccountLockPolicy.Locked(Ids, LicenseStanding.NotEntitled, LicenseManager.FreeAccountLimit);
        Assert.Equal(Ids.Skip(1).ToHashSet(), locked);
        Assert.Equal("Work is paused", AccountLockNotice.Title("Work"));
    }

    [Fact]
    public void Entitled_LocksNone() =>
        Assert.Empty(AccountLockPolicy.Locked(Ids, LicenseStanding.Entitled, LicenseManager.FreeAccountLimit));
}

public class AvatarProbeTests
{
    [Fact]
    public async Task PollAsync_RetriesUntilANonEmptySrc()
    {
        // Null and empty answers both count as misses, each followed by a wait, so two waits come
        // before the third probe returns the URL.
        var answers = new Queue<string?>(new[] { null, "", "https://a/p.png" });
        var waits = 0;
        var src = await AvatarProbe.PollAsync(() => Task.FromResult(answers.Dequeue()), 5,
            wait: _ => { waits++; return Task.CompletedTask; });
        Assert.Equal("https://a/p.png", src);
        Assert.Equal(2, waits);
    }

    [Fact]
    public async Task PollAsync_NoPauseAfterTheLastAttempt()
    {
        int probes = 0, waits = 0;
        // Waits fall only between attempts: three probes all miss, giving two waits and then null.
        var src = await AvatarProbe.PollAsync(() => { probes++; return Task.FromResult<string?>(null); }, 3,
            wait: _ => { waits++; return Task.CompletedTask; });
        Assert.Null(src);
        Assert.Equal((3, 2), (probes, waits));
    }

    [Fact]
    public async Task PollAsync_ZeroAttemptsRunsNoProbe()
    {
        var probes = 0;
        // Zero attempts returns null without calling the probe.
        Assert.Null(await AvatarProbe.PollAsync(() => { probes++; return Task.FromResult<string?>("x"); }, 0));
        Assert.Equal(0, probes);
    }
}
