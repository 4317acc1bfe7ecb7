namespace Smails.Services;

/// <summary>
/// Whether this installation holds an active licence. Only NotEntitled locks accounts.
/// </summary>
public enum LicenseStanding
{
  NotEntitled,
  Entitled
}
