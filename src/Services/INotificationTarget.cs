namespace Smails.Services;

/// <summary>
/// Something whose notifications can be switched apart from the global setting.
/// </summary>
public interface INotificationTarget
{
  /// <summary>Null inherits the global switch; true or false overrides it.</summary>
  bool? NotificationsEnabled { get; }
}
