namespace Smails.Services;

/// <summary>
/// Copy for the sidebar notice that explains locked accounts and offers the fix.
/// WPF-free so the wording is unit-testable.
/// </summary>
public static class AccountLockNotice
{
  /// <param name="accountLabel">The locked account's own label.</param>
  public static string Title(string accountLabel) => accountLabel + " is paused";

  /// <summary>Explains why the other accounts are paused.</summary>
  public static string Detail =>
      "Smails is free with one account, and this licence is no longer active, so your first account keeps working and the others are paused.";

  /// <summary>Says that nothing has been lost and that it all comes back with the licence.</summary>
  public static string Reassurance =>
      "Nothing here has been touched. Your messages, sign-in and settings are all still in place, and they come straight back when the licence is active again.";

  /// <summary>
  /// Pairs with Title: for an account labelled Work the notice reads "Work is paused". The trailing
  /// ellipsis conventionally signals that the action asks for more input.
  /// </summary>
  public static string ActionLabel => "Unlock unlimited accounts…";
}
