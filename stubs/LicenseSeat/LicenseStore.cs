// Stands in for the LicenseSeat SDK's licence store. The stand-in's server grants nothing, so
// nothing is stored and nothing read from here makes a licence valid.
namespace LicenseSeat;

public interface ILicenseStore
{
}

public sealed class FileLicenseStore : ILicenseStore
{
    private FileLicenseStore() { }

    // Opens (creates) the application's store folder; throws when it can't.
    public static FileLicenseStore ForApplication(string appName)
    {
        Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName, "License"));
        return new FileLicenseStore();
    }
}
