/*
 * Round-trips AccountStore through its accounts file under a per-test temporary home. The tests
 * check that labels, ids, calendar entries and the mailto default survive a save and load, and
 * that removals persist on their own and clear a default that pointed at a removed account. They
 * also check that loading drops malformed elements and ignores wrongly typed flags.
 */
using System.IO;
using Smails.Models;

namespace Smails.Tests;

public class AccountStoreTests : TempHome
{
    /// <summary>
    /// Builds a fresh store from disk, so assertions see only what was persisted.
    /// </summary>
    private static AccountStore Loaded()
    {
        var store = new AccountStore();
        store.Load();
        return store;
    }

    [Fact]
    public void AddAddCalendarAndRemove_LoadBack()
    {
        var store = new AccountStore();
        var gmail = store.Add();
        var outlook = store.Add(AccountService.Outlook);
        var calendar = store.AddCalendar(gmail);
        store.DefaultMailtoAccountId = outlook.Id;
        store.Save();

        var back = Loaded();
        // Label numbers count across services, so Outlook is the second account and gets 2. The
        // calendar copies its mail account's label instead of taking a new number.
        Assert.Equal(new[] { "Gmail 1", "Outlook 2", "Gmail 1" }, back.Accounts.Select(a => a.Label));
        Assert.Equal(new[] { gmail.Id, outlook.Id, calendar.Id }, back.Accounts.Select(a => a.Id));
        // The second account added gets a ColorSeed of 1.
        Assert.Equal(1, outlook.ColorSeed);
        Assert.True(back.Accounts[2].IsCalendar);
        Assert.Equal(gmail.ProfileFolder, back.Accounts[2].ProfileFolder);
        Assert.Equal(outlook.Id, back.DefaultMailtoAccountId);

        // After the Outlook account at index 1 is removed, the list is Gmail then calendar, so
        // index 0 is Gmail. No Save follows, yet the reload sees both removals.
        back.Remove(back.Accounts[1]);
        back.Remove(back.Accounts[0]);
        var after = Loaded();
        // Removing the account that was the mailto default clears the default.
        Assert.Null(after.DefaultMailtoAccountId);
        // The calendar still names the removed mail account's folder.
        Assert.False(after.ProfileFolderUnused(gmail.ProfileFolder));
        Assert.True(after.ProfileFolderUnused(outlook.ProfileFolder));
    }

    [Fact]
    public void Load_LegacyArrayDropsOnlyTheMalformedElement()
    {
        // The folder must exist because the file is written before any store has saved.
        Directory.CreateDirectory(AppPaths.Root);
        // A bare array in the legacy layout: the element whose Label is a number is dropped, a
        // missing Service loads as Gmail, and Service 1 loads as Outlook.
        File.WriteAllText(AppPaths.AccountsFile,
            """[{ "Label": "A" }, { "Label": 5 }, { "Label": "C", "Service": 1 }]""");

        var store = Loaded();
        Assert.Equal(new[] { "A", "C" }, store.Accounts.Select(a => a.Label));
        Assert.Equal(new[] { AccountService.Gmail, AccountService.Outlook }, store.Accounts.Select(a => a.Service));
    }

    [Fact]
    public void Load_NonBooleanFlagKeepsItsValue()
    {
        Directory.CreateDirectory(AppPaths.Root);
        // "no" is not a boolean, so AlwaysAskOnMailto keeps its default, true. "x" matches no
        // account id and loads as null. An empty object still becomes a mail account.
        File.WriteAllText(AppPaths.AccountsFile,
            """{ "AlwaysAskOnMailto": "no", "ShowTaskbarBadge": false, "DefaultMailtoAccountId": "x", "Accounts": [{}] }""");

        var store = Loaded();
        Assert.True(store.AlwaysAskOnMailto);
        Assert.False(store.ShowTaskbarBadge);
        Assert.Null(store.DefaultMailtoAccountId);
        Assert.Single(store.MailAccounts);
    }
}
