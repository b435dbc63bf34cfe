/*
 * Tests the static state of UnityPaths, which Initialize fills from four UNITY_* environment
 * variables or, when they are missing, from the Linux defaults. Each test changes the process
 * environment. The m_Saved field records the four variables when the test starts, and Dispose puts
 * them back and calls Initialize again, so later code sees paths derived from the real
 * environment.
 */
using Unity.Licensing.Platform.FileSystem;

namespace Unity.Licensing.Platform.Tests;

// One class, so that these tests, which change the process's environment, never run in parallel with each other
public class UnityPathsTests : IDisposable
{
    static readonly string[] k_Variables = { "UNITY_COMMON_DIR", "UNITY_USER_DIR", "UNITY_LOGS_DIR", "UNITY_LINUX_COMMON_DIR" };

    /// <summary>
    /// GetEnvironmentVariable gives null for an unset variable, so restoring that null removes the
    /// variable again.
    /// </summary>
    readonly Dictionary<string, string> m_Saved = k_Variables.ToDictionary(name => name, Environment.GetEnvironmentVariable);

    public void Dispose()
    {
        foreach (var (name, value) in m_Saved)
            Environment.SetEnvironmentVariable(name, value);
        // UnityPaths keeps what the last Initialize computed, so it must run again after the
        // environment is restored.
        UnityPaths.Initialize();
    }

    [Fact]
    public void Initialize_TakesTheFoldersFromTheEnvironment()
    {
        Environment.SetEnvironmentVariable("UNITY_COMMON_DIR", "/test/common");
        Environment.SetEnvironmentVariable("UNITY_USER_DIR", "/test/user");
        Environment.SetEnvironmentVariable("UNITY_LOGS_DIR", "/test/logs");
        Environment.SetEnvironmentVariable("UNITY_LINUX_COMMON_DIR", "/test/linux");

        UnityPaths.Initialize();

        Assert.Equal("/test/common", UnityPaths.UnityCommonDirectory);
        Assert.Equal("/test/user", UnityPaths.UnityUserDirectory);
        Assert.Equal("/test/logs", UnityPaths.LogfileDirectory);
        // License folders are searched in the order user, Linux common, common.
        Assert.Equal(new[] { "/test/user", "/test/linux", "/test/common" }, UnityPaths.LicensePaths);
        // The license file sits under the common folder, the global licenses folder and services
        // config sit under the Linux common folder, and delegations and cached configs sit under
        // the user folder, with Staging giving staging.json.
        Assert.Equal("/test/common/Unity_lic.ulf", UnityPaths.UlfLicensePath);
        Assert.Equal("/test/linux/licenses", UnityPaths.GlobalUnityLicensesFolderPath);
        Assert.Equal("/test/linux/config/services-config.json", UnityPaths.ServicesConfigurationFile);
        Assert.Equal("/test/user/licenses/delegations", UnityPaths.LicenseDelegationPaths.First());
        Assert.Equal("/test/user/config/staging.json", UnityPaths.GetCachedRemoteServicesConfigurationFilePath(CloudEnvironmentName.Staging));
    }

    [Fact]
    public void Initialize_WithoutTheEnvironment_UsesTheLinuxFolders()
    {
        // Setting a variable to null deletes it from the environment.
        foreach (var name in k_Variables)
            Environment.SetEnvironmentVariable(name, null);

        UnityPaths.Initialize();

        var user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Unity");
        // The common folder falls back under LocalApplicationData, while the user and log folders
        // both fall back under ApplicationData.
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "Unity"), UnityPaths.UnityCommonDirectory);
        Assert.Equal(user, UnityPaths.UnityUserDirectory);
        Assert.Equal(user, UnityPaths.LogfileDirectory);
        Assert.Equal("/usr/share/unity3d", UnityPaths.LinuxExtraCommonPath);
        // When UNITY_USER_DIR is missing, Initialize writes the chosen user folder back into it.
        Assert.Equal(user, Environment.GetEnvironmentVariable("UNITY_USER_DIR"));
    }

    [Fact]
    public void GetMutexPath_GivesAGlobalNameWithoutFolderSeparators()
    {
        // The slashes become dots, the leading and trailing ones are dropped, and "Global\" is put
        // in front: "/licensing/client/lock/" gives "Global\licensing.client.lock".
        Assert.Equal(@"Global\licensing.client.lock", UnityPaths.GetMutexPath("/licensing/client/lock/"));
        // An empty path throws ArgumentNullException, not ArgumentException.
        Assert.Throws<ArgumentNullException>(() => UnityPaths.GetMutexPath(""));
    }
}
