using System.Text.Json.Serialization;

namespace Smails.Models;

public class Account : Services.INotificationTarget
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Label { get; set; } = "Account";
    /// <summary>
    /// A fresh 32-hex-digit folder name per new account; AddCalendar copies the mail account's
    /// value, so one folder can back two accounts.
    /// </summary>
    public string ProfileFolder { get; set; } = Guid.NewGuid().ToString("N");
    public string? Email { get; set; }
    public int ColorSeed { get; set; }

    public AccountService Service { get; set; }

    // Avatar image saved under the avatars folder; null until downloaded.
    public string? AvatarFileName { get; set; }

    // Source URL of the saved avatar, recorded so it isn't re-fetched on every switch.
    public string? AvatarSourceUrl { get; set; }

    // Per-account override of the global notifications switch. Absent (null, e.g. an
    // accounts.json written before this existed) ⇒ inherit; an explicit on/off opts the
    // account out of that global choice.
    public bool? NotificationsEnabled { get; set; }

    [JsonIgnore] public bool IsCalendar => Service == AccountService.GoogleCalendar;

    // The provider's client surface, pinned by Service.
    [JsonIgnore] public MailService Provider => MailService.Of(Service);

    /// <summary>
    /// Any Service other than Outlook or GoogleCalendar is shown as "Gmail".
    /// </summary>
    [JsonIgnore]
    public string ProviderName => Service switch
    {
        AccountService.Outlook => "Outlook",
        AccountService.GoogleCalendar => "Google Calendar",
        _ => "Gmail"
    };
}
