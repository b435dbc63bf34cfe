using System.Runtime.Versioning;

// The Linux code is what runs and is tested here
[assembly: SupportedOSPlatform("linux")]

namespace Unity.Licensing.Platform.Tests;

/// <summary>
/// A new folder under the system's temporary folder for each test, deleted afterwards
/// </summary>
public abstract class TemporaryFolder : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so no two tests share a folder.
    /// </summary>
    protected readonly string m_Root = Directory.CreateTempSubdirectory("licensing-tests-").FullName;

    protected string PathTo(params string[] parts) => Path.Combine(m_Root, Path.Combine(parts));

    /// <summary>
    /// Deleted recursively, so everything a test wrote is removed.
    /// </summary>
    public void Dispose() => Directory.Delete(m_Root, true);
}
