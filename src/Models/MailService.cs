namespace Smails.Models;

/// <summary>
/// The provider's client surface. One instance per service; like Account.ProviderName, any
/// Service other than Outlook or GoogleCalendar gets Gmail's.
/// </summary>
public sealed class MailService
{
    private static readonly MailService Gmail = new(), Outlook = new(), GoogleCalendar = new();

    private MailService() { }

    public static MailService Of(AccountService service) => service switch
    {
        AccountService.Outlook => Outlook,
        AccountService.GoogleCalendar => GoogleCalendar,
        _ => Gmail
    };
}
