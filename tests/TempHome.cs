using System.IO;
using Smails.Services;

namespace Smails.Tests;

[CollectionDefinition("Environment", DisableParallelization = true)]
public class EnvironmentCollection { }

/// <summary>
/// Points the app's folders at a fresh folder for each test: on Linux ApplicationData comes from
/// XDG_CONFIG_HOME and UserProfile from HOME.
/// </summary>
[Collection("Environment")]
public abstract class TempHome : IDisposable
{
    private readonly string? _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    protected readonly string Dir = Directory.CreateTempSubdirectory("smails-").FullName;

    protected TempHome()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
        Environment.SetEnvironmentVariable("HOME", Dir);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable(LicenseHttpAdapter.TraceEnvironmentVariable, null);
        Directory.Delete(Dir, true);
    }
}
