/*
 * Builds test products and a stub winget package list. The list is written once into a new
 * temporary directory whose path is exported as WINGET_STUB_DIR, before either static field is
 * first read.
 */
using IxvaRa.Core.Models;

namespace IxvaRa.Tests;

/// <summary>
/// Points stubs/winget (on PATH, see README) at one package list for the whole test run.
/// </summary>
internal static class TestSupport
{
    public static readonly string ManagedPath = typeof(VersionComparer).Assembly.Location;
    public static readonly string StubDirectory = CreateStubDirectory();

    /// <summary>
    /// Id, Name and PackageId all take packageId; null names or paths become empty arrays.
    /// </summary>
    public static SoftwareProduct Product(string packageId, string detectionType = "registry", string[]? names = null, string[]? paths = null) => new()
    {
        Id = packageId,
        Name = packageId,
        PackageId = packageId,
        Provider = "winget",
        Publisher = "Teste",
        Description = "Produto de teste",
        IconKey = "teste",
        DetectionType = detectionType,
        RegistryDisplayNames = names ?? [],
        ExecutablePaths = paths ?? []
    };

    private static string CreateStubDirectory()
    {
        var directory = Directory.CreateTempSubdirectory("winget-stub").FullName;
        // The runtime entry carries the executing runtime's version, so it matches the tests' own
        // runtime.
        File.WriteAllLines(Path.Combine(directory, "packages"),
        [
            "Test.Managed 2.0",
            $"Microsoft.DotNet.Runtime.10 {System.Environment.Version}"
        ]);
        System.Environment.SetEnvironmentVariable("WINGET_STUB_DIR", directory);
        return directory;
    }
}
