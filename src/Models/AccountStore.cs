/*
 * Keeps the account list and the app-wide mailto, taskbar-badge and notification flags in one JSON
 * file. Load accepts either a bare array of accounts or an object carrying the flags plus an
 * Accounts array, and parses each account on its own. Add, AddCalendar and Remove change the
 * in-memory list and then rewrite the whole file through Save. NormalizeOrder keeps mail accounts
 * ahead of calendar accounts after loading and after each add.
 */
using System.IO;
using System.Text.Json;

namespace Smails.Models;

public class AccountStore
{
    public List<Account> Accounts { get; private set; } = new();
    public Guid? DefaultMailtoAccountId { get; set; }
    public bool AlwaysAskOnMailto { get; set; } = true;
    public bool ShowTaskbarBadge { get; set; } = true;
    public bool NotificationsEnabled { get; set; } = true;

    // Calendar accounts are companions to the mail accounts, so consumers of
    // "the user's accounts" go through this view.
    public IEnumerable<Account> MailAccounts => Accounts.Where(a => !a.IsCalendar);

    /// <summary>
    /// Leaves current values untouched when the file is missing or its root is neither an array nor
    /// an object. A read or parse failure empties Accounts but keeps any flags already read.
    /// </summary>
    public void Load()
    {
        try
        {
            if (!File.Exists(AppPaths.AccountsFile)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(AppPaths.AccountsFile));

            // Legacy layout was a bare array of accounts.
            JsonElement accountsEl;
            var root = doc.RootElement;
            if (root.ValueKind == JsonValueKind.Array)
            {
                accountsEl = root;
            }
            else if (root.ValueKind == JsonValueKind.Object)
            {
                // Only a string holding a valid GUID is taken; a missing, null or malformed value
                // leaves DefaultMailtoAccountId as it was.
                if (root.TryGetProperty("DefaultMailtoAccountId", out var defEl) &&
                    defEl.ValueKind == JsonValueKind.String && defEl.TryGetGuid(out var defId))
                {
                    DefaultMailtoAccountId = defId;
                }
                if (root.TryGetProperty("AlwaysAskOnMailto", out var askEl))
                {
                    if (askEl.ValueKind == JsonValueKind.True || askEl.ValueKind == JsonValueKind.False)
                        AlwaysAskOnMailto = askEl.GetBoolean();
                }
                if (root.TryGetProperty("ShowTaskbarBadge", out var badgeEl))
                {
                    if (badgeEl.ValueKind == JsonValueKind.True || badgeEl.ValueKind == JsonValueKind.False)
                        ShowTaskbarBadge = badgeEl.GetBoolean();
                }
                if (root.TryGetProperty("NotificationsEnabled", out var notifyEl))
                {
                    if (notifyEl.ValueKind == JsonValueKind.True || notifyEl.ValueKind == JsonValueKind.False)
                        NotificationsEnabled = notifyEl.GetBoolean();
                }
                // When Accounts is absent, accountsEl stays a default element whose ValueKind is
                // Undefined, so the array check below fails and the list becomes empty.
                root.TryGetProperty("Accounts", out accountsEl);
            }
            else return;

            // Per-element parsing: one malformed element must cost that one account only —
            // never the whole list, which would otherwise be reset to empty.
            var accounts = new List<Account>();
            if (accountsEl.ValueKind == JsonValueKind.Array)
                foreach (var el in accountsEl.EnumerateArray())
                {
                    try
                    {
                        // A JSON null element deserializes to null and is skipped rather than
                        // added.
                        var account = JsonSerializer.Deserialize<Account>(el);
                        if (account != null) accounts.Add(account);
                    }
                    catch { }
                }
            Accounts = accounts;
            NormalizeOrder();
        }
        catch { Accounts = new List<Account>(); }
    }

    public void Save()
    {
        Directory.CreateDirectory(AppPaths.Root);
        var payload = new Persisted
        {
            Accounts = Accounts,
            DefaultMailtoAccountId = DefaultMailtoAccountId,
            AlwaysAskOnMailto = AlwaysAskOnMailto,
            ShowTaskbarBadge = ShowTaskbarBadge,
            NotificationsEnabled = NotificationsEnabled
        };
        File.WriteAllText(AppPaths.AccountsFile,
            JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = true }));
    }

    public Account Add(AccountService service = AccountService.Gmail)
    {
        // Count includes calendar accounts. Example: with two accounts stored,
        // Add(AccountService.Outlook) gives the label "Outlook 3" and ColorSeed 2.
        var account = new Account { Label = $"{service} {Accounts.Count + 1}", ColorSeed = Accounts.Count, Service = service };
        Accounts.Add(account);
        NormalizeOrder();
        Save();
        return account;
    }

    // Adds a calendar account sharing an existing mail account's profile folder and identity.
    public Account AddCalendar(Account mail)
    {
        var account = new Account
        {
            Label = mail.Label,
            Email = mail.Email,
            ProfileFolder = mail.ProfileFolder,
            ColorSeed = mail.ColorSeed,
            Service = AccountService.GoogleCalendar,
            AvatarFileName = mail.AvatarFileName,
            AvatarSourceUrl = mail.AvatarSourceUrl
        };
        // Inserting right after the mail account fixes the new calendar's place among the other
        // calendars once NormalizeOrder moves mail first. Example: [M1, M2, C1] with
        // AddCalendar(M1) becomes [M1, Cnew, M2, C1], then [M1, M2, Cnew, C1]. An unknown mail
        // account appends to the end.
        int i = Accounts.FindIndex(a => a.Id == mail.Id);
        if (i >= 0) Accounts.Insert(i + 1, account); else Accounts.Add(account);
        NormalizeOrder();
        Save();
        return account;
    }

    public void Remove(Account account)
    {
        Accounts.Remove(account);
        if (DefaultMailtoAccountId == account.Id) DefaultMailtoAccountId = null;
        Save();
    }

    /// <summary>
    /// Calendar accounts share their mail account's ProfileFolder, so a folder counts as used while
    /// either one remains in the list.
    /// </summary>
    public bool ProfileFolderUnused(string profileFolder) =>
        !Accounts.Any(a => a.ProfileFolder == profileFolder);

    // Mail accounts keep the lead slots; calendar accounts trail, each group keeping its order.
    private void NormalizeOrder() =>
        Accounts = Accounts.Where(a => !a.IsCalendar).Concat(Accounts.Where(a => a.IsCalendar)).ToList();

    private sealed class Persisted
    {
        /// <summary>
        /// Property names match the keys Load looks for, keeping the saved and loaded layouts in
        /// step.
        /// </summary>
        public Guid? DefaultMailtoAccountId { get; set; }
        public bool? AlwaysAskOnMailto { get; set; }
        public bool? ShowTaskbarBadge { get; set; }
        public bool? NotificationsEnabled { get; set; }
        public List<Account> Accounts { get; set; } = new();
    }
}
