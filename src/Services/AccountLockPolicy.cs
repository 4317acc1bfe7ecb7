namespace Smails.Services;

/// <summary>
/// Which connected accounts the sidebar must grey out.
///
/// Only an installation that is not entitled locks anything. It keeps the
/// first freeLimit accounts in connection order and locks the rest.
///
/// Kept WPF-free so the rule is unit-testable.
/// </summary>
public static class AccountLockPolicy
{
  public static IReadOnlySet<Guid> Locked(IReadOnlyList<Guid> order, LicenseStanding standing, int freeLimit)
  {
    // Any standing other than NotEntitled locks nothing. Example: five accounts with freeLimit 1
    // leaves the last four locked.
    if (standing != LicenseStanding.NotEntitled) return new HashSet<Guid>();
    if (order is null || order.Count <= freeLimit) return new HashSet<Guid>();
    return order.Skip(freeLimit).ToHashSet();
  }
}
