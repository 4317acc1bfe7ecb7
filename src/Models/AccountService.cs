namespace Smails.Models;

// Gmail is the default, so accounts saved without a Service load as Gmail.
public enum AccountService
{
    Gmail,
    Outlook,
    GoogleCalendar
}
