/*
 * Reports the host OS and runtime; the SupportedOSPlatformGuard attributes let the platform
 * analyzer treat a true IsWindows, IsOSX or IsLinux check as a platform check.
 */
using System.Runtime.Versioning;

namespace Unity.Licensing.Platform;

public interface IRuntimeInfo
{
    [SupportedOSPlatformGuard("Windows")]
    bool IsWindows { get; }

    [SupportedOSPlatformGuard("MacOS")]
    bool IsOSX { get; }
    [SupportedOSPlatformGuard("Linux")]
    bool IsLinux { get; }
    bool IsWindows10OrGreater { get; }
    string OSVersion { get; }

    string RuntimeIdentifier { get; }
}
