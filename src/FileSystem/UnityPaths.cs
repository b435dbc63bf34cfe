using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Unity.Licensing.Platform.FileSystem;

/// <summary>
/// Every path is computed once by the static constructor, from environment variables first and then
/// from per-OS defaults.
/// </summary>
public static class UnityPaths
{
    public const string HubConfigFolderName = "UnityHub";
    public const string LicensesFolderName = "licenses";
    public const string DelegationsFolderName = "delegations";
    public const string ConfigFolderName = "config";
    public const string ServicesConfigFileName = "services-config.json";
    public const string UserServicesConfigFileName = "user-services-config.json";

    /// <summary>
    /// Runs before any member is used, so PlatformHelper.RuntimeInfo is read at that point.
    /// </summary>
    static UnityPaths()
    {
        Initialize();
    }

    static string m_CommonDirectory;
    public static string UnityCommonDirectory
    {
        get => m_CommonDirectory;
        internal set
        {
            m_CommonDirectory = value;
            // The setter writes the value back into the process environment, so child processes
            // inherit it. A second Initialize then keeps this value instead of recomputing the
            // default. Setting null removes the variable.
            Environment.SetEnvironmentVariable("UNITY_COMMON_DIR", m_CommonDirectory);
        }
    }

    static string m_UserDirectory;
    public static string UnityUserDirectory
    {
        get => m_UserDirectory;
        internal set
        {
            m_UserDirectory = value;
            Environment.SetEnvironmentVariable("UNITY_USER_DIR", m_UserDirectory);
        }
    }

    static string m_LogfileDirectory;
    public static string LogfileDirectory
    {
        get => m_LogfileDirectory;
        internal set
        {
            m_LogfileDirectory = value;
            Environment.SetEnvironmentVariable("UNITY_LOGS_DIR", m_LogfileDirectory);
        }
    }

    public static string ServicesConfigurationFile { get; internal set; }


    /// <summary>
    /// Set on every OS, though only Linux code paths read it.
    /// </summary>
    public static string LinuxExtraCommonPath { get; internal set; }
    
    /// <summary>
    /// E.g. user directory "U" and "staging" give "U/config/staging.json".
    /// </summary>
    public static string GetCachedRemoteServicesConfigurationFilePath(string currentEnvironment = CloudEnvironmentName.Production) =>
        Path.Combine(UnityUserDirectory, ConfigFolderName, currentEnvironment + ".json");

    /// <summary>
    /// The ProgramData folder locations where Unity Hub will write network license information.
    /// These locations will also be checked by Unity tools for network licenses.
    /// </summary>
    public static IEnumerable<string> LicensePaths
    {
        get
        {
            // The set drops duplicates when two sources resolve to the same directory. Comparison
            // is ordinal, so a case or trailing-separator difference keeps both.
            var locations = new HashSet<string> { UnityUserDirectory }; // Most preferred paths first
            if (PlatformHelper.RuntimeInfo.IsLinux)
                locations.Add(LinuxExtraCommonPath);
            locations.Add(UnityCommonDirectory);  // Least preferred path last
            return locations;
        }
    }

    /// <summary>
    /// Overwrite it in tests to provide a different dir to save Hub lic files
    /// </summary>
    public static string HubUserDirectory { get; internal set; }

    /// <summary>
    /// Always under the common directory, including on Linux.
    /// </summary>
    public static string UlfLicensePath => Path.Combine(UnityCommonDirectory, "Unity_lic.ulf");

    public static string GlobalUnityLicensesFolderPath
        => Path.Combine(PlatformHelper.RuntimeInfo.IsLinux ? LinuxExtraCommonPath : UnityCommonDirectory, LicensesFolderName);


    /// <summary>
    /// Each license location plus "licenses/delegations", in the same order as LicensePaths.
    /// </summary>
    public static IEnumerable<string> LicenseDelegationPaths => LicensePaths.Select(lp => Path.Combine(lp, LicensesFolderName, DelegationsFolderName));

    internal static void Initialize()
    {
        // The order matters: the logs default copies UnityUserDirectory. Both services-config
        // paths below need the common and Linux directories already set.
        InitializeUnityCommonDirectory();
        InitializeUnityUserDirectory();
        InitializeLogsDirectory();

        //fallback for old linux dotnet version: we use CommonAppData as a fallback if a multi user folder does not exist for Linux
        //this folder should have been read only, if the folder exists with RW permissions, it's a bug or someone did it on purpose for testing purposes
        InitializeLinuxUnityCommonDirectory();

        ServicesConfigurationFile = Path.Combine(UnityCommonDirectory, ConfigFolderName, ServicesConfigFileName);

        // The Windows default; macOS and Linux overwrite it below. On Linux,
        // SpecialFolderOption.Create makes the folder if it is missing.
        HubUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), HubConfigFolderName);

        if (PlatformHelper.RuntimeInfo.IsOSX)
        {
            HubUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", HubConfigFolderName);
        }
        if (PlatformHelper.RuntimeInfo.IsLinux)
        {
            ServicesConfigurationFile = Path.Combine(LinuxExtraCommonPath, ConfigFolderName, ServicesConfigFileName);
            HubUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), HubConfigFolderName);
        }
    }

    static void InitializeLinuxUnityCommonDirectory()
    {
        // A blank or whitespace-only value counts as unset.
        LinuxExtraCommonPath = Environment.GetEnvironmentVariable("UNITY_LINUX_COMMON_DIR"); //dev specific override
        
        if(!String.IsNullOrWhiteSpace(LinuxExtraCommonPath))
            return;

        LinuxExtraCommonPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "unity3d");
    }

    static void InitializeUnityCommonDirectory()
    {
        UnityCommonDirectory = Environment.GetEnvironmentVariable("UNITY_COMMON_DIR");
        // A whitespace-only value is treated as unset. The computed default is then written back
        // to the variable by the setter.
        if (!String.IsNullOrWhiteSpace(UnityCommonDirectory))
            return;
        UnityCommonDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Unity");
        if (PlatformHelper.RuntimeInfo.IsOSX)
        {
            UnityCommonDirectory = Path.Combine("/", "Library", "Application Support", "Unity");
        }
        if (PlatformHelper.RuntimeInfo.IsLinux)
        {
            // On Linux the common directory defaults to a per-user location, and
            // SpecialFolderOption.Create makes the folder if needed.
            UnityCommonDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "Unity");
        }
    }

    static void InitializeUnityUserDirectory()
    {
        UnityUserDirectory = Environment.GetEnvironmentVariable("UNITY_USER_DIR");
        if (!String.IsNullOrWhiteSpace(UnityUserDirectory))
            return;
        UnityUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Unity");
        if (PlatformHelper.RuntimeInfo.IsOSX)
        {
            UnityUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Unity");
        }
        if (PlatformHelper.RuntimeInfo.IsLinux)
        {
            UnityUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "Unity");
        }
    }

    static void InitializeLogsDirectory()
    {
        LogfileDirectory = Environment.GetEnvironmentVariable("UNITY_LOGS_DIR");
        if (!String.IsNullOrWhiteSpace(LogfileDirectory))
            return;
        // Logs default to the user directory on Windows and Linux; macOS uses Library/Logs/Unity.
        LogfileDirectory = UnityUserDirectory;
        if (PlatformHelper.RuntimeInfo.IsOSX)
        {
            LogfileDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Logs", "Unity");
        }
    }

    /// <summary>
    /// Generate a mutex name on a specific os for posix use case and windows
    /// https://stackoverflow.com/questions/66929138/mutex-across-processes-in-c-sharp-net-core-and-net-framework
    /// </summary>
    /// <param name="mutexName">Mutex name representing the file name</param>
    /// <returns>The full path + mutex name to use with the Mutex class</returns>
    public static string GetMutexPath(string mutexName)
    {
        // Only the current OS separator is trimmed and replaced with '.'. E.g. on Windows "a\b\c"
        // gives "Global\a.b.c". An empty name throws ArgumentNullException, not ArgumentException.
        if (string.IsNullOrEmpty(mutexName))
        {
            throw new ArgumentNullException("mutexName");
        }

        
        // Replace / and \ in sub folders to . which will avoid error(file type) on os' for .NET Core
        // see https://www.mono-project.com/docs/faq/technical/#pinvokeexception-when-using-named-mutex
        var safeMutexPath = mutexName.Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '.');

        // Make sure we get a GLOBAL mutex
        return $@"Global\{safeMutexPath}";
    }
}
